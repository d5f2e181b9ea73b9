using System;
using System.IO;
using A5DotNetReentry;
using A5INETServerIntegration;
using DrasaFen;

namespace A5XbasicAppServer
{
	/// <summary>
	/// Resolves one request path to a file, directory default page, virtual resource or session
	/// target. Instances are cached and refreshed by CheckExists at most once per
	/// m_ExistsCheckWaitSeconds.
	/// </summary>
	public class RequestContext
	{
		#region " WebDefaultPage subclass "

		/// <summary>
		/// Immutable pair of a physical filename and the URL it is served under. An empty Filename
		/// means no page was resolved.
		/// </summary>
		public class WebDefaultPage
		{
			protected string m_Filename = "";
			protected string m_URL = "";

			public WebDefaultPage( string Filename, string URL )
			{
				this.m_Filename = Filename;
				this.m_URL = URL;
			}

			public string Filename
			{
				get { return this.m_Filename; }
			}

			public string URL
			{
				get { return this.m_URL; }
			}
		}
		#endregion

		#region " WebFilename subclass "

		/// <summary>
		/// Splits a physical filename into extension, file name, bare name and directory. Instances
		/// are built only through Create.
		/// </summary>
		public class WebFilename
		{
			/// <summary>
			/// The private constructor. Forces use of Create() method.
			/// </summary>
			private WebFilename(){}

			/// <summary>
			/// Obj is always replaced with a new instance, even when false is returned, so a
			/// caller's previous value is lost on failure. An empty Filename returns false with
			/// every part left as "".
			/// </summary>
			public static bool Create( ref RequestContext.WebFilename Obj, string Filename )
			{
				Obj = new RequestContext.WebFilename();

				if( Filename.Length < 1 ) 
				{
					return false;
				}

				Obj.m_Complete = Filename;

				try
				{
					// Path methods can throw on malformed input, so any exception here is reported
					// as an invalid filename rather than propagated.
					Obj.m_Extension = System.IO.Path.GetExtension( Obj.m_Complete );
					Obj.m_FilenameOnly = System.IO.Path.GetFileName( Obj.m_Complete );
					Obj.m_Name = System.IO.Path.GetFileNameWithoutExtension( Obj.m_FilenameOnly );
				}
				catch
				{
					return false;
				}

				if( String.IsNullOrEmpty( Filename ) || Filename.LastIndexOfAny( System.IO.Path.GetInvalidPathChars() ) >= 0 )
				{
					// Filename is empty or contains invalid characters for a path.
					return false;
				}

				// Determine path of web resource.
				if( Filename.Length >= 260 || Filename.Length >= 248 )
				{
					// If filename is too long for the system to accept, then don't use System.IO.Path.GetDirectoryName.
					if( String.IsNullOrEmpty( Obj.m_FilenameOnly ) )
					{
						// With no file name part, such as a path ending in a backslash, the whole
						// string is treated as the directory.
						Obj.m_Path = Filename;
					}
					else
					{
						// Replace removes every occurrence of the file name, not just the trailing
						// one. For "C:\a\x\x" the result is "C:\a\", because both "x" segments go.
						Obj.m_Path = Filename.Replace( Obj.m_FilenameOnly, String.Empty );
					}
				}
				else
				{
					// Filename is not too long, use System.IO.Path.GetDirectoryName to obtain path.
					try
					{
						// For "C:\web\a.a5w" this yields "C:\web", with no trailing backslash,
						// unlike the long-path branch above.
						Obj.m_Path = System.IO.Path.GetDirectoryName( Filename );
					}
					catch
					{
						return false;
					}
				}

				return true;
			}

			public string Complete
			{
				get { return this.m_Complete; }
			}

			public string Extension
			{
				get { return this.m_Extension; }
			}

			public string FileNameOnly
			{
				get { return this.m_FilenameOnly; }
			}

			public string Name
			{
				get { return this.m_Name; }
			}

			public string Path
			{
				get { return this.m_Path; }
			}

			protected string m_Complete = "";
			protected string m_Extension = "";
			protected string m_FilenameOnly = "";
			protected string m_Name = "";
			protected string m_Path = "";
		}
		#endregion

		#region " AppRoot subclass "

