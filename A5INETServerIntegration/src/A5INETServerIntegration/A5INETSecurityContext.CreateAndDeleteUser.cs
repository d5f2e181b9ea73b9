/*
 * Runs three user-account operations (create, delete, look up e-mail) as remote calls through
 * Session. Each clears earlier errors first and records any failure in m_CallResult instead of
 * throwing. CreateUser and GetEMail check an Error flag on the dynamic result and dispose it
 * afterwards, while DeleteUser casts its result straight to bool. Creating an unapproved user
 * needs a second call, to LockOutUser.
 */
using System;
using A5DotNetReentry;
using WelsaRex;
namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {
        public bool CreateUser(string UserId, string Password, string EMail, string PasswordQuestion, string PasswordAnswer, bool IsApproved = true)
        {
            object v = null;
            bool ret = false;
            ClearErrors();
            try
            {
                // Null or empty optional fields are sent as empty strings; UserId and Password
                // pass through unchanged.
                if (String.IsNullOrEmpty(EMail))
                    EMail = "";
                if (String.IsNullOrEmpty(PasswordQuestion))
                    PasswordQuestion = "";
                if (String.IsNullOrEmpty(PasswordAnswer))
                    PasswordAnswer = "";
                v = Session
                    .Invoke("a5ws_CreateUser", new object[]{UserId,Password,EMail,PasswordQuestion,PasswordAnswer});
                // On a reported error the result becomes m_CallResult and ret stays false;
                // otherwise, with IsApproved false, success depends on what LockOutUser returns.
                if ((v as dynamic).Error)
                    m_CallResult = (WelsaRex.CallResult)(WelsaRex.CallResult.CreateFromXBasicCallResult(v));
                else
                    if (!IsApproved)
                        ret = LockOutUser(UserId);
                    else
                        ret = true;
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            finally                 
            {
                // Runs whether the call succeeded or threw, disposing the remote result through
                // dynamic dispatch.
                if  (v!= null && (v as dynamic) != null && ((v as dynamic) is IDisposable))
                    (v as dynamic).Dispose();
            }
            return ret;
        }

        public bool DeleteUser(string UserName)
        {
            ClearErrors();
            try
            {
                // A result that is not a bool makes the cast throw, so the catch records it and
                // false is returned.
                return (bool) Session
                    .Invoke("A5WS_DeleteUser",new object[]{UserName});
                
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;
        }

        public string GetEMail(string UserName = null)
        {
            object v = null;
            string ret = "";
            ClearErrors();
            try
            {
                // A null or empty name means the current user.
                if (String.IsNullOrEmpty(UserName))
                    UserName = CurrentUser;
                v = Session
                    .Invoke("a5ws_GetEMail",new object[]{UserName});
                // On error the return stays the empty string; a ReturnDataValue that is not a
                // string yields null.
                if ((v as dynamic).Error)
                    m_CallResult = (WelsaRex.CallResult)(WelsaRex.CallResult.CreateFromXBasicCallResult(v));
                else
                    ret = (v as dynamic).ReturnDataValue as string;
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            finally                 
            {
                if  (v!= null && (v as dynamic) != null && ((v as dynamic) is IDisposable))
                    (v as dynamic).Dispose();
            }
            return ret;
        }
    }
}
