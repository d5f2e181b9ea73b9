using System;
using WelsaRex;
using A5DotNetReentry;

namespace A5INETServerIntegration
{
    /// <summary>
    /// This class represents the user role security within A5 that can be a built in role
    /// or a custom role. 
    /// Users, Roles and Groups are internally controlled by the A5 role access control options.
    /// </summary>
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {

        #region methods
        /// <summary>
        /// This will get the password question of the supplied User or if no Username
        /// is supplied it will gget the password question of the current user.
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public string GetPasswordQuestion(string UserName = null)
        {
            dynamic dynamicResult = null;
            string sResult = "";
            ClearErrors();
            try
            {
                if (string.IsNullOrEmpty(UserName))
                {
                    UserName = CurrentUser;
                }
                // An empty or null name falls back to CurrentUser, which is passed on even if it
                // is also empty; unlike LockOutUser, there is no 4102 check here.
                dynamicResult = Session.Invoke("a5ws_GetPasswordQuestion", UserName);
                if ((dynamicResult.Error))
                {
                    m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(dynamicResult);
                }
                else
                {
                    // A return value that is not a string becomes null rather than throwing, so
                    // callers can get null as well as "".
                    sResult = dynamicResult.ReturnDataValue as string;
                }
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            finally
            {
                // The result is dynamic, so the IDisposable test runs at run time; only results
                // that implement it are disposed, on success, error or exception alike.
                if ((dynamicResult != null) && dynamicResult is IDisposable)
                {
                    dynamicResult.Dispose();
                }
            }
            return sResult;
        }

        /// <summary>
        /// Return a string of delmited ", | ;" of users.     
        /// Error handling is done by this functionxs
        /// </summary>
        /// <returns></returns>
        public string GetUsers()
        {
            ClearErrors();
            try
            {
                // The cast throws if the session returns a non-string; the catch records that as
                // the call result and the method returns "".
                return (string)Session.Invoke("A5WS_Get_Users");
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }

            return "";
        }

        /// <summary>
        /// Returns true if the user is locked out.
        /// Error handling is done by this function.
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public bool UserIsLockedOut(string UserName)
        {
            ClearErrors();
            try
            {
                // False is returned both for an unlocked user and for a failed call; only the call
                // result after the call tells them apart.
                return (bool)Session.Invoke("A5WS_LockOutUserStatus", UserName);
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }

            return false;
        }

        /// <summary>
        /// Lockout the user.
        /// Error handling is done by this function.
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public bool LockOutUser(string UserName = null)
        {
            ClearErrors();
            try
            {
                if (string.IsNullOrEmpty(UserName))
                {
                    UserName = CurrentUser;
                }
                // Checked again after the fallback because CurrentUser may itself be empty; error
                // 4102 is recorded and nothing is sent to the session.
                if (string.IsNullOrEmpty(UserName))
                {
                    m_CallResult = new CallResult(BelraRioErrorCode.NoUserAndNoneCurrent, BelraRioErrorText.LookUpText(BelraRioErrorCode.NoUserAndNoneCurrent));
                    return false;
                }
                return (bool)Session.Invoke("A5WS_LockOutUserSet", UserName);
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }

            return false;
        }

        /// <summary>
        /// Attempt to login - a supplied user name
        /// attempt a login, and if there is a redirect
        /// url. navigate.
        /// Returns true if A5 Security Context allows the login.
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="RedirectPage"></param>
        /// <returns></returns>
        public bool Login(string UserName, string Password, string RedirectPage = null, bool ClientCookie = false, int DaysUntilExpiration = 10)
        {
            dynamic dynamicResult = null;
            bool bOk = false;
            ClearErrors();
            try
            {
                // The redirect page is passed only when supplied, so the session receives two or
                // three arguments.
                if (string.IsNullOrEmpty(RedirectPage))
                {
                    dynamicResult = Session.Invoke("a5ws_LoginUser",
                         UserName,
                         Password);
                }
                else
                {
                    dynamicResult = Session.Invoke("a5ws_LoginUser",  UserName,
                         Password, RedirectPage);
                }

                // A login counts as successful only when the result reports no error; on failure
                // no call result is built from the session's error, so m_CallResult holds only
                // what ClearErrors left.
                bOk = !(bool)dynamicResult.Error;
                if (bOk)
                {
                    // The redirect URL is stored on the existing call result rather than returned,
                    // so m_CallResult must not be null after ClearErrors.
                    m_CallResult.ReturnDataValue = dynamicResult.RedirectURL;
                }

            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            finally
            {
                if ((dynamicResult != null) && dynamicResult is IDisposable)
                {
                    dynamicResult.Dispose();
                }
            }
            return bOk;

        }

        /// <summary>
        /// Attempt to logout
        /// </summary>
        /// <returns></returns>
        public bool Logout()
        {
            ClearErrors();
            try
            {
                // As with the other calls, a failure is recorded in the call result and the method
                // returns false.
                return (bool)Session.Invoke("A5WS_LogoutUser");
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }

            return false;
        }
        #endregion methods
    }

}
