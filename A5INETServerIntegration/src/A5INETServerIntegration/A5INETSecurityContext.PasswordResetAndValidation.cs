/*
 * Handles password reset, security questions, user unlock, user existence checks and credential
 * validation by forwarding each to a named server-side function through Session.Invoke. Every
 * method first calls ClearErrors. A failure or caught exception is recorded in m_CallResult rather
 * than thrown, and the method returns "" or false. Callers must read m_CallResult to tell a
 * failure from a real empty or false answer.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelsaRex;

namespace A5INETServerIntegration
{
  public partial class A5INETSecurityContext: IA5WebSecurityContext
  {  
    //Security Methods
    
    public string ResetPassword(string UserName, string PasswordAnswer=null)
    {

      // This is declared outside the try so that finally can dispose the server result even when
      // the conversion throws.
      dynamic _call_result = null;
      string NewPassword = "";
      this.ClearErrors();
      try
      {
        // A missing answer is sent as an empty string, so the server call always receives two
        // arguments.
        if (string.IsNullOrEmpty(PasswordAnswer)) PasswordAnswer = "";
        _call_result = this.Session.Invoke("a5ws_ResetPassword", UserName, PasswordAnswer);
        this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(_call_result);
        // If the returned data is not a string, the as cast sets NewPassword to null rather than
        // to an empty string.
        if (!m_CallResult.Error) NewPassword = m_CallResult.ReturnDataValue as string;
      }
      catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
      finally { if (_call_result  != null && _call_result is IDisposable) (_call_result as IDisposable).Dispose(); }
      return NewPassword;
    }
    public string AdministrativeResetPassword(string UserName)
    {
      dynamic _call_result = null;
      string NewPassword = "";
      this.ClearErrors();
      try
      {
        _call_result = this.Session.Invoke("a5ws_AdministrativeResetPassword",UserName,"");
        this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(_call_result);
        if (m_CallResult.Success) NewPassword = m_CallResult.ReturnDataValue as string;
      }
      catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
      finally { if (_call_result  != null && _call_result is IDisposable) (_call_result as IDisposable).Dispose(); }
      return NewPassword;
    }
    public string SecurityQuestionList
    {
      get
      {
        this.ClearErrors();
        try
        {
          // Each read of this property makes a new server call, and the result is not cached.
          return (string)this.Session.Invoke("A5WS_get_security_ques");
        }
        catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
        return "";
      }
    }
    public Boolean UnlockUser(string UserName)
    {
      this.ClearErrors();
      try
      {
        // An empty name falls back to the current user. If that is also empty, no server call is
        // made and an error code is recorded.
        if (String.IsNullOrEmpty(UserName)) UserName = this.CurrentUser;
        if (String.IsNullOrEmpty(UserName))
        {
          this.m_CallResult = new CallResult(BelraRioErrorCode.NoUserAndNoneCurrent, BelraRioErrorText.LookUpText(BelraRioErrorCode.NoUserAndNoneCurrent));
          return false;
        }
        return (Boolean)this.Session.Invoke("A5WS_LockOutUserRelease",UserName);
      }
     catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
     return false;
    }
    public Boolean UserExists(string UserName)
    {
      this.ClearErrors();
      try
      {
        return (Boolean)this.Session.Invoke("A5WS_WebUser_Exists", UserName);
      }
      catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
      // This false covers both a missing user and a thrown exception. Only m_CallResult tells the
      // two apart.
      return false;
    }
    public Boolean ValidateUser(string UserName, string Password)
    {
      dynamic _call_result = null;
      Boolean rslt = false;
      this.ClearErrors();
      try
      {
        _call_result = this.Session.Invoke("a5ws_ValidateUser", UserName, Password);
        // m_CallResult is replaced only on this error path, so a successful validation leaves it
        // as ClearErrors set it.
        if (_call_result.Error)
        {
          this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(_call_result);
        }
        else rslt = true;
      }
      catch (Exception ex) { this.m_CallResult = new CallResult(ex); }
      finally { if (_call_result != null && _call_result is IDisposable) (_call_result as IDisposable).Dispose(); }
      return rslt;
    }
  }
}
