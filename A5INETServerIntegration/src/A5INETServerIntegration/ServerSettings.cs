namespace A5INETServerIntegration
{
	/// <summary>
	/// Provides access to the BelraRio Internet Server.NET (A5INETS)
	/// settings. Contains properties corresponding to each server setting, and
	/// has constructors to build the settings from the current Alpha.ini, from
	/// an XBasic A5P_HttpServerSettings object, or from a large number of
	/// scalar values.
	/// </summary>
	public partial class ServerSettings
	{
		#region Fields - Server settings (Converted values)
		
		/// <summary>
		/// Field initializers run before any constructor body. A constructor that does not assign a
		/// field leaves it with the value given here.
		/// </summary>
		protected string m_A5wPageExtension = ".a5w";
		protected string m_AccessLog = "access.log";
		/// <summary>
		/// "Deny" makes IPList a block list, but only when m_EnableIPRestriction is true. With the
		/// initial values, restriction is off and the list is empty.
		/// </summary>
		protected string m_AllowDenyIP = "Deny";
		protected bool m_AllowDirBrowse = false;
		protected bool m_Autostart = false;
		/// <summary>
		/// An empty bind address leaves the choice of interface to the server.
		/// </summary>
		protected string m_BindIP = string.Empty;
		/// <summary>
		/// Measured in seconds after the header has arrived. The initial total allowance for a
		/// request is therefore 30 seconds for the header plus 60 for the body.
		/// </summary>
		protected int m_BodyReadTimeout = 60;
		protected bool m_CheckSecurity = true;
		protected ServerSettings.DebugSettings m_DebugSettings =
			new ServerSettings.DebugSettings();
		/// <summary>
		/// The default page is a CRLF-separated list of candidate names, checked in the order
		/// listed, with index.a5w first and MainMenu.a5w last.
		/// </summary>
		protected string m_DefaultPage = "index.a5w\r\ndefault.a5w" +
			"\r\nindex.html\r\nindex.htm\r\ndefault.html\r\ndefault.htm" +
			"\r\nMainMenu.a5w";
		protected string m_DocumentRoot = string.Empty;
		protected bool m_EnableGzip = true;
		protected bool m_EnableIPRestriction = false;
		protected string m_Error400 = string.Empty;
		protected string m_Error401 = string.Empty;
		protected string m_Error403 = string.Empty;
		protected string m_Error404 = string.Empty;
		protected string m_Error405 = string.Empty;
		protected string m_Error406 = string.Empty;
		protected string m_Error407 = string.Empty;
		protected string m_Error408 = string.Empty;
		protected string m_Error411 = string.Empty;
		protected string m_Error412 = string.Empty;
		protected string m_Error413 = string.Empty;
		protected string m_Error414 = string.Empty;
		protected string m_Error417 = string.Empty;
		protected string m_Error500 = string.Empty;
		protected string m_Error501 = string.Empty;
		protected string m_Error502 = string.Empty;
		protected string m_Error503 = string.Empty;
		protected string m_Error504 = string.Empty;
		protected string m_Error505 = string.Empty;
		protected string m_ErrorLog = "error.log";
		protected ServerSettings.GridCacheSettings m_GridCacheSettings =
			new ServerSettings.GridCacheSettings( 40, true, null, ".cache" );
		/// <summary>
		/// Seconds allowed for the request header to arrive.
		/// </summary>
		protected int m_HeaderReadTimeout = 30;
		protected ServerSettings.InternalResourceSettings m_InternalResources =
			new ServerSettings.InternalResourceSettings( true, true, true, true );
		protected string m_IPList = string.Empty;
		protected ServerSettings.KeepAliveSettings m_KeepAlive =
			new ServerSettings.KeepAliveSettings( true, 10, 15 );
		protected string m_Licenses = string.Empty;
		protected bool m_Logging = false;
		protected ServerSettings.LogRotationSettings m_LogRotation =
			new ServerSettings.LogRotationSettings( false, false, 1024 );
		/// <summary>
		/// Both transfer limits are in megabytes: 512 MB for downloads and 32 MB for uploads.
		/// </summary>
		protected int m_MaximumDownloadMB = 512;
		protected int m_MaximumUploadMB = 32;
		/// <summary>
		/// The limit is counted in bytes of the URL, giving 8192 bytes here.
		/// </summary>
		protected int m_MaximumUriLength = 8192;
		/// <summary>
		/// -1 is the initial value for MaxSessions here and the default of the optional constructor
		/// parameter. It is kept unless a constructor supplies another number.
		/// </summary>
		protected int m_MaxSessions = -1;
		protected string m_MIMEFile = string.Empty;
		/// <summary>
		/// The three prompt flags and m_WarnOnShutdown affect interactive start and stop behaviour
		/// only, not request handling.
		/// </summary>
		protected bool m_PromptOnStart = true;
		protected bool m_PromptOnStop = true;
		protected bool m_PromptWithUrl = true;
		protected bool m_ReuseThreads = true;
		protected ServerSettings.SamplePagesSettings m_SamplePages =
			new ServerSettings.SamplePagesSettings( true, "/AlphaSamplePages" );
		protected string m_ServerName = string.Empty;
		/// <summary>
		/// Port 80 is used unless a constructor supplies another port. With SSL enabled, a
		/// different port may need to be set explicitly.
		/// </summary>
		protected int m_ServerPort = 80;
		protected string m_ServerSoftware = string.Empty;
		/// <summary>
		/// Controls whether the Server: and X-Powered-By: headers are sent. m_ServerSoftware
		/// supplies the text of the Server header.
		/// </summary>
		protected bool m_ServerSignature = true;
		protected string m_SessionCookieName = "A5WSessionID";
		/// <summary>
		/// 900 seconds gives a 15-minute session timeout.
		/// </summary>
		protected int m_SessionTimeout = 900;
		protected bool m_SessionCookiesEnabled = true;
		protected ServerSettings.SessionFolderSettings m_SessionFolders =
			new ServerSettings.SessionFolderSettings( @"\", @"/" );
		protected string m_SSLCertificateChainFile = string.Empty;
		protected string m_SSLCertificateFile = string.Empty;
		/// <summary>
		/// This passphrase protects the private key named by m_SSLKeyFile and is held as plain text
		/// in this field.
		/// </summary>
		protected string m_SSLCertificatePassword = string.Empty;
		/// <summary>
		/// This is an OpenSSL-style cipher list. It is used only when m_SSLEnabled is true, which
		/// is off initially.
		/// </summary>
		protected string m_SSLCipherList = "ALL:-ADH:+HIGH:+MEDIUM:-LOW:-SSLv2:-EXP";
		protected bool m_SSLEnabled = false;
		protected string m_SSLKeyFile = string.Empty;
		protected ServerSettings.ThreadSettings m_Threads =
			new ServerSettings.ThreadSettings();
		protected string m_Title = string.Empty;
		protected string m_TraceLogFolder = string.Empty;
		protected bool m_WarnOnShutdown = true;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructs ServerSettings with the current values from Alpha.ini.
		/// </summary>
		/// <remarks>
		/// This hidden procedure constructs and returns an XBasic
		/// A5P_HttpServerSettings object using the current values from
		/// Alpha.ini (via an A5DotNet call).
		/// </remarks>
		public ServerSettings()
		{
			// Both the session and the returned settings object are disposed by nested using
			// blocks, so the settings object is released first, while the session that produced it
			// is still open. InitWithXbasicSettings must finish copying values inside the inner
			// block, because nothing from oSettings is kept after it.
			using ( A5DotNetReentry.XBasicSession sess =
				new A5DotNetReentry.XBasicSession( -1, true ) )
			{
				// The 'as' cast gives null rather than throwing when the invoked procedure returns
				// something other than an XBasicObject, and that null is what reaches
				// InitWithXbasicSettings.
				using ( A5DotNetReentry.XBasicObject oSettings =
					sess.Invoke( "__hidden__httpd_settings_get" )
					as A5DotNetReentry.XBasicObject )
				{
					InitWithXbasicSettings( oSettings );
				}
			}
		}

		/// <summary>
		/// Constructs ServerSettings with the current values from Alpha.ini
		/// and the given maximum number of sessions.
		/// </summary>
		/// <param name="MaxSessions">
		/// The maximum number of sessions (processes) to open at a time.
		/// </param>
		public ServerSettings( int MaxSessions )
		{
			// MaxSessions is stored before the ini values are read. If InitWithXbasicSettings also
			// assigns m_MaxSessions, its value replaces this one, so keep this order in mind when
			// changing either.
			m_MaxSessions = MaxSessions;
			using ( A5DotNetReentry.XBasicSession sess =
				new A5DotNetReentry.XBasicSession( -1, true ) )
			{
				using ( A5DotNetReentry.XBasicObject oSettings =
					sess.Invoke( "__hidden__httpd_settings_get" )
					as A5DotNetReentry.XBasicObject )
				{
					InitWithXbasicSettings( oSettings );
				}
			}
		}

		/// <summary>
		/// Constructs ServerSettings with an instance of XBasic's
		/// A5P_HttpServerSettings class. This class can be created from a call
		/// to A5INETS.GetServerSettingsFromIni from any .ini file.
		/// </summary>
		/// <param name="XbasicServerSettings">
		/// An A5P_HttpServerSettings object from XBasic, most likely created by
		/// the A5INETS.GetServerSettingsFromIni method from XBasic.
		/// </param>
		public ServerSettings( A5DotNetReentry.XBasicObject XbasicServerSettings )
		{
			// The caller keeps ownership of XbasicServerSettings; this constructor does not
			// dispose it.
			InitWithXbasicSettings( XbasicServerSettings );
		}

		/// <summary>
		/// Constructs ServerSettings with an instance of XBasic's
		/// A5P_HttpServerSettings class. This class can be created from a call
		/// to A5INETS.GetServerSettingsFromIni from any .ini file.
		/// </summary>
		/// <param name="XbasicServerSettings">
		/// An A5P_HttpServerSettings object from XBasic, most likely created by
		/// the A5INETS.GetServerSettingsFromIni method from XBasic.
		/// </param>
		/// <param name="MaxSessions">
		/// The maximum number of sessions (processes) to open at a time.
		/// </param>
		public ServerSettings( A5DotNetReentry.XBasicObject XbasicServerSettings,
			int MaxSessions )
		{
			// Stored before the XBasic object is read, for the same reason as in the ini-reading
			// constructor: a later assignment inside InitWithXbasicSettings would win.
			m_MaxSessions = MaxSessions;
			InitWithXbasicSettings( XbasicServerSettings );
		}

		/// <summary>Constructs ServerSettings with a large number of scalar values</summary>
		/// <remarks>
		/// This constructor will not have any impact on servers started outside
		/// of those .NET methods that accept a ServerSettings object.
		/// 
		/// Some default values have non-routine implied values, indicated below
		/// with *. Note that the individual items are named in the same way they
		/// appear in the Alpha.ini file, rather than in the way .NET properties
		/// are traditionally capitalized.
		/// </remarks>
		/// <param name="A5w_PageExtension">The file extension used for BelraRio web pages</param>
		/// <param name="AccessLog">The filename and path for the access log file</param>
		/// <param name="AllowDenyIP">
		/// Determines whether the AllowIP or DenyIP restriction types are used
		/// if EnableIPRestriction is true. *
		/// </param>
		/// <param name="AllowDirBrowse">Determines whether directory browsing is allowed</param>
		/// <param name="AutoStart">Internet servers are started manually *</param>
		/// <param name="BindIP">The IP address to bind the server to *</param>
		/// <param name="BodyReadTimeout">
		/// The maximum number of seconds after the header is received in which
		/// the body must also be received
		/// </param>
		/// <param name="CheckSecurity">Determines whether to check security before processing a request</param>
		/// <param name="RawHttpLogfile">The file to contain raw HTTP log information *</param>
		/// <param name="RawHttpLogging">Determines whether to log raw HTTP information</param>
		/// <param name="ThreadTransitionLogfile">The file to contain thread transition information</param>
		/// <param name="ThreadTransitionLogging">Determines whether to log thread transition information</param>
		/// <param name="XbasicErrorStackLogfile">The file in which to log XBasic error stack information</param>
		/// <param name="XbasicErrorStackLogging">Determines whether to log XBasic error stack information</param>
		/// <param name="DefaultPage">
		/// The name of the default page for the website
		/// </param>
		/// <param name="DocumentRoot">The path to the web pages</param>
		/// <param name="EnableGzip">Determines whether to compress content if the user agent accepts gzip</param>
		/// <param name="EnableIPRestriction">
		/// True to enable access control by IP address, which is also limited by
		/// the IP addresses and usage specified below, based also on whether
		/// AllowDenyIP is true or false
		/// </param>
		/// <param name="Error400">The name of the 400 error page</param>
		/// <param name="Error401">The name of the 401 error page</param>
		/// <param name="Error403">The name of the 403 error page</param>
		/// <param name="Error404">The name of the 404 error page</param>
		/// <param name="Error405">The name of the 405 error page</param>
		/// <param name="Error406">The name of the 406 error page</param>
		/// <param name="Error407">The name of the 407 error page</param>
		/// <param name="Error408">The name of the 408 error page</param>
		/// <param name="Error411">The name of the 411 error page</param>
		/// <param name="Error412">The name of the 412 error page</param>
		/// <param name="Error413">The name of the 413 error page</param>
		/// <param name="Error414">The name of the 414 error page</param>
		/// <param name="Error417">The name of the 417 error page</param>
		/// <param name="Error500">The name of the 500 error page</param>
		/// <param name="ErrorLog">The filename and path for the error log file</param>
		/// <param name="HeaderReadTimeout">
		/// The maximum number of seconds in which the header must be received
		/// </param>
		/// <param name="IRA5Ajax">
		/// Determines whether to reserve A5Ajax for an internal resource
		/// </param>
		/// <param name="IRA5Image">
		/// Determines whether to reserve A5Image for an internal resource
		/// </param>
		/// <param name="IRFavicon">
		/// Determines whether to reserve favicon.ico for an internal resource
		/// </param>
		/// <param name="IRJavaScript">
		/// Determines whether to reserve A5AjaxLib.js for an internal resource
		/// </param>
		/// <param name="IPList">
		/// The list of white or black listed IP addresses
		/// </param>
		/// <param name="KeepAliveEnable">
		/// Determines whether to use keep-alive connections
		/// </param>
		/// <param name="KeepAliveMaxRequests">
		/// The maximum number of requests to accept on a keep-alive connection
		/// </param>
		/// <param name="KeepAliveMaxTimeout">
		/// The maximum number of seconds to keep a keep-alive connection open
		/// </param>
		/// <param name="Licenses">Any additional license keys needed *</param>
		/// <param name="Logging">Determines whether to log server activity</param>
		/// <param name="LogrotationRotateBySize">
		/// *If true, starts another log file if the size limit is reached
		/// </param>
		/// <param name="LogrotationRotateDaily">*If true, starts another log file each day</param>
		/// <param name="LogrotationSizeLimit">
		/// *The maximum size in megabytes for any log file
		/// </param>
		/// <param name="MaximumDownloadMB">
		/// The maximum size in megabytes for a file download
		/// </param>
		/// <param name="MaximumUploadMB">
		/// The maximum size in megabytes for a file upload
		/// </param>
		/// <param name="MaximumUriLength">
		/// The maximum number of bytes in a URL
		/// </param>
		/// <param name="MIMETypesFile">
		/// The path of the file containing MIME types and their descriptions
		/// </param>
		/// <param name="PromptOnStart">
		/// *Determines whether to prompt for confirmation when starting the server
		/// </param>
		/// <param name="PromptOnStop">
		/// *Determines whether to prompt for confirmation when stopping the
		/// server or closing the host application
		/// </param>
		/// <param name="PromptWithUrl">
		/// *Determines whether to open a web browser directed to the server
		/// after starting it
		/// </param>
		/// <param name="SamplePagesEnabled">
		/// Determines whether to serve sample pages from an internal resource
		/// </param>
		/// <param name="SamplePagesUrlPath">
		/// The URL path at which to respond when using sample pages resource
		/// </param>
		/// <param name="ServerName">The name of the Internet server *</param>
		/// <param name="ServerPort">The TCP/IP port to listen on</param>
		/// <param name="ServerSignature">
		/// Determines whether to serve the Server: and X-Powered-By: headers
		/// </param>
		/// <param name="ServerSoftware">
		/// The server name and version string in the Server header
		/// </param>
		/// <param name="SessionCookieName">
		/// The name of the session cookie the server uses *
		/// </param>
		/// <param name="SessionCookiesEnabled">
		/// Determines whether to turn on session cookies
		/// </param>
		/// <param name="SessionPath">
		/// The path of the temporary folders used for session (user) support *
		/// </param>
		/// <param name="SessionUrl">The URL of the session (user) support folders *</param>
		/// <param name="SessionTimeout">
		/// The session timeout period in seconds
		/// </param>
		/// <param name="SSLCertificateChainFile">
		/// The file containing the server certificate chain, needed if using a
		/// certificate authority chain
		/// </param>
		/// <param name="SSLCertificateFile">
		/// The file containing the unencrypted PEM-encoded X.509 certificate
		/// </param>
		/// <param name="SSLCertificatePassword">
		/// The password phrase used to secure the private key file
		/// </param>
		/// <param name="SSLCipherList">
		/// A string defining SSL encryption strength and settings
		/// </param>
		/// <param name="SSLEnabled">Determines whether to use SSL</param>
		/// <param name="SSLKeyFile">
		/// The file containing the unencrypted PEM-format private key
		/// </param>
		/// <param name="MaxSpareThreads">
		/// *The maximum number of idle threads to keep available
		/// </param>
		/// <param name="MaxThreads">
		/// *The maximum number of threads to create
		/// </param>
		/// <param name="MinSpareThreads">
		/// *The minimum number of threads that must be available
		/// </param>
		/// <param name="StartThreads">
		/// *The number of threads to start when the server starts
		/// </param>
		/// <param name="SystrayTitle">The server name shown in the tray *</param>
		/// <param name="TraceLogFolder">The folder to contain trace log files *</param>
		/// <param name="WarnOnShutdown">
		/// *Determines whether to warn clients on impending shutdown
		/// </param>
		/// <param name="MaxSessions">
		/// The maximum number of sessions (processes) to open at a time.
		/// </param>
		public ServerSettings( string A5w_PageExtension, string AccessLog,
			string AllowDenyIP, bool AllowDirBrowse, bool AutoStart, string BindIP,
			int BodyReadTimeout, bool CheckSecurity, string RawHttpLogfile,
			bool RawHttpLogging, string ThreadTransitionLogfile,
			bool ThreadTransitionLogging, string XbasicErrorStackLogfile,
			bool XbasicErrorStackLogging, string DefaultPage, string DocumentRoot,
			bool EnableGzip, bool EnableIPRestriction, string Error400, string Error401,
			string Error403, string Error404, string Error405, string Error406,
			string Error407, string Error408, string Error411, string Error412,
			string Error413, string Error414, string Error417, string Error500,
			string ErrorLog, int HeaderReadTimeout, bool IRA5Ajax, bool IRA5Image,
			bool IRFavicon, bool IRJavaScript, string IPList, bool KeepAliveEnable,
			int KeepAliveMaxRequests, int KeepAliveMaxTimeout, string Licenses,
			bool Logging, bool LogrotationRotateBySize, bool LogrotationRotateDaily,
			int LogrotationSizeLimit, int MaximumDownloadMB, int MaximumUploadMB,
			int MaximumUriLength, string MIMETypesFile, bool PromptOnStart,
			bool PromptOnStop, bool PromptWithUrl, bool SamplePagesEnabled,
			string SamplePagesUrlPath, string ServerName, int ServerPort,
			bool ServerSignature, string ServerSoftware, string SessionCookieName,
			bool SessionCookiesEnabled, string SessionPath, string SessionUrl,
			int SessionTimeout, string SSLCertificateChainFile,
			string SSLCertificateFile, string SSLCertificatePassword,
			string SSLCipherList, bool SSLEnabled, string SSLKeyFile,
			int MaxSpareThreads, int MaxThreads, int MinSpareThreads,
			int StartThreads, string SystrayTitle, string TraceLogFolder,
			bool WarnOnShutdown,
			// Optional
			int MaxSessions = -1 )
		{
			m_A5wPageExtension = A5w_PageExtension;
			m_AccessLog = AccessLog;
			m_AllowDenyIP = AllowDenyIP;
			m_AllowDirBrowse = AllowDirBrowse;
			m_Autostart = AutoStart;
			m_BindIP = BindIP;
			m_BodyReadTimeout = BodyReadTimeout;
			m_CheckSecurity = CheckSecurity;
			// DebugSettings is modified in place rather than replaced. Any DebugSettings members
			// not set here keep the values from its parameterless constructor.
			m_DebugSettings.RawHttpLogfile = RawHttpLogfile;
			m_DebugSettings.RawHttpLogging = RawHttpLogging;
			m_DebugSettings.ThreadTransitionLogfile = ThreadTransitionLogfile;
			m_DebugSettings.ThreadTransitionLogging = ThreadTransitionLogging;
			m_DebugSettings.XbasicErrorStackLogfile = XbasicErrorStackLogfile;
			m_DebugSettings.XbasicErrorStackLogging = XbasicErrorStackLogging;
			m_DefaultPage = DefaultPage;
			m_DocumentRoot = DocumentRoot;
			m_EnableGzip = EnableGzip;
			m_EnableIPRestriction = EnableIPRestriction;
			m_Error400 = Error400;
			m_Error401 = Error401;
			m_Error403 = Error403;
			m_Error404 = Error404;
			m_Error405 = Error405;
			m_Error406 = Error406;
			m_Error407 = Error407;
			m_Error408 = Error408;
			m_Error411 = Error411;
			m_Error412 = Error412;
			m_Error413 = Error413;
			m_Error414 = Error414;
			m_Error417 = Error417;
			// Error501 through Error505 have no parameters, so this constructor leaves them at
			// their empty-string initial values.
			m_Error500 = Error500;
			m_ErrorLog = ErrorLog;
			m_HeaderReadTimeout = HeaderReadTimeout;
			// The grouped settings are rebuilt from their parts here, so the defaults given in the
			// field initializers no longer apply to them. The grid cache settings have no
			// parameters and keep their initial value.
			m_InternalResources = new ServerSettings.InternalResourceSettings( IRA5Ajax,
				IRA5Image, IRFavicon, IRJavaScript );
			m_IPList = IPList;
			m_KeepAlive = new ServerSettings.KeepAliveSettings( KeepAliveEnable,
				KeepAliveMaxRequests, KeepAliveMaxTimeout );
			m_Licenses = Licenses;
			m_Logging = Logging;
			m_LogRotation = new ServerSettings.LogRotationSettings(
				LogrotationRotateBySize, LogrotationRotateDaily, LogrotationSizeLimit );
			m_MaximumDownloadMB = MaximumDownloadMB;
			m_MaximumUploadMB = MaximumUploadMB;
			m_MaximumUriLength = MaximumUriLength;
			m_MIMEFile = MIMETypesFile;
			m_PromptOnStart = PromptOnStart;
			m_PromptOnStop = PromptOnStop;
			m_PromptWithUrl = PromptWithUrl;
			m_SamplePages = new ServerSettings.SamplePagesSettings( SamplePagesEnabled,
				SamplePagesUrlPath );
			m_ServerName = ServerName;
			m_ServerPort = ServerPort;
			m_ServerSignature = ServerSignature;
			m_ServerSoftware = ServerSoftware;
			m_SessionCookieName = SessionCookieName;
			m_SessionCookiesEnabled = SessionCookiesEnabled;
			m_SessionFolders = new ServerSettings.SessionFolderSettings(
				SessionPath, SessionUrl );
			m_SessionTimeout = SessionTimeout;
			m_SSLCertificateChainFile = SSLCertificateChainFile;
			m_SSLCertificateFile = SSLCertificateFile;
			m_SSLCertificatePassword = SSLCertificatePassword;
			m_SSLCipherList = SSLCipherList;
			m_SSLEnabled = SSLEnabled;
			m_SSLKeyFile = SSLKeyFile;
			m_Threads = new ServerSettings.ThreadSettings( MaxSpareThreads,
				MaxThreads, MinSpareThreads, StartThreads );
			m_Title = SystrayTitle;
			m_TraceLogFolder = TraceLogFolder;
			m_WarnOnShutdown = WarnOnShutdown;
			// Every field is assigned straight from its argument with no range or null check. Null
			// strings, negative timeouts or a thread count above the maximum are stored exactly as
			// passed.
			m_MaxSessions = MaxSessions;
		}
		#endregion
	} // ServerSettings
} // A5INETServerIntegration
