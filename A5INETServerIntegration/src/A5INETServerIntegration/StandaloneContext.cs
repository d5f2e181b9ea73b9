/*
 * Builds a self-contained server context for running without a web host. The constructor opens an
 * XBasic session and wires up a session context, a request parsed from a fixed GET of /index.a5w,
 * a response, security and configuration objects, and a grid cache. The properties then hand out
 * those objects unchanged. GetSharedContext lazily creates one process-wide instance and returns
 * it on every later call. Disposal follows the standard dispose pattern: the owned objects are
 * released once, and the XBasic session goes last.
 */
using System;
using WelsaRex;
using A5DotNetReentry;
using DrasaFen;
using A5XbasicAppServer;
using System.DirectoryServices;
using System.Web;

namespace A5INETServerIntegration
{
	public class StandaloneContext : IA5ServerContext
	{
		/// <summary>
		/// Set on the first GetSharedContext call and never cleared in this class.
		/// </summary>
		protected static StandaloneContext m_SharedContext;
		private bool m_Disposed;

		protected A5Request m_Request;
		protected IA5Response m_Response;
		protected IA5WebSecurityContext m_Security;
		protected IA5WebSessionContext m_Session;
		protected XBasicSession m_XBasicSession;
		protected IA5ApplicationConfiguration m_ApplicationConfiguration;
		protected DataCache<byte[]> m_GridCache;

		protected string m_ContextName = string.Empty;

		#region -- Constructor/Destructor Definitions --

		/// <summary>
		/// SessionHandle is passed unchanged to the XBasicSession.
		/// </summary>
		public StandaloneContext(int SessionHandle = -1)
		{
			m_ContextName = "Development";

			// The session and request context keep this XBasic session; it stays open until
			// Dispose.
			m_XBasicSession = new XBasicSession(SessionHandle, true);
			m_Session = new A5INETSessionContext(m_XBasicSession, 0, @"c:\a5webroot", false, false);

			// The request object is handed to A5Request, which keeps and disposes it.
			XBasicObject RequestObject = m_XBasicSession.CreateInstance("WebRequest");
			RequestObject.Invoke("InitFromString", "GET /index.a5w HTTP/1.1\r\nHost: foo.bar\r\n\r\n");
			var myScriptMatchSettings = new ServerSettings();
			// The script name read back from the parsed request picks the cached RequestContext,
			// which A5Request receives together with the same settings object.
			var myContextCache = new RequestContextCache(myScriptMatchSettings);
			RequestContext myContext;
			myContextCache.Get(out myContext, RequestObject.GetMember("ScriptName") as string);
			m_Request = new A5Request(RequestObject, myContext, myScriptMatchSettings);

			m_Response = new A5ResponseWithLegacy();
			// Security and configuration both receive this context, so they are created after
			// Request and Session are already assigned.
			m_Security = new A5INETSecurityContext(this);
			m_ApplicationConfiguration = new A5INETApplicationConfiguration(this);
			m_GridCache = new DataCache<byte[]>(2, @"c:\a5webroot\Standalone\GridCache", ".b", true);

		}


		/// <summary>
		/// The finalizer passes false, so only the disposed flag is set and managed members are
		/// left alone, since they may already have been finalized.
		/// </summary>
		~StandaloneContext()
		{
			Dispose(false);
		}

		#endregion
		#region -- Static Members --

		public static StandaloneContext GetSharedContext(int SessionHandle = -1)
		{
			// The handle matters only on the first call; later calls return the existing instance
			// whatever they pass.
			if (m_SharedContext == null) m_SharedContext = new StandaloneContext(SessionHandle);
			return m_SharedContext;
		}

		#endregion
		#region -- Helper Methods --

		public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// m_Disposed turns repeated calls into no-ops. The XBasic session is disposed after the
		/// session and request objects that were built on it.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			if (!m_Disposed)
			{
				if (Disposing)
				{
					if (m_Security != null) m_Security.Dispose();
					if (m_Session != null) m_Session.Dispose();
					if (m_Response != null) m_Response.Dispose();
					if (m_Request != null) m_Request.Dispose();
					if (m_XBasicSession != null) m_XBasicSession.Dispose();
				}

				m_Disposed = true;
			}
		}

		#endregion
		#region -- IA5ServerContext Members --

		public override IA5Request Request
		{
			get { return m_Request; }
		}


		public override IA5Response Response
		{
			get { return m_Response; }
		}


		public override IA5WebSecurityContext Security
		{
			get { return m_Security; }
		}


		public override IA5ApplicationConfiguration ApplicationConfiguration
		{
			get { return m_ApplicationConfiguration; }
		}


		public override IA5WebSessionContext Session
		{
			get { return m_Session; }
		}


		public override object HostContext
		{
			// The standalone context serves as its own host object.
			get { return this; }
		}


		public override string HostContextName
		{
			get { return m_ContextName; }
		}


		public override DataCache<byte[]> GridCache
		{
			get { return m_GridCache; }
		}

		#endregion
	}
}
