/*
 * Wraps three remote calls made through Session.Invoke: whether a user's password has expired, the
 * default roles string, and adding a user to a role. Each member calls ClearErrors first, then
 * stores any failure in m_CallResult, either converted from a returned result whose Error flag is
 * set or built from a caught exception. Callers read m_CallResult afterwards to tell a genuine
 * false or empty answer from a failure. PasswordHasExpired and AddUserToRole dispose a disposable
 * result in their finally blocks.
 */
using System;
using System.Web;
using System.Web.Security;
using A5DotNetReentry;
using WelsaRex;


namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {

        public bool PasswordHasExpired(string UserName = null)
        {
            dynamic TempResult = null;
            ClearErrors();
            try
            {
                // A null or empty name falls back to CurrentUser; if reading it recorded a
                // failure, the method returns false without calling the session.
                if (String.IsNullOrEmpty(UserName))
                {
                    UserName = CurrentUser;
                    if (!m_CallResult.Success) return false;
                }
  
                TempResult = Session.Invoke("a5ws_PasswordHasExpired", UserName);
                if (TempResult.Error)
                {
                    m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(TempResult);
                }
                else
                {
                    return (bool)TempResult.ReturnDataValue;
                }
            }
            catch (Exception exp)
            {
                m_CallResult = new WelsaRex.CallResult(exp);
            }
            finally
            {
                if (TempResult != null && TempResult is IDisposable)
                {
                    TempResult.Dispose();
                }
            }
            // Reached on both error paths, so false here means failure only when m_CallResult is
            // unsuccessful.
            return false;
        }

        public string DefaultRoles
        {
            get
            {
                string DefaultRolesValue = "";
                dynamic TempResult = null;
                ClearErrors();
                try
                {
                    TempResult = Session.Invoke("a5ws_DefaultRoles");
                    if (TempResult.Error)
                    {
                        m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(TempResult);
                    }
                    else
                    {
                        DefaultRolesValue = (string)TempResult.ReturnDataValue;
                        // A null value becomes empty, so the getter never returns null; empty is
                        // also returned on error.
                        if (DefaultRolesValue == null) DefaultRolesValue = "";
                    }
                }
                catch (Exception exp)
                {
                    m_CallResult = new WelsaRex.CallResult(exp);
                }
                return DefaultRolesValue;
            }
        }

        public bool AddUserToRole(string UserName, string RoleName)
        {
            dynamic TempResult = null;
            bool AddUserToRoleResult = false;
            ClearErrors();
            try
            {
                TempResult = Session.Invoke("a5ws_AddUserToRoles", UserName, RoleName);
                // The result is always converted, and its Success alone decides the returned bool.
                m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(TempResult);
                if (m_CallResult.Success)
                {
                    AddUserToRoleResult = true;
                }
            }
            catch (Exception exp)
            {
                m_CallResult = new WelsaRex.CallResult(exp);
            }
            finally
            {
                if (TempResult != null && TempResult is IDisposable)
                {
                    TempResult.Dispose();
                }
            }
            return AddUserToRoleResult;
        }
    }
}
