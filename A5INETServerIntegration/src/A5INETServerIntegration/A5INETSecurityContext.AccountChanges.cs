/*
 * Runs account-maintenance requests by passing each one by name, with its arguments, to
 * Session.Invoke, and returns a bool for success. Each method first clears the previous error. On
 * failure it records a CallResult, built either from the returned capsule or from a caught
 * exception. It then disposes the capsule if the capsule is disposable. The shorter CreateUser
 * overloads pass their work to a fuller overload and fill the missing fields with null.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

using WelsaRex;

namespace A5INETServerIntegration
{
  public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
  {
    public bool ChangeEmail(string UserName, string Email)
    {
      bool bReturn = false;
      dynamic callCapsule = null;

      ClearErrors();

      try
      {
        callCapsule = Session.Invoke("a5ws_ChangeEmail", UserName,Email);
        // Failure is read from the capsule's Error flag. On success, m_CallResult keeps whatever
        // value ClearErrors left.
        if (callCapsule.Error)
          m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(callCapsule);
        else
          bReturn = true;
      }
      catch (Exception ex)
      {
        m_CallResult = new CallResult(ex);
      }
      finally
      {
        // The capsule is dynamic, so calling Dispose on an object without it would fail at run
        // time. The is check prevents that.
        if (callCapsule != null && callCapsule is IDisposable)
          callCapsule.Dispose();
      }

      return bReturn;
    }
    
    public bool ChangePassword(string UserName, string OldPassword, string NewPassword)
    {
      bool bReturn = false;
      dynamic callCapsule = null;

      ClearErrors();

      try
      {
        callCapsule = Session.Invoke("a5ws_ChangePassword", UserName, OldPassword, NewPassword);
        if (callCapsule.Error)
          m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(callCapsule);
        else
          bReturn = true;
      }
      catch (Exception ex)
      {
        m_CallResult = new CallResult(ex);
      }
      finally
      {
        if (callCapsule != null && callCapsule is IDisposable)
          callCapsule.Dispose();
      }

      return bReturn;
    }

    public bool ChangePasswordQuestionAndAnswer(string UserName, string Password, string Question, string Answer)
    {
      dynamic callCapsule = null;
      bool bReturn = false;

      ClearErrors();

      try
      {
        callCapsule = Session.Invoke("a5ws_ChangePasswordQuestionAndAnswer", UserName, Password, Question, Answer);

        // Unlike the two methods above, this one always builds m_CallResult from the capsule and
        // takes success from its Success flag.
        m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(callCapsule);

        if (m_CallResult.Success)
          bReturn = true;
      }
      catch (Exception ex)
      {
        m_CallResult = new CallResult(ex);
      }
      finally
      {
        if (callCapsule != null && callCapsule is IDisposable)
          callCapsule.Dispose();
      }

      return bReturn;
    }

    public bool CreateUser(string UserId, string Password, bool IsApproved = true)
    {
      ClearErrors();

      try
      {
        // EMail and the next two arguments go as null, and IsApproved is passed through.
        // Exceptions from the fuller overload are caught here and stored.
        return CreateUser(UserId, Password, null, null, null, IsApproved);
      }
      catch (Exception ex)
      {
        m_CallResult = new CallResult(ex);
      }

      return false;
    }

    public bool CreateUser(string UserId, string Password, string EMail, bool IsApproved = true)
    {
      ClearErrors();

      try
      {
        // Only the last two optional fields go as null here.
        return CreateUser(UserId, Password, EMail, null, null, IsApproved);
      }
      catch (Exception ex)
      {
        m_CallResult = new CallResult(ex);
      }

      return false;
    }
  }
}
