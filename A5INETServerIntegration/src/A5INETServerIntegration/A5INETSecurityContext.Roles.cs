/*
 * Manages user roles by calling named functions on Session through Session.Invoke and turning
 * their replies into bool or string answers. Each public method calls ClearErrors first and
 * catches every exception into m_CallResult, so failures come back as false or "" rather than as
 * thrown errors. Adding and removing assignments converts the reply with
 * CreateFromXBasicCallResult and disposes it afterwards. Membership and existence checks fetch a
 * line-separated list and compare names case-insensitively. The current-user variants pass
 * CurrentUser to the general checks.
 */
using System;

using System.Security.Principal;
using System.Security;
using System.Web.Security;


using WelsaRex;
using A5DotNetReentry;

namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {
        //
        // <<groups>>
        //
        public bool AddUserToRoles(string UserName, string RoleNames)
        {

            // result is dynamic so the finally block can dispose whatever Invoke returned; b stays
            // false unless the converted reply reports Success.
            dynamic result = null;
            bool b = false;
            ClearErrors();
            try
            {
                result = Session.Invoke("a5ws_AddUserToRoles", new object[] { UserName, RoleNames });
                m_CallResult = (CallResult)(WelsaRex.CallResult.CreateFromXBasicCallResult(result));
                if (m_CallResult.Success)
                    b = true;
                // Returning inside try still runs the finally block, so the reply is disposed
                // after b's value is already fixed.
                return b;

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            finally
            {
                // The null check covers an exception thrown before result was assigned, and the
                // IDisposable test skips replies that hold nothing to release.
                if (result != null && result is IDisposable)
                    result.Dispose();

            }

            return b;

        }

        public bool CreateRole(string RoleName)
        {
            ClearErrors();
            try
            {
                // The reply is cast straight to Boolean; a null or non-Boolean reply throws, and
                // the catch turns that into false with the exception recorded.
                return (Boolean)Session.Invoke("A5WS_Add_Group", new object[] { RoleName });
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }

        public bool DeleteRole(string RoleName)
        {
            ClearErrors();
            try
            {
                return (Boolean)Session.Invoke("A5WS_Delete_Group", new object[] { RoleName });
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }

        public bool IsUserInRole(string UserName, string RoleName)
        {
            ClearErrors();
            try
            {
                string roles = (string)Session.Invoke("A5WS_Get_User_Assignments", new object[] { UserName });
                // Splitting on both '\r' and '\n' with RemoveEmptyEntries gives one name per line,
                // so "Admin\r\nSales" yields ["Admin","Sales"] with no empty entry between CR and
                // LF. A null list makes Split throw, which the catch records before the method
                // answers false.
                string[] roleArray = roles.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in roleArray)
                {
                    // With ignoreCase set to true, "sales" matches "Sales".
                    if (String.Compare(s, RoleName, true) == 0)
                        return true;
                }

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }

        /// <summary>
        /// Returns true when the user holds any one of the line-separated names in RoleNamesIn, not
        /// all of them; with user roles "Admin\r\nSales" and RoleNamesIn "HR\r\nsales", the second
        /// name matches and the method returns true.
        /// </summary>
        public bool IsUserInRoles(string UserName, string RoleNamesIn)
        {
            ClearErrors();
            try
            {
                string userRoles = (string)Session.Invoke("A5WS_Get_User_Assignments", new object[] { UserName });
                char[] crlf = new char[] { '\r', '\n' };
                string[] roleArray = userRoles.Split(crlf, StringSplitOptions.RemoveEmptyEntries);
                string[] roleNameArray = RoleNamesIn.Split(crlf, StringSplitOptions.RemoveEmptyEntries);

                foreach (string n in roleNameArray)     // roles user passed in 
                {
                    foreach (string r in roleArray)
                    {
                        if (String.Compare(r, n, true) == 0)
                        return true;
                    }

                }

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }

        public bool IsCurrentUserInRole(string RoleName)
        {

            ClearErrors();
            try
            {
                // IsUserInRole clears errors again and catches its own exceptions, so a failed
                // lookup is recorded there and comes back as false.
                return IsUserInRole(CurrentUser, RoleName);

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }
        public bool IsCurrentUserInRoles(string RoleName)
        {
            ClearErrors();
            try
            {
                return IsUserInRoles(CurrentUser, RoleName);

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;

        }

        public bool RemoveUserFromRole(string UserName, string RoleName)
        {

            dynamic result = null;
            bool b = false;
            ClearErrors();
            try
            {
                // Removes a single role through a different remote function from the one
                // RemoveUserFromRoles calls.
                result = Session.Invoke("a5ws_RemoveUserFromRole", new object[] { UserName, RoleName });
                m_CallResult = (CallResult)(WelsaRex.CallResult.CreateFromXBasicCallResult(result));
                if (m_CallResult.Success)
                    b = true;
                return b;

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            finally
            {
                if (result != null && result is IDisposable)
                    result.Dispose();

            }

            return b;

        }

        public bool RemoveUserFromRoles(string UserName, string RoleNames)
        {

            dynamic result = null;
            bool b = false;
            ClearErrors();
            try
            {
                result = Session.Invoke("a5ws_RemoveUserFromRoles", new object[] { UserName, RoleNames});
                m_CallResult = (CallResult)(WelsaRex.CallResult.CreateFromXBasicCallResult(result));
                if (m_CallResult.Success)
                    b = true;
                return b;

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            finally
            {
                if (result != null && result is IDisposable)
                    result.Dispose();

            }

            return b;

        }

        public bool RoleExists(string RoleName)
        {
            ClearErrors();
            try
            {
                // All groups arrive as one line-separated string, which is scanned for a
                // case-insensitive match, so an empty or failed fetch reports false.
                string roles =(string) Session.Invoke("A5WS_Get_Groups", new object[] { });
                char[] crlf = new char[] { '\r', '\n' };
                string[] roleArray = roles.Split(crlf, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in roleArray)
                {
                    if (String.Compare(s, RoleName, true) == 0)
                        return true;
                }

            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;
        }

        /// <summary>
        /// Roles count as enabled exactly when IsActive is true.
        /// </summary>
        public bool RolesAreEnabled { get { return IsActive; } }




        public string GetRoles()
        {
            ClearErrors();
            try
            {
                // The raw line-separated list is returned unsplit; a failure yields "" just as an
                // empty list would, so callers need m_CallResult to tell the two apart.
                return (string)Session.Invoke("A5WS_Get_Groups", new object[] { });
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return "";

        }

        public string GetRoleUsers(string RoleName)
        {
            ClearErrors();
            try
            {
                // Returns the members of one group as the raw reply string, with the same "" on
                // failure as GetRoles.
                return (string)Session.Invoke("A5WS_Get_Group_Assignments", new object[] { RoleName });
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return "";

        }



    }
}
