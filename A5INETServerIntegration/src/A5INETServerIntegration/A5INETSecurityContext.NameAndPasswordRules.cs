/*
 * Both methods pass one value to a named function through Session.Invoke and turn the returned
 * structure into a boolean, storing failure details in m_CallResult. Each call begins with
 * ClearErrors, and failure comes either from the structure's Error flag or from an exception.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using A5DotNetReentry;
using WelsaRex;

namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {
        public bool TestPassword(string Password)
        {
            dynamic dataStructure = null;
            bool success = false;
            ClearErrors();

            try
            {
                dataStructure = Session.Invoke("a5ws_TestPassword", new object[] { Password });

                // success stays false both on this else branch and when any exception is caught.
                if (!dataStructure.Error)
                {
                    success = true;
                }
                else
                {
                    // The error structure becomes a CallResult on the context, which callers can
                    // read after a false return.
                    m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(dataStructure);
                }
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            finally
            {
                // The null check covers Invoke throwing before anything was assigned.
                if (dataStructure != null && dataStructure is IDisposable)
                    dataStructure.Dispose();
            }

            return success;
        }

        public bool TestUsername(string UserName)
        {
            dynamic dataStructure = null;
            bool success = false;
            ClearErrors();

            try
            {
                // This mirrors TestPassword step for step; only the function name passed to Invoke
                // differs.
                dataStructure = Session.Invoke("a5ws_TestUsername", new object[] { UserName });

                if (!dataStructure.Error)
                {
                    success = true;
                }
                else
                {
                    m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(dataStructure);
                }
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            finally
            {
                if (dataStructure != null && dataStructure is IDisposable)
                    dataStructure.Dispose();
            }

            return success;
        }
    }
}
