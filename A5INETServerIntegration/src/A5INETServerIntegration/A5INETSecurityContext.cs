using WelsaRex;
using System;
using System.Collections.Generic;
using System.Linq;
using A5DotNetReentry;


namespace A5INETServerIntegration
{
    public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
    {
        #region Internal members

        /// <summary>
        /// Keep track of all the XBasicSession objects created/allocated within the A5INETSecurityContext so that they can be destroyed/disposed when the A5INETSecurityContext object is destroyed.
        /// </summary>
        protected List<XBasicSession> m_XbasicSessions = new List<XBasicSession>();

        /// <summary>
        /// Disposal indicator.
        /// </summary>
        private bool m_Disposed = false;

        /// <summary>
        /// The server context this security context was created for.
        /// </summary>
        protected IA5ServerContext m_ServerContext;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ServerContext">The IA5ServerContext object this security context belongs to.</param>
        /// <remarks>Make the constructor internal so an instance of this class can only be created by our libraries and not outside our universe.</remarks>
        internal A5INETSecurityContext(IA5ServerContext ServerContext)
        {
            m_ServerContext = ServerContext;
        }

        /// <summary>
        /// Safe pattern for disposing an object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Prevent GC from finalizing a disposed object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by the Dispose method to have the object clean up its internal resources.
        /// </summary>
        /// <param name="Disposing">If true, the call comes from Dispose(); if false, from the finalizer.</param>
        protected virtual void Dispose(bool Disposing)
        {
            // Is this object already disposed? Do it only once.
            if (m_Disposed == false)
            {
                // Sessions are managed objects, so they are touched only on the Dispose path. From
                // the finalizer they may already have been finalized.
                if (Disposing)
                {
                    // Dispose of all XBasicSession objects created by this object.
                    foreach (XBasicSession session in m_XbasicSessions)
                    {
                        if (session != null)
                        {
                            session.Dispose();
                        }
                    }

                    // Empty the list of all XBasicSession objects.
                    m_XbasicSessions.Clear();
                }

                // These references are cleared on both paths, so CallResult returns null after
                // disposal.
                m_CallResult = null;
                m_ServerContext = null;

                // Note disposing has been done.
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Destructor.  Cleans up if Dispose was not called.
        /// </summary>
        ~A5INETSecurityContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Creates a new Xbasic session and keeps track of it for disposal.
        /// </summary>
        protected XBasicSession Session
        {
            // Every read creates and registers a new session, so each query in this class gets its
            // own session, and all of them stay alive until Dispose. Store the result in a local
            // if more than one call is needed.
            get
            {
                var Result = new XBasicSession(-1, true);
                m_XbasicSessions.Add(Result);
                return Result;
            }
        }

        /// <summary>
        /// Clears errors.
        /// </summary>
        protected void ClearErrors()
        {
            m_CallResult = new CallResult();
        }

        protected CallResult m_CallResult = new CallResult();
        #endregion

        /// <summary>
        /// Gets the call result of the last operation.
        /// </summary>
        public CallResult CallResult
        {
            get { return m_CallResult; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                // Each query starts from a fresh successful CallResult, so CallResult only ever
                // describes the most recent query.
                ClearErrors();
                try
                {
                    // The unboxing cast throws if the script returns something that is not a bool.
                    // That exception is caught and recorded, and the property reports false.
                    return (bool)Session.Invoke("A5WS_SecurityActive");
                }
                catch (Exception ex)
                {
                    m_CallResult = new CallResult(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the current user.
        /// </summary>
        /// <value>The name of the current user.</value>
        public string CurrentUser
        {
            get
            {
                dynamic RetVal = null;
                string Result = "";
                ClearErrors();
                try
                {
                    RetVal = Session.Invoke("a5ws_CurrentUser");
                    // RetVal is dynamic, so Error and ReturnDataValue are resolved at run time. A
                    // result without these members throws, and the catch below records it.
                    if (RetVal.Error)
                    {
                        m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(RetVal);
                    }
                    else
                    {
                        // A non-string return value becomes null through "as". In that case the
                        // caller gets null, not "", with a successful CallResult.
                        Result = RetVal.ReturnDataValue as string;
                    }
                }
                catch (Exception ex)
                {
                    m_CallResult = new CallResult(ex);
                }
                finally
                {
                    // The script result may hold resources, so it is disposed whether the call
                    // succeeded, reported an error or threw.
                    if (RetVal != null && RetVal is IDisposable)
                    {
                        RetVal.Dispose();
                    }
                }
                return Result;
            }
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <param name="ProviderKey">The provider key.</param>
        public string GetUser(object ProviderKey)
        {
            ClearErrors();
            try
            {

                // A non-string result becomes null through "as". Only an exception gives "".
                return Session.Invoke("a5ws_Get_User_From_GUID", ProviderKey) as string;
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            return "";
        }

        /// <summary>
        /// Gets the user provider key
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        public object GetUserProviderKey(string UserName = null)
        {
            ClearErrors();
            try
            {
                // A null or empty argument falls back to the logged-in user. The null test is
                // already covered by IsNullOrEmpty.
                if (UserName == null || string.IsNullOrEmpty(UserName))
                {
                    UserName = CurrentUser;
                }
                // CurrentUser resets m_CallResult and records its own failure, so this check stops
                // the lookup when reading the current user failed. Without it, the empty name
                // would throw and replace the original error.
                if (m_CallResult.Success == true)
                {
                    // Whitespace-only names are rejected here, after the fallback, so an empty
                    // current user also ends up as an error result rather than a lookup.
                    if (string.IsNullOrWhiteSpace(UserName))
                    {
                        throw new Exception("UserName is empty. No user is logged in or UserName was not specified.");
                    }
                    // The provider key is returned exactly as the script produced it. Null means a
                    // failure, and the reason is in CallResult.
                    return Session.Invoke("a5ws_Get_GUID_From_User", UserName);
                }
            }
            catch (Exception ex)
            {
                m_CallResult = new CallResult(ex);
            }
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether [password reset allowed].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [password reset allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool PasswordResetAllowed
        {
            get
            {
                bool Result = false;
                dynamic RetVal = null;
                ClearErrors();
                try
                {
                    RetVal = Session.Invoke("a5ws_PasswordResetAllowed");
                    if (RetVal.Error)
                    {
                        m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult(RetVal);
                    }
                    else
                    {
                        // The unboxing cast throws if the value is not a bool. The catch records
                        // that, and the result stays false.
                        Result = (bool)RetVal.ReturnDataValue;
                    }
                }
                catch (Exception ex)
                {
                    m_CallResult = new CallResult(ex);
                }
                finally
                {
                    if (RetVal != null && RetVal is IDisposable)
                    {
                        RetVal.Dispose();
                    }
                }
                return Result;
            }
        }
    }
}