		/// <summary>
		/// Finds the nearest enclosing directory holding a5_application.a5i, falling back to
		/// Document_Root. It also derives the URL of that directory.
		/// </summary>
		public class AppRoot
		{
			internal AppRoot( string Filename, ServerSettings Settings )
			{
				bool ApplicationConfigExists = false;
				string fileDirectoryName = "";
				string Url = "";
				this.m_Filename = Filename;

				// Start at file's directory, and ascend looking for an application root (a5_application.a5i present). The initial root is the directory of the web resource.
				// Determine path of web resource.
				if( String.IsNullOrEmpty( Filename ) || Filename.LastIndexOfAny( System.IO.Path.GetInvalidPathChars() ) >= 0 || Filename.Length >= 260 || Filename.Length >= 248 )
				{
					// If filename is empty, or contains invalid characters for a path, or is too long for the system to accept, then don't use System.IO.Path.GetDirectoryName.
					fileDirectoryName = Settings.Document_Root;
				}
				else
				{
					// Filename is not empty, and does not contain invalid characters, and is not too long, use System.IO.Path.GetDirectoryName to obtain directory name.
					try
					{
						fileDirectoryName = System.IO.Path.GetDirectoryName( Filename );
					}
					catch
					{
						fileDirectoryName = Settings.Document_Root;
					}
				}

				// A bare "\" would be a drive-relative root rather than the web root.
				if( fileDirectoryName == "\\" )
				{
					// Web resource is DOCUMENT_ROOT\script.a5w
					// Do NOT want a PathAndFile.Path of "\", default to the DOCUMENT_ROOT.
					fileDirectoryName = Settings.Document_Root;
				}
				// Walks upward until a config file is found or Document_Root is reached. Each step
				// moves to a parent, so the loop ends at a drive root or an empty name at the
				// latest.
				while( true )
				{
					try
					{
						// An unreadable path counts as no config file here, so the walk continues.
						ApplicationConfigExists = System.IO.File.Exists( fileDirectoryName + @"\a5_application.a5i" );
					}
					catch
					{
					}

					if( ApplicationConfigExists )
					{
						break;
					}

					// Exact string comparison: a trailing-backslash or case difference from
					// Document_Root will not stop the walk here.
					if( fileDirectoryName == Settings.Document_Root )
					{
						// No a5_application.a5i in this and any parent directory (only in the DOCUMENT_ROOT).
						break;
					}

					// At a drive root outside the web, falling back to Document_Root keeps the URL
					// within the site.
					if( fileDirectoryName.EndsWith( @":\" ) )
					{
						// There is no a5_application.a5i in this drive, but this drive is not this web's root, so use web's root directory.
						fileDirectoryName = Settings.Document_Root;
						break;
					}

					if( fileDirectoryName == "" )
					{
						// No more parent directories, and no a5_application.a5i was found, so use web's root directory
						fileDirectoryName = Settings.Document_Root;
						break;
					}

					try
					{
						// Try parent directory.
						fileDirectoryName = System.IO.Directory.GetParent( fileDirectoryName ).FullName;
					}
					catch
					{
						// Current directory has no parent directories, so use web's root directory
						fileDirectoryName = Settings.Document_Root;
					}
				}

				// Build URL for the application root.
				if( String.IsNullOrEmpty( fileDirectoryName ) )
				{
					Url = "/";
				}
				else
				{
					// Document_Root "C:\web" and directory "C:\web\shop\app" give "/shop/app". A
					// directory equal to Document_Root gives "/".
					Url = "/" + fileDirectoryName.Replace( Settings.Document_Root, "" ).Replace( "\\", "/" ).TrimStart( '/' );
				}

				this.m_Page = new RequestContext.WebDefaultPage( fileDirectoryName, Url );
			}

			public string Path
			{
				get { return this.m_Page.Filename; }
			}

			public string Url
			{
				get { return this.m_Page.URL; }
			}

			/// <summary>
			/// Overwritten by the constructor; this default only keeps Path and Url non-null.
			/// </summary>
			protected RequestContext.WebDefaultPage m_Page = new RequestContext.WebDefaultPage( "", "" );
			protected string m_Filename = "";
		}
		#endregion

		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="RequestURI">URL being requested. Examples: "/products/","/store_checkout."</param>
		/// <param name="DotNetServerSettings">Settings. Required for Evbero.NET to have context to load resources from proper locations.</param>
		/// <exception cref="A5DotNetReentry.XBasicReturnCodeException">XBasicReturnCodeException containing code 30052 is thrown when the request URI is not valid.</exception>
		public RequestContext( string RequestURI, ServerSettings DotNetServerSettings )
		{
			// Settings must be assigned before Init, which reads Document_Root and the session
			// settings.
			this.m_ServerSettings = DotNetServerSettings;

			if( !this.Init( RequestURI ) )
			{
				throw new A5DotNetReentry.XBasicReturnCodeException( 30052 );
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="WebRequest">The incoming request object. Must have a scriptname property.</param>
		/// <param name="DotNetServerSettings">Settings. Required for Evbero.NET to have context to load resources from proper locations.</param>
		/// <exception cref="A5DotNetReentry.XBasicReturnCodeException">XBasicReturnCodeException containing code 30052 is thrown when the scriptname property of the WebRequest object is not valid.</exception>
		public RequestContext( A5DotNetReentry.XBasicObject WebRequest, A5INETServerIntegration.ServerSettings DotNetServerSettings )
		{
			// The request is accessed dynamically. A missing scriptname member raises a runtime
			// binder exception, which the catch below turns into code 30052.
			using( dynamic Request = WebRequest )
			{
				this.m_ServerSettings = DotNetServerSettings;

				try
				{
					if( !this.Init( Request.scriptname ) )
					{
						throw new A5DotNetReentry.XBasicReturnCodeException( 30052 );
					}
				}
				catch
				{
					// An exception is occurring when the ScriptName property does not exist on the WebRequest object. Throw an a5 return code.
					throw new A5DotNetReentry.XBasicReturnCodeException( 30052 );
				}
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="WebRequest">The incoming request object. Must have a scriptname property.</param>
		/// <param name="XbasicServerSettings">A5.NET Framework ServerSettingsClass. Required for Evbero.NET to have context to load resources from proper locations.</param>
		/// <exception cref="A5DotNetReentry.XBasicReturnCodeException">XBasicReturnCodeException containing code 30052 is thrown when the scriptname property of the WebRequest object is not valid.</exception>
		public RequestContext( A5DotNetReentry.XBasicObject WebRequest, A5DotNetReentry.XBasicObject XbasicServerSettings )
		{
			using( dynamic Request = WebRequest )
			{
				// Wraps the script-level settings object so Init can use the same ServerSettings
				// members.
				this.m_ServerSettings = new ServerSettings( XbasicServerSettings );

				try
				{
					if( !this.Init( Request.scriptname ) )
					{
						throw new A5DotNetReentry.XBasicReturnCodeException( 30052 );
					}
				}
				catch
				{
					// An exception is occurring when the ScriptName property does not exist on the WebRequest object. Throw an a5 return code.
					throw new A5DotNetReentry.XBasicReturnCodeException( 30052 );
				}
			}
		}
		#endregion

		#region " Private methods "

		/// <summary>
		/// Init the object properties using the given request URL.
		/// </summary>
		/// <param name="RequestURI">The request URI to build the instance properties from.</param>
		/// <returns>True if the given RequestURI is valid; otherwise, false.</returns>
		private bool Init( string RequestURI )
		{
			// Splits the query string on the first '?'. A '?' at index 0 is not split off, so it
			// stays in the path.
			int QuestionMarkIndex = RequestURI.IndexOf( "?" );

			// Split off the query string.
			if( QuestionMarkIndex > 0 )
			{
				this.m_QueryString = RequestURI.Substring( QuestionMarkIndex + 1 );
				RequestURI = RequestURI.Substring( 0, QuestionMarkIndex );
			}
			else
			{
				this.m_QueryString = "";
			}


			if( !RequestURI.StartsWith( "/" ) )
			{
				// For "shop/a.a5w" this gives "/shop/a.a5w". The leading slash is required by the
				// session and LivePreview prefix checks below.
				RequestURI = "/" + RequestURI;
			}
			this.m_ScriptName = RequestURI;
			this.m_ScriptNameOrig = this.m_ScriptName;

			// "/shop/a.a5w" with root "C:\web" becomes "C:\web\shop\a.a5w".
			string RequestFilename = this.m_ServerSettings.Document_Root + RequestURI.Replace( "/", "\\" ).Trim();

			// Ignore parent directory syntax in the URL.
			while( RequestFilename.Contains( @"..\" ) )
			{
				// Repeated until none remain, because one pass over "....\\" can leave a new "..\"
				// behind.
				RequestFilename = RequestFilename.Replace( @"..\", "" );
			}

			//Fixes issue in older versions of .NET where directories requested with a trailing period were interpreted as if
			//the user requested a specific filename by typing "somedir\." which will throw an ArgumentException in .NET versions lower than 2.0.
			//Appending a period at the end of a filename or directory is not valid anyway.
			RequestFilename = RequestFilename.TrimEnd( '.' );

			// Initial default page is the request itself. CheckExists replaces it when the request
			// names a directory.
			this.m_DefaultPage = new WebDefaultPage( RequestFilename, this.m_ScriptName );

			// Create the Filename object.
			if( !WebFilename.Create( ref this.m_Filename, RequestFilename ) )
			{
				// Returning false makes the constructors throw code 30052.
				return false;
			}

			// Check for existence of the request (and find virtual resources, etc.). Also, determine proper application root and load config files.
			this.CheckExists();

			// Once the app root is determined, update the PageName and PagePath by stripping off the app root URL from the ScriptName.
			this.m_ApplicationRoot = new AppRoot( this.m_Filename.Complete, this.m_ServerSettings );

			// Determine if current request is meant for a session
			if( DrasaFen.Util.Left( this.m_ScriptName, Util.Length( this.m_ServerSettings.SessionFolders.URL ) - 1 ) == Util.Left( this.m_ServerSettings.SessionFolders.URL, Util.Length( this.m_ServerSettings.SessionFolders.URL ) - 1 ) )
			{
				// Target a session
				this.m_IsForSession = true;
				// Takes the first path segment after the session folder URL as the session id.
				// With folder URL "/sessions/", "/sessions/abc/p.a5w" gives "abc".
				this.m_TargetSession = DrasaFen.Util.Word( DrasaFen.Util.ReplaceAll( this.m_ScriptName, this.m_ServerSettings.SessionFolders.URL, "", false, -1, -1, 1 ), 1, "/", 1 );
			}
			else if( String.Compare( DrasaFen.Util.Left( this.m_ScriptName, 13 ), "/LivePreview/", StringComparison.CurrentCultureIgnoreCase ) == 0 )
			{
				this.m_IsLivePreview = true;
			}
			// A session-file request is flagged independently of the folder check above, so both
			// branches may set m_IsForSession.
			if( this.m_ScriptName.Contains( m_SessionFilePrefix ) )
			{
				this.m_IsForSession = true;
				this.m_IsSessionFile = true;
			}


			return true;
		}
		#endregion

		#region " Public methods and properties "

		/// <summary>
		/// Re-resolves the request against the file system. Within the wait window the previous
		/// results are kept unchanged. m_ExistsLastChecked starts far in the past, so the first
		/// call always runs.
		/// </summary>
		internal void CheckExists()
		{
			// Only re-check after ExistsCheckWaitSeconds seconds
			if( DateTime.Compare( DateTime.UtcNow, this.m_ExistsLastChecked.AddSeconds( (double)( this.m_ExistsCheckWaitSeconds ) ) ) <= 0 )
			{
				return;
			}
			this.m_ExistsLastChecked = DateTime.UtcNow;

			if( String.Compare( this.m_Filename.Extension, ".a5image", true ) == 0 && this.m_ServerSettings.InternalResources.A5Image )
			{
				// This is a virtual resource
				this.m_IsVirtualResource = true;
				// Returning early leaves m_Exists, page name and application root as they were
				// from Init.
				return;
			}

			bool FileExists = false;

			// Check for existence of file request.
			FileExists = System.IO.File.Exists( this.m_Filename.Complete );

			if( !FileExists )
			{
				// FileExists is False, now check for the existence of a directory request.
				bool DirExists = false;

				DirExists = System.IO.Directory.Exists( this.m_Filename.Complete );

				if( DirExists )
				{
					// Set property flag that this request actually requests a directory
					this.m_IsForDir = true;

					// Page & URL hold Directory
					if( !this.m_DefaultPage.Filename.EndsWith( @"\" ) )
					{
						// Add trailing backslash to Page.Filename.
						this.m_DefaultPage = new RequestContext.WebDefaultPage( this.m_DefaultPage.Filename + @"\", this.m_DefaultPage.URL + "/" );

						// Update the filename with the correct one.
						WebFilename.Create( ref this.m_Filename, this.m_DefaultPage.Filename );
					}

					// ********************
					// Find a default page
					// ********************
					this.m_DefaultPage = this.FindDefaultPageInDir();

					// If a default file isn't found, then see if directory browsing is enabled or not
					if( String.IsNullOrEmpty( this.m_DefaultPage.Filename ) && this.m_ServerSettings.AllowDirBrowse )
					{
						// Directory browsing serves the directory itself under the URL as
						// originally requested.
						this.m_DefaultPage = new RequestContext.WebDefaultPage( this.m_Filename.Complete, this.m_ScriptNameOrig );
					}

					// Check for a successful resolve to the request directory.
					if( !String.IsNullOrEmpty( this.m_DefaultPage.Filename ) )
					{
						FileExists = true;
					}

					// Reset the ScriptName and Filename property to match the index page
					this.m_ScriptName = this.m_DefaultPage.URL;

					// Reset the filename object according to new default page filename.
					WebFilename.Create( ref this.m_Filename, this.m_DefaultPage.Filename );
				}
			} //end-if !fileExists

			// Must create a new Application Root instance because the filename and directory path property of this current instance may have changed since init().
			this.m_ApplicationRoot = new AppRoot( this.m_Filename.Complete, this.m_ServerSettings );

			// If request was not directly found...
			// Check for virtual resource request
			lock( this )
			{
				// A physical file always wins over any virtual resource match.
				if( FileExists )
				{
					// Resource was found.
					this.m_IsVirtualResource = false;
				}
				else if( ( this.m_ServerSettings.InternalResources.A5Ajax && String.Compare( this.m_Filename.Extension, "._a5_ajax", true ) == 0 ) || ( this.m_ServerSettings.InternalResources.A5Image && String.Compare( this.m_Filename.Extension, ".a5image", true ) == 0 ) || ( this.m_ServerSettings.InternalResources.JavaScript && this.m_Filename.Path.EndsWith( @"\JavaScript", true, null ) ) || ( this.m_ServerSettings.InternalResources.Favicon && this.m_ScriptName.EndsWith( "favicon.ico", true, null ) ) || ( this.m_ServerSettings.SamplePages.Enabled && this.m_ScriptName.StartsWith( this.m_ServerSettings.SamplePages.UrlPath, true, null ) && ( this.m_ScriptName.Length <= this.m_ServerSettings.SamplePages.UrlPath.Length + 1 ) ) )
				{
					// Check for virtual resources.
					this.m_IsVirtualResource = true;
				}

				// For a directory with no resolved page, ScriptName is "" and page fields are left
				// unchanged.
				if( !this.m_IsForDir || !String.IsNullOrEmpty( this.m_ScriptName ) )
				{
					// Strip off application (web) root from ScriptName to create proper PageName and PagePath.
					// m_ScriptName = "/test/index.a5w" and web root = "/test/" --> this.m_PageName="index.a5w"
					// m_ScriptName = "/test/sessions/121n31927815hd0gqwgdeqg/index.a5w" and web root = "/test/" --> this.m_PageName="sessions/121n31927815hd0gqwgdeqg/index.a5w"
					this.m_PageName = this.m_DefaultPage.Filename.Substring( this.m_ApplicationRoot.Path.Length + 1 ).Replace( @"\", "/" );
					// For "sub/i.a5w" this gives "sub/". A name without "/" gives "".
					this.m_PagePath = this.m_PageName.Substring( 0, this.m_PageName.LastIndexOf( "/" ) + 1 );
				}
			}

			this.m_Exists = FileExists;
		}

		/// <summary>
		/// Determines which default page (index.a5w, default.htm) exists by
		/// checking the filesystem for directory and filenames requested.
		/// </summary>
		protected WebDefaultPage FindDefaultPageInDir()
		{
			string RequestedDir = this.m_Filename.Path;
			string DefaultFilename = "";
			string RequestURLPath = this.m_ScriptNameOrig;

			if( !RequestedDir.EndsWith( @"\" ) )
			{
				RequestedDir = RequestedDir + @"\";
			}

			if( !RequestURLPath.EndsWith( "/" ) )
			{
				RequestURLPath = RequestURLPath + "/";
			}

			string DefaultPage = this.m_ServerSettings.DefaultPage;
			// DefaultPage holds one candidate name per line, tried in order. The first existing
			// file wins.
			string[] SearchableResources = DefaultPage.Split( new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries );
			for( int i = 0; i < SearchableResources.Length; i++ )
			{
				try
				{
					// A candidate that makes the path invalid is skipped rather than aborting the
					// search.
					if( File.Exists( RequestedDir + SearchableResources[i] ) )
					{
						DefaultFilename = ( RequestedDir + SearchableResources[i] );
						// Don't set Path to real path. Path to directory. Using the actual, resolved Filename path caused browsers to include that internal path in the address bar.
						RequestURLPath = RequestURLPath + SearchableResources[i];
						return new RequestContext.WebDefaultPage( DefaultFilename, RequestURLPath );
					}
				}
				catch
				{
				}
			}

			// Clean up any tied up resources
			System.GC.Collect();

			// No default page can be found
			return new RequestContext.WebDefaultPage( "", "" );
		}

		/// <summary>
		/// Object representing the application root to the given context.
		/// </summary>
		public AppRoot ApplicationRoot
		{
			get { return this.m_ApplicationRoot; }
		}

		/// <summary>
		/// The active default page existing within a physical directory that is being requested.
		/// </summary>
		public WebDefaultPage DefaultPage
		{
			get { return this.m_DefaultPage; }
		}

		/// <summary>
		/// True if the request resource exists prior to initial construction and if CheckExists properly executes; otherwise False.
		/// </summary>
		public bool Exists
		{
			get { return this.m_Exists; }
		}

		/// <summary>
		/// Object containing properties for the requested resource (the request) such as the Extension, Name, FileNameOnly, and Complete properties.
		/// </summary>
		public WebFilename Filename
		{
			get { return this.m_Filename; }
		}

		/// <summary>
		/// True if an existing directory was requested, regardless of if a default page exists within that directory; otherwise False.
		/// </summary>
		public bool IsForDir
		{
			get { return this.m_IsForDir; }
		}

		/// <summary>
		/// True if the request references a web session's folder; otherwise False.
		/// </summary>
		public bool IsForSession
		{
			get { return this.m_IsForSession; }
		}

		public bool IsLivePreview
		{
			get { return this.m_IsLivePreview; }
		}

		public bool IsSessionFile
		{
			get { return this.m_IsSessionFile; }
		}

		/// <summary>
		/// True if the request's resource does not physically exist, but a virtual resource does exist; otherwise False.
		/// </summary>
		public bool IsVirtualResource
		{
			get { return this.m_IsVirtualResource; }
		}

		public string PageName
		{
			get { return this.m_PageName; }
		}

		public string PagePath
		{
			get { return this.m_PagePath; }
		}
		#endregion

		public string ScriptName
		{
			get { return this.m_ScriptName; }
		}

		/// <summary>
		/// Returns the exact session requested.
		/// </summary>
		/// <remarks>
		/// If no session was specifically requested, then this property will contain String.Empty.
		/// </remarks>
		public string TargetSession
		{
			get { return this.m_TargetSession; }
		}

		public string QueryString
		{
			get { return this.m_QueryString; }
		}

		private const string m_SessionFilePrefix = "/A5SessionFile/";
		protected bool m_Exists = false;
		protected bool m_IsForDir = false;
		protected bool m_IsForSession = false;
		protected bool m_IsLivePreview = false;
		protected bool m_IsSessionFile = false;
		protected bool m_IsVirtualResource = false;
		protected DateTime m_ExistsLastChecked = new DateTime( 1911, 12, 31 );
		protected int m_ExistsCheckWaitSeconds = 30;
		protected RequestContext.AppRoot m_ApplicationRoot;
		protected RequestContext.WebDefaultPage m_DefaultPage = new RequestContext.WebDefaultPage( "", "" );
		protected RequestContext.WebFilename m_Filename;
		protected ServerSettings m_ServerSettings;
		protected string m_PageName = "";
		protected string m_PagePath = "";
		protected string m_QueryString = "";
		protected string m_ScriptName = "";
		protected string m_ScriptNameOrig = "";
		protected string m_TargetSession = "";
	}
}
