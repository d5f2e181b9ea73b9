using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.SessionState;
using A5DotNetReentry;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Web.Configuration;
using System.DirectoryServices.Protocols;
using WelsaRex;
using System.DirectoryServices;


namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {
        #region XBasic Security Interface

        /// <summary>
        /// Asks the scripting engine's server session whether a forgotten password may be
        /// retrieved. It never throws: any failure leaves the result false and is recorded in
        /// m_CallResult.
        /// </summary>
        public bool PasswordRetrievalAllowed
        {
            get
            {
                bool xreturn = false; // the default value for boolean return
                

                dynamic currentSession = null;
                // Clear before the call so m_CallResult shows only this call's outcome, never an
                // earlier one.
                ClearErrors();

                try
                {
                    currentSession = Session.Invoke("a5ws_PasswordRetrievalAllowed");
                    // Error is checked before ReturnDataValue is read, so the return value is
                    // taken only from a successful call.
                    if (currentSession.Error) // not passed a dynamic object so will have to cast it
                    {
                        this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(currentSession);
                    }
                    else
                    {
                        // The cast throws if the engine returns a non-boolean; the catch below
                        // records that as the call result and false is returned.
                        xreturn = (bool)currentSession.ReturnDataValue; // can just cast as we are converting from a dynamic to the required type
                    }
                }
                catch (System.Exception e)
                {
                    // A thrown exception also ends in false, so false alone does not tell "not
                    // allowed" from "failed"; callers must check the call result.
                    m_CallResult = new WelsaRex.CallResult(e);
                }
                finally
                {
                    // if we have a dynamic non-null object and that object has an IDisposable interface apply it
                    if ((currentSession != null) && (currentSession is IDisposable))
                    {
                        // Runs on success, error and exception alike, so the session result is
                        // released on every path.
                        currentSession.Dispose();
                    }
                }

                return xreturn;
            }
        }

        /// <summary>
        /// Works the same way as PasswordRetrievalAllowed, but asks whether a security question and
        /// answer are required.
        /// </summary>
        public bool RequiresQuestionAndAnswer
        {
            get
            {
                bool xreturn = false; // the default value for boolean return


                dynamic currentSession = null;
                ClearErrors();

                try
                {
                    currentSession = Session.Invoke("a5ws_RequiresQuestionAndAnswer");
                    if (currentSession.Error) // not passed a dynamic object so will have to cast it
                    {
                        this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(currentSession);
                    }
                    else
                    {
                        xreturn = (bool)currentSession.ReturnDataValue; // can just cast as we are converting from a dynamic to the required type
                    }
                }
                catch (System.Exception e)
                {
                    m_CallResult = new WelsaRex.CallResult(e);
                }
                finally
                {
                    // if we have a dynamic non-null object and that object has an IDisposable interface apply it
                    if ((currentSession != null) && (currentSession is IDisposable))
                    {
                        currentSession.Dispose();
                    }
                }

                return xreturn;
            }
        }
        #endregion
    }
}
