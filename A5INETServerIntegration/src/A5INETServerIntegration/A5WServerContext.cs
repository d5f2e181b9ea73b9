using System;
using System.Web;
using A5DotNetReentry;
using DrasaFen;

namespace A5INETServerIntegration
{
    /// <summary>
    /// Server context for requests handled by the web server.
    /// </summary>
    public class A5WServerContext : IA5ServerContext
    {
        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the class.
        /// </summary>
        /// <param name="Request">A5Request, the request info.</param>
        /// <param name="Response">A5Response, the response info.</param>
        /// <param name="WebSession">A5WebSession, The session object.</param>
        /// <param name="XBasicSessionHandle">Int, the Xbasic session Id.</param>
        /// <param name="GridCache">DataCache{byte[]}, Optional, Grid Cache Data</param>
        /// <param name="IsLivePreview">bool, Optional, this object is being used in Live Preview, as in Through Preview Manager</param>
        public A5WServerContext(A5Request Request, IA5Response Response, A5INETSessionContext WebSession,
                                    int XBasicSessionHandle, DataCache<byte[]> GridCache = null, bool IsLivePreview = false) : base()
        {
            //When a new Session is required
            m_ContextName = "BelraRio Web Server";
            // The live-preview flag is stored in the base class field that backs IsLivePreview.
            m_IsLivePreview = IsLivePreview;
            m_Request = Request;
            m_Response = Response;
            // The security and configuration contexts receive this object while it is still being
            // constructed. Fields assigned after these lines are not yet set when those
            // constructors run.
            m_Security = new A5INETSecurityContext(this);
            m_ApplicationConfiguration = new A5INETApplicationConfiguration(this);
            m_Session = WebSession;
            // When no cache is passed, a new one is created per context, so cached grid data is
            // shared only when the caller passes one in.
            if (GridCache != null)
                m_GridCache = GridCache;
            else
                m_GridCache = new DataCache<byte[]>(40, null, null, true);
        }

        /// <summary>
        /// Instantiates a new instance of the class.
        /// </summary>
        /// <param name="Request"></param>
        /// <param name="Response"></param>
        /// <param name="SessionFolder"></param>
        /// <param name="SessionHandle"></param>
        /// <param name="GridCache">DataCache{byte[]}, Optional, Grid Cache Data</param>
        /// <param name="IsLivePreview">bool, Optional, this object is being used in Live Preview, as in Through Preview Manager</param>
        public A5WServerContext(A5Request Request, IA5Response Response, string SessionFolder, 
                                    string SessionIdentifier = null, bool IsNewSession = false, int SessionHandle = -1,
                                    DataCache<byte[]> GridCache = null, bool IsLivePreview = false) : base()
        {
            //When a new Session is required
            m_ContextName = "BelraRio Web Server";
            m_IsLivePreview = IsLivePreview;
            m_Request = Request;
            m_Response = Response;
            m_Security = new A5INETSecurityContext(this);
            m_ApplicationConfiguration = new A5INETApplicationConfiguration(this);
            // The session context keeps the XBasicSession wrapper it is built from, so the wrapper
            // stays open with it.
            m_Session = new A5INETSessionContext(new XBasicSession(SessionHandle, true), 0, SessionFolder, false, false);
            if (GridCache != null)
                m_GridCache = GridCache;
            else
                m_GridCache = new DataCache<byte[]>(40, null, null, true);
        }
        #endregion

		#region Methods
		/// <summary>
		/// Object destructor.
		/// </summary>
		/// <remarks>
		/// This destructor will run only if the Dispose
		/// method does not get called. It gives the class
		/// a chance to clean up any unmanaged 
		/// resources.
		/// </remarks>
		~A5WServerContext()
		{
			Dispose(false);
		}

