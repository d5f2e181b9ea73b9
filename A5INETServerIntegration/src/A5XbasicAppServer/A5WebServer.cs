/*
 * Holds the shared state of an application server. That state is one XBasicSession built from the
 * given handle, two session managers (one built with Settings.MaxSessions, one with -1), a grid
 * data cache, a gzip file cache, and a file cache that turns a5i source into variable frames. It
 * also holds the MIME type table and lookup tables for error pages and HTTP status texts. The
 * constructors record options and call Init, which creates the session before the managers that
 * take it. Request code then uses the getters and lookups; SessionExists, UpdateSessionTimestamp
 * and CleanExpiredSessions act on both managers. Dispose tears down the caches, managers and
 * session, and nulls their fields.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;
using DrasaFen;
using A5INETServerIntegration;
using A5XbasicAppServer;
using A5DotNetReentry;
using WelsaRex;
using CallResult = DrasaFen.CallResult;
using Util = DrasaFen.Util;

namespace A5XbasicAppServer
{
	public class A5WebServer : IDisposable
	{
		/// <summary>
		/// Static, so these locks are shared by every A5WebServer instance, even though the
		/// timestamps they guard are per instance.
		/// </summary>
		private static readonly object m_LockListenerTime = new object();
		private static readonly object m_LockRequestTime = new object();

		private bool m_Disposed = false;
		private A5FileCache<A5WVariableFrame> m_A5ICache = null;
		protected CallResult m_CallResult = null;
		/// <summary>
		/// Returned by HTTPDATE_ADDINS. When no date is given it is set to the construction time in
		/// universal time, formatted with the "r" pattern.
		/// </summary>
		protected string m_AddinsDate = "";
		protected bool m_EnableLegacySessionFolderProperty = false;
		protected Dictionary<string, string> m_ErrorDescription = null;
		protected DataCache<Byte[]> m_GridCache = null;
		private A5FileCache<Byte[]> m_GzipCache = null;
		protected Dictionary<int, string> m_HTTPStatusDescription = null;
		protected Dictionary<int, string> m_HTTPStatusText = null;
		/// <summary>
		/// Set at construction so both values are meaningful before the first MarkListenerRecycle
		/// or MarkRequestRead call.
		/// </summary>
		protected DateTime m_LastListenerRecycle = DateTime.UtcNow;
		protected DateTime m_LastRequestRead = DateTime.UtcNow;
		protected System.Collections.Specialized.NameValueCollection m_MIMETypes = new System.Collections.Specialized.NameValueCollection();
		protected static bool m_ProcessorCoresRestricted = false;
		protected RequestContextCache m_RequestContextCache = null;
		protected DateTime m_StartTime = System.DateTime.Now;
		protected A5WebSessionManager m_SessionManager = null;
		protected A5WebSessionManager m_SessionManagerUncounted = null;
		protected ServerSettings m_Settings = null;
		protected XBasicSession m_XbasicSession = null;

		public A5WebServer(ServerSettings Settings, int SessionHandle, string AddinsDate = "", bool EnableLegacySessionFolderProperty = false)
		{
			m_EnableLegacySessionFolderProperty = EnableLegacySessionFolderProperty;

			if (!string.IsNullOrEmpty(AddinsDate))
			{
				m_AddinsDate = AddinsDate;
			}
			else
			{
				m_AddinsDate = System.DateTime.Now.ToUniversalTime().ToString("r");
			}

			Init(Settings, SessionHandle);
		}

		/// <summary>
		/// Leaves m_AddinsDate at its empty initial value, so HTTPDATE_ADDINS returns an empty
		/// string for servers built this way.
		/// </summary>
		public A5WebServer(ServerSettings Settings, int SessionHandle, bool EnableLegacySessionFolderProperty)
		{
			m_EnableLegacySessionFolderProperty = EnableLegacySessionFolderProperty;
			Init(Settings, SessionHandle);
		}

		~A5WebServer()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// CleanTempPOSTFiles runs on every call, including repeat calls and the finalizer path,
		/// because it comes before the m_Disposed check. The disposals below happen once and only
		/// on the explicit Dispose path.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			this.CleanTempPOSTFiles();

			if (!m_Disposed)
			{
				if (Disposing)
				{
					if (m_A5ICache != null)
						m_A5ICache.Dispose();

					if (m_GridCache != null)
						m_GridCache.Dispose();

					if (m_GzipCache != null)
						m_GzipCache.Dispose();

					if (m_RequestContextCache != null)
						m_RequestContextCache.Dispose();

					if (m_SessionManager != null)
						m_SessionManager.Dispose();

					if (m_SessionManagerUncounted != null)
						m_SessionManagerUncounted.Dispose();

					if (m_XbasicSession != null)
						m_XbasicSession.Dispose();
				}

				//now, zero out all the other objects
				m_A5ICache = null;
				m_CallResult = null;
				m_ErrorDescription = null;
				m_GridCache = null;
				m_GzipCache = null;
				m_HTTPStatusDescription = null;
				m_HTTPStatusText = null;
				m_MIMETypes = null;
				m_RequestContextCache = null;
				m_SessionManager = null;
				m_SessionManagerUncounted = null;
				m_Settings = null;
				m_XbasicSession = null;

				//Now, mark that we've disposed of the object.
				m_Disposed = true;
			}
		}

		public A5FileCache<A5WVariableFrame> A5ICache
		{
			get { return m_A5ICache; }
		}

		public DataCache<Byte[]> GridCache
		{
			get { return m_GridCache; }
		}

		public A5FileCache<Byte[]> GzipCache
		{
			get { return m_GzipCache; }
		}

		public DateTime LastListenerRecycle
		{
			get { return m_LastListenerRecycle; }
		}

		public DateTime LastRequestRead
		{
			get { return m_LastRequestRead; }
		}

		public System.Collections.Specialized.NameValueCollection MIMETypes
		{
			get { return m_MIMETypes; }
		}

		public int SessionCount
		{
			// Counts only the manager built with Settings.MaxSessions; sessions created through
			// GetSessionUncounted are not included.
			get { return m_SessionManager.SessionCount; }
		}

		public ServerSettings Settings
		{
			get { return m_Settings; }
		}

		public int DEMO_SERVER_RUNTIME
		{
			// A fixed 1800 (60 * 30), independent of the settings.
			get { return (60 * 30); }
		}

		public DateTime DEMO_STARTED
		{
			// Local time from DateTime.Now, unlike the UTC timestamps kept for listener recycle
			// and request reads.
			get { return m_StartTime; }
		}

		public string HTTPDATE_ADDINS
		{
			get { return m_AddinsDate; }
		}

		public string HTTPDATE_FUTURE
		{
			get
			{
				// Takes the year ten years ahead and puts a fixed month, day and time of day in
				// that year, in UTC. Run in year Y it yields that fixed moment in year Y+10. The
				// year passes through ToString("yyyy") and Convert.ToInt32, which gives the same
				// number as NextYear.Year.
				System.DateTime dt = System.DateTime.Now;
				System.DateTime NextYear = dt.AddYears(10);

				return new DateTime(Convert.ToInt32(NextYear.ToString("yyyy")), 3, 29, 7, 35, 0, DateTimeKind.Utc).ToString("R");
			}
		}

		public string HTTPDATE_PAST
		{
			get { return "Mon, 09 Jun 2003 09:25:00 GMT"; }
		}

		public void CleanExpiredSessions()
		{
            // Both managers are cleaned because a session can live in either one.
            m_SessionManager.CleanExpiredSessions();
            m_SessionManagerUncounted.CleanExpiredSessions();
		}

		public void CleanTempPOSTFiles()
		{
			try
			{
				// Deletes files matching A5H*.tmp in the temp folder once their last access is at
				// least 10 minutes old. A file last accessed 9 minutes ago stays until a later
				// call. A failed delete skips that one file, and a failure while listing the
				// folder ends the method silently.
				DirectoryInfo objTempDir = new DirectoryInfo(Path.GetTempPath());
				FileInfo[] arrTempFiles = objTempDir.GetFiles("A5H*.tmp");
				foreach (var objTempFile in arrTempFiles)
				{
					if (objTempFile.LastAccessTime + new TimeSpan(0, 10, 0) <= DateTime.Now)
					{
						try { objTempFile.Delete(); }
						catch (Exception) { }
					}
				}
			}
			catch (Exception) { }
		}

		private void Init(ServerSettings Settings, int SessionHandle)
		{
			m_Settings = Settings;

			// Must exist before the session managers below, which receive it.
			m_XbasicSession = new A5DotNetReentry.XBasicSession(SessionHandle, true);

			m_CallResult = new CallResult(0, null, 0, null, 0, null);

			m_GridCache = new DataCache<Byte[]>(m_Settings.GridCache.MaximumRAMInMB, m_Settings.GridCache.DiskCacheFolder, m_Settings.GridCache.CacheFileExtension, m_Settings.GridCache.CacheEnabled);

			// Also stored in the static ServerUtility.MIMETypes, so the static holds the table of
			// whichever server ran Init last.
			m_MIMETypes = ServerUtility.LoadMIMETypesCollection(m_Settings.MIMETypesFile);
			ServerUtility.MIMETypes = m_MIMETypes;

			m_RequestContextCache = new RequestContextCache(m_Settings);
			m_SessionManager = new A5WebSessionManager(m_XbasicSession, m_Settings.Session_Timeout, m_Settings.SessionFolders.Path, m_EnableLegacySessionFolderProperty, m_Settings.MaxSessions);
            // Passes false for the legacy folder property and -1 as the session limit, whatever
            // the settings say.
            m_SessionManagerUncounted = new A5WebSessionManager(m_XbasicSession, m_Settings.Session_Timeout, m_Settings.SessionFolders.Path, false, -1);          

			// A5ICache produces A5WVariableFrame objects through A5ITransformation; GzipCache
			// produces compressed bytes through GzipTransformation.
			m_A5ICache = new A5FileCache<A5WVariableFrame>(new A5FileCache<A5WVariableFrame>.FileTransformation(A5ITransformation), -1);
			m_GzipCache = new A5FileCache<Byte[]>(new A5FileCache<Byte[]>.FileTransformation(GzipTransformation), 20);

			// Keys are the error-type names that ErrorDescription looks up. Values are HTML
			// fragments, most of them a one-line summary followed by paragraph markup.
			m_ErrorDescription = new Dictionary<string, string>(12);
			m_ErrorDescription.Add("InvalidClusterConfig", "Invalid Cluster Configuration\r\n<p>This Application Server received a request from an Application Connector without first being processed\r\nby a Cluster Mannager. This is not a valid Managed Application Cluster configuration.</p>");
			m_ErrorDescription.Add("ServerNotLicensed", "This server is not licensed.\r\n<p>This server cannot process requests without a valid server license installed and activated.</p>\r\n<p>To purchase a different server license, visit the Brightmere Systems website at <a href=\"http://www.brightmere.example/\">http://www.brightmere.example/</a></p>");
			m_ErrorDescription.Add("DemoExpired", "This server's demo mode has expired.\r\n<p>This server was previously running in demo mode because it is not licensed for remote access.\r\nThe demo period has expired so now this server can only process requests from the same computer on which\r\nit is running by using the URL <a href=\"http://localhost/\">http://localhost/</a>.</p>\r\n<p>To purchase a server license, visit the Brightmere Systems website\r\nat <a href=\"http://www.brightmere.example/\">http://www.brightmere.example/</a></p>");
			m_ErrorDescription.Add("LocalOnlyLicense", "This server is not licensed for remote access.\r\n<p>This server can only process requests from the same computer on which\r\nit is running by using the URL <a href=\"http://localhost/\">http://localhost/</a>.</p>\r\n<p>To purchase a server license, visit the Brightmere Systems website\r\nat <a href=\"http://www.brightmere.example/\">http://www.brightmere.example/</a></p>");
			m_ErrorDescription.Add("LicenseExceeded", "This server is not licensed for additional sessions.\r\n<p>This server can only process a limited number of sessions\r\nbased on its license.</p>\r\n<p>To purchase a server license, visit the Brightmere Systems website\r\nat <a href=\"http://www.brightmere.example/\">http://www.brightmere.example/</a></p>");
			m_ErrorDescription.Add("IPDenied", "The security settings of this server do not allow access from your browser.<p>");
			m_ErrorDescription.Add("HostNotSpecified", "Your browser sent a request that this server could not understand.<br />Client sent HTTP/1.1 request without hostname (see RFC2616 sections 9 and 14.23).");
			m_ErrorDescription.Add("ForeignSessionAccessDenied", "Prohibited session folder access.\r\n<p>Access to session files and folders for other sessions is not allowed.</p>");
			m_ErrorDescription.Add("ReadAccessDenied", "The requested file cannot be accessed.\r\n<p>The server was not able to access the requested file.\r\nThis is typically due to your operating system's security permissions on this file or the\r\nfolder it is contained in.</p>");
			m_ErrorDescription.Add("BlockedComponentAccess", "Web Components cannot be directly accessed.\r\n<p>In order to use Web Components, you must place them on an A5W page and then load that page in your browser.</p>");
			m_ErrorDescription.Add("DirBrowseDenied", "This server does not allow directory browsing.\r\n<p>You have requested a directory and that directory does not contain a default page.</p>\r\n<p>If you are the server's administrator, you have several options to resolve this error condition:</p>\r\n<ul>\r\n\t<li><b>Create a default page</b></li>\r\n\t<li><b>Change your default page settings</b> - Modify your default page settings to include a page that already exists in this directory.</li>\r\n\t<li><b>Enable directory browsing</b> - This will display a list of all of the files in your directory and allow site visitors to load any of them.</li>\r\n</ul>");
			m_ErrorDescription.Add("SessionFolderBrowseDenied", "Directory browsing is not allowed for session folders.\r\n<p>The sessions folders on this server are protected and do not permit directory browsing.</p>");
			m_ErrorDescription.Add("ServerLowMemory", "The server is temporarily unable to handle this request due to limited available memory. Please try again later.");
			m_ErrorDescription.Add("ServerNotEnoughMemory", "The server is not able to hanlde a request of this size. Please reduce the size of the request.");

			// Reason phrases keyed by numeric status. Codes not listed here, such as 306 or 418,
			// give "" from StatusDescription.
			m_HTTPStatusDescription = new Dictionary<int, string>(40);
			m_HTTPStatusDescription.Add(100, "Continue");
			m_HTTPStatusDescription.Add(101, "Switching Protocols");
			m_HTTPStatusDescription.Add(200, "OK");
			m_HTTPStatusDescription.Add(201, "Created");
			m_HTTPStatusDescription.Add(202, "Accepted");
			m_HTTPStatusDescription.Add(203, "Non-Authoritative Information");
			m_HTTPStatusDescription.Add(204, "No Content");
			m_HTTPStatusDescription.Add(205, "Reset Content");
			m_HTTPStatusDescription.Add(206, "Partial Content");
			m_HTTPStatusDescription.Add(300, "Multiple Choices");
			m_HTTPStatusDescription.Add(301, "Moved Permanently");
			m_HTTPStatusDescription.Add(302, "Found");
			m_HTTPStatusDescription.Add(303, "See Other");
			m_HTTPStatusDescription.Add(304, "Not Modified");
			m_HTTPStatusDescription.Add(305, "Use Proxy");
			m_HTTPStatusDescription.Add(307, "Temporary Redirect");
			m_HTTPStatusDescription.Add(400, "Bad Request");
			m_HTTPStatusDescription.Add(401, "Unauthorized");
			m_HTTPStatusDescription.Add(402, "Payment Required");
			m_HTTPStatusDescription.Add(403, "Forbidden");
			m_HTTPStatusDescription.Add(404, "Not Found");
			m_HTTPStatusDescription.Add(405, "Not Allowed");
			m_HTTPStatusDescription.Add(406, "Not Acceptable");
			m_HTTPStatusDescription.Add(407, "Proxy Authentication Required");
			m_HTTPStatusDescription.Add(408, "Request Timeout");
			m_HTTPStatusDescription.Add(409, "Conflict");
			m_HTTPStatusDescription.Add(410, "Gone");
			m_HTTPStatusDescription.Add(411, "Length Required");
			m_HTTPStatusDescription.Add(412, "Precondition Failed");
			m_HTTPStatusDescription.Add(413, "Request Entity Too Large");
			m_HTTPStatusDescription.Add(414, "Request-URI Too Long");
			m_HTTPStatusDescription.Add(415, "Unsupported Media Type");
			m_HTTPStatusDescription.Add(416, "Requested Range Not Satisfiable");
			m_HTTPStatusDescription.Add(417, "Expectation Failed");
			m_HTTPStatusDescription.Add(500, "Internal Server Error");
			m_HTTPStatusDescription.Add(501, "Method Not Implemented");
			m_HTTPStatusDescription.Add(502, "Bad Gateway");
			m_HTTPStatusDescription.Add(503, "Service Unavailable");
			m_HTTPStatusDescription.Add(504, "Gateway Timeout");
			m_HTTPStatusDescription.Add(505, "HTTP Version Not Supported");

			// Unlike the descriptions, these values are written as quoted expressions, some joined
			// with *html_escape(Request.SCRIPT_NAME), rather than as plain text.
			m_HTTPStatusText = new Dictionary<int, string>(6);
			m_HTTPStatusText.Add(401, "\"The request requires user authentication.\"");
			m_HTTPStatusText.Add(403, "\"You don't have permission to access \" + *html_escape(Request.SCRIPT_NAME) + \" on this server.\"");
			m_HTTPStatusText.Add(404, "\"The requested URL \" + *html_escape(Request.SCRIPT_NAME) + \" was not found on this server.\"");
			m_HTTPStatusText.Add(413, "\"The data sent in the body of this request is larger than this server is configured to accept. You must upload less data in a request.\"");
			m_HTTPStatusText.Add(414, "\"The URL of this request is too long. If your page has a form that is accepting a large amount of data, you should use the POST method for that form.\"");
			m_HTTPStatusText.Add(500, "\"Error 500\"");
			m_HTTPStatusText.Add(501, "\"Error 501\"");
			m_HTTPStatusText.Add(503, "\"The server is currently unable to process your request. Please try again later.\"");
		}

		public string ErrorDescription(string ErrorType)
		{
			string Result = "";
			// On a miss TryGetValue sets Result to null, overwriting the "" initializer, so the
			// null check restores it. An unknown key such as "Foo" returns "", while a null
			// ErrorType makes TryGetValue throw ArgumentNullException.
			m_ErrorDescription.TryGetValue(ErrorType, out Result); if (Result == null) Result = "";
			return Result;
		}

		public bool GetRequestContext(out RequestContext Context, string ScriptName)
		{
			// Builds a new context on every call and always returns true.
			Context = new RequestContext(ScriptName, Settings);
			return true;
		}

		public A5INETSessionContext GetSession(string Identifier = "", bool Cookieless = false)
		{
			// Goes to the manager built with Settings.MaxSessions; GetSessionUncounted goes to the
			// one built with -1.
			return m_SessionManager.GetSession(Identifier, Cookieless);
		}

        public A5INETSessionContext GetSessionUncounted(string Identifier = "", bool Cookieless = false) {
            return m_SessionManagerUncounted.GetSession(Identifier, Cookieless);
        }

		public void MarkListenerRecycle()
		{
			lock (m_LockListenerTime)
			{
				m_LastListenerRecycle = DateTime.UtcNow;
			}
		}

		public void MarkRequestRead()
		{
			lock (m_LockRequestTime)
			{
				m_LastRequestRead = DateTime.UtcNow;
			}
		}

		public string ResolveMIMEType(string FileExt)
		{
			return ServerUtility.ResolveMIMEType(FileExt, m_MIMETypes);
		}

		public bool SessionExists(string SessionID)
		{
			// The || short-circuits, so the uncounted manager is asked only when the counted one
			// has no such session.
			return m_SessionManager.SessionExists(SessionID) || m_SessionManagerUncounted.SessionExists(SessionID);
		}

		public string StatusDescription(string StatusCode)
		{
			try
			{
				// Non-numeric input such as "abc" makes Convert.ToInt32 throw FormatException,
				// which is caught and returns "". A null string converts to 0, which has no entry,
				// so it also returns "".
				return StatusDescription(Convert.ToInt32(StatusCode));
			}
			catch
			{
				return String.Empty;
			}
		}

		public string StatusDescription(int StatusCode)
		{
			string Result = "";
			m_HTTPStatusDescription.TryGetValue(StatusCode, out Result); if (Result == null) Result = "";
			return Result;
		}

		public string StatusText(string StatusCode)
		{
			try
			{
				// Same conversion as StatusDescription. "404" returns the escaped script-name
				// expression, while "200" returns "" because only the codes listed in Init have
				// text.
				return StatusText(Convert.ToInt32(StatusCode));
			}
			catch
			{
				return String.Empty;
			}
		}

		public string StatusText(int StatusCode)
		{
			string Result = "";
			m_HTTPStatusText.TryGetValue(StatusCode, out Result); if (Result == null) Result = "";
			return Result;
		}

		public void UpdateSessionTimestamp(string SessionID)
		{
			// Sent to both managers because the ID can belong to either one.
			m_SessionManager.UpdateSessionTimestamp(SessionID);
            m_SessionManagerUncounted.UpdateSessionTimestamp(SessionID);
		}

		public void A5ITransformation(byte[] A5ISource, out A5WVariableFrame OutObject, string Filename)
		{
			// The frame's default path is the directory of the a5i file, so
			// "C:\site\a5_application.a5i" gives "C:\site". If Filename has no directory part or
			// GetDirectoryName throws, Document_Root is used instead.
			string filepath = String.Empty;

			try
			{
				filepath = Path.GetDirectoryName(Filename);
			}
			catch
			{
			}

			if (string.IsNullOrEmpty(filepath))
			{
				filepath = m_Settings.Document_Root;
			}

			// The common and security macro code is passed to the constructor, so it is loaded
			// into the frame before the a5i source is evaluated into it.
			OutObject = new A5WVariableFrame(
				filepath,
				INETServerMacros.GetCommonMacros() +
				INETServerMacros.GetA5SecurityMacros());


			// Evaluates the raw a5i bytes in the server's shared session, writing into the new
			// frame. The result object is disposed once it has been converted into m_CallResult.
			using (XBasicObject a5iResult = m_XbasicSession.Invoke("Evaluate_A5W", new object[] { A5ISource, "a5_application.a5i", OutObject.FrameForCSharp, -1 }) as XBasicObject)
			{
				m_CallResult = CallResult.CreateFromXBasicCallResult(a5iResult);
			}

			// On success, copies into Libraries the aex file-name list that the evaluation may
			// have written to Global; if that read fails, Libraries keeps its empty initial value.
			// On failure the call result is thrown as an XBasicException.
			if (m_CallResult.Success)
			{
				try
				{
					OutObject.Libraries = Convert.ToString(OutObject.Global.GetMember("__hidden__webProjectProperties.aexFiles.fileNames"));
				}
				catch
				{
				}
			}
			else
			{
				throw new XBasicException(m_CallResult);
			}

			// Local and Shared are replaced after evaluation, so each frame this method produces
			// ends with fresh, empty Local and Shared frames, whatever the a5i wrote to them.
			OutObject.Local = m_XbasicSession.CreateInstance("P");
			OutObject.Shared = m_XbasicSession.CreateInstance("P");
		}

		public void GzipTransformation(byte[] FileContents, out byte[] GzippedContents, string Filename)
		{
			// Compresses the whole file content in one call to Util.GzipBlob.
			GzippedContents = Util.GzipBlob(FileContents, false);
		}
	}
}