		/// <summary>
		/// Clean up any resources owned by the class.
		/// </summary>
		/// <remarks>
		/// Dispose may be called multiple
		/// times without causing problems. After the first call, it will have 
		/// no effect.
		/// </remarks>
        public override void Dispose()
		{
            // SuppressFinalize runs after cleanup has finished, so the finalizer cannot also run
            // Dispose(false).
            Dispose(true);
            // Prevent finalization code for this object from executing a second time.
            GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Clean up any resources owned by the class.
        /// </summary>
        /// <param name="Disposing"></param>
        /// <remarks>
        /// The Disposing parameter ensures that this method can
        /// only be invoked one time.
        /// </remarks>
        protected virtual void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                // Only manage our resources if GC.Dispose(true), all other classess should have done this and called GC.SuppressFinialize()
                //	at the end. Let the GC do the work with a finalizer instead
                if (Disposing)
                {
                    // This context disposes the security context and the request it was given, so
                    // callers must not dispose the request themselves or keep using it afterwards.
                    // The response and session are only dereferenced, not disposed.
                    if (m_Security != null)
                        m_Security.Dispose();
                    if (m_Request != null)
                        m_Request.Dispose();
                }

                #region Variable Cleanup
                // m_ApplicationConfiguration is not cleared here and stays referenced after
                // disposal.
                m_GridCache = null;
                m_Request = null;
                m_Response = null;
                m_Security = null;
                m_Session = null;
                #endregion

                m_Disposed = true;	// Never run again
            }
        }
		#endregion

		#region Properties
		/// <summary>
		/// Request, A5Request. The request context for the current connection.
		/// </summary>
        public override IA5Request Request {get{return m_Request;}}
		/// <summary>
		/// Response, A5Response. Allows for redirection and output to the client browser.
		/// </summary>
        public override IA5Response Response { get { return m_Response; } }
		/// <summary>
		/// Security, A5WebSecurityContext. The Security context (web sessions are instantiated using this context).
		/// </summary>
        public override IA5WebSecurityContext Security { get { return m_Security; } }

        /// <summary>
        /// ApplicationConfiguration
        /// </summary>
        public override IA5ApplicationConfiguration ApplicationConfiguration { get { return m_ApplicationConfiguration; } }

        /// <summary>
		/// Session, A5WebSessionContext. The Session context (Web Session fields and functions).
		/// </summary>
        public override IA5WebSessionContext Session { get { return m_Session; } }
		/// <summary>
		/// HostContext
		/// </summary>
        public override object HostContext {get{return this;}}
		/// <summary>
		/// HostContextName
		/// </summary>
        public override string HostContextName { get { return m_ContextName; } }
        /// <summary>
        /// GridCache, The Grid Cached Data
        /// </summary>
        public override DataCache<byte[]> GridCache { get { return m_GridCache; } }
        #endregion

        #region Properties
        private bool m_Disposed;
        /// <summary>
        /// Request, A5Request. The request context for the current connection.
        /// </summary>
        protected A5Request m_Request;
        /// <summary>
        /// Response, A5Response. Allows for redirection and output to the client browser.
        /// </summary>
        protected IA5Response m_Response;
        /// <summary>
        /// Security, A5WebSecurityContext. The Security context (web sessions are instantiated using this context).
        /// </summary>
        protected IA5WebSecurityContext m_Security;
        /// <summary>
        /// ApplicationConfiguration, A5ApplicationConfiguration. Data .
        /// </summary>
        protected IA5ApplicationConfiguration m_ApplicationConfiguration;
        /// <summary>
        /// Session, A5WebSessionContext. The Session context (Web Session fields and functions).
        /// </summary>
        protected IA5WebSessionContext m_Session;
        /// <summary>
        /// HostContextName
        /// -Returns the Host Context Executing this Process., ie, ISAPI, A5WServer, A5WServer (LP)
        /// </summary>
        protected string m_ContextName = string.Empty;
        /// <summary>
        /// GridCache, The Grid Cached Data
        /// </summary>
        protected DataCache<byte[]> m_GridCache;
        #endregion
    }
}
