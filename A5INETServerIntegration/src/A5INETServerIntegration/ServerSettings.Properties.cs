/*
 * Exposes a server's configuration as read-only properties that return private backing fields, and
 * defines the nested settings classes that group related options (debug logs, grid cache, internal
 * resources, keep-alive, log rotation, sample pages, session folders and threads). Top-level
 * properties have only getters, so callers cannot replace a value or a nested object through them.
 * Each nested-object property hands back the stored instance itself, so a caller can still change
 * that object's settable members, and every later reader sees the change. Range rules appear in
 * only two places: the ThreadSettings four-argument constructor and the
 * LogRotationSettings.SizeLimit setter.
 */
namespace A5INETServerIntegration
{
    public partial class ServerSettings
    {

            /// <summary>
            /// Like every top-level property here, this getter returns its backing field exactly as
            /// stored, without trimming, defaulting or validating it, so an empty or null value
            /// reaches callers unchanged.
            /// </summary>
            public string A5W_PageExtension
            {

                get
                {

                    return m_A5wPageExtension;
                }
            }

            public string Access_Log
            {

                get
                {

                    return m_AccessLog;
                }
            }

            /// <summary>
            /// Returned as a raw string; any parsing of its contents is up to callers, because
            /// nothing here splits or checks it.
            /// </summary>
            public string AllowDenyIP
            {

                get
                {

                    return m_AllowDenyIP;
                }
            }

            public bool AllowDirBrowse
            {

                get
                {

                    return m_AllowDirBrowse;
                }
            }

            public bool Autostart
            {

                get
                {

                    return m_Autostart;
                }
            }

            public string BindIP
            {

                get
                {

                    return m_BindIP;
                }
            }

            /// <summary>
            /// The stored integer is returned as is, with no unit conversion and no lower or upper
            /// bound, so zero or a negative value passes straight through to callers.
            /// </summary>
            public int BodyReadTimeout
            {

                get
                {

                    return m_BodyReadTimeout;
                }
            }

            public bool CheckSecurity
            {

                get
                {

                    return m_CheckSecurity;
                }
            }

            /// <summary>
            /// Returns the shared DebugSettings instance. Its members are public fields, so anyone
            /// holding this reference can flip a logging flag or change a log file name for every
            /// other reader.
            /// </summary>
            public DebugSettings Debugging
            {

                get
                {

                    return m_DebugSettings;
                }
            }

            public string DefaultPage
            {

                get
                {

                    return m_DefaultPage;
                }
            }

            public string Document_Root
            {

                get
                {

                    return m_DocumentRoot;
                }
            }

            public bool EnableGzip
            {

                get
                {

                    return m_EnableGzip;
                }
            }

            public bool EnableIPRestriction
            {

                get
                {

                    return m_EnableIPRestriction;
                }
            }

            /// <summary>
            /// Each Error_ property from here through Error_505 returns its own backing string with
            /// no fallback, so a caller that needs a default for an unset code must supply it
            /// itself.
            /// </summary>
            public string Error_400
            {

                get
                {

                    return m_Error400;
                }
            }

            public string Error_401
            {

                get
                {

                    return m_Error401;
                }
            }

            public string Error_403
            {

                get
                {

                    return m_Error403;
                }
            }

            public string Error_404
            {

                get
                {

                    return m_Error404;
                }
            }

            public string Error_405
            {

                get
                {

                    return m_Error405;
                }
            }

            public string Error_406
            {

                get
                {

                    return m_Error406;
                }
            }

            public string Error_407
            {

                get
                {
                    
                    return m_Error407;
                }
            }

            public string Error_408
            {

                get
                {

                    return m_Error408;
                }
            }

            public string Error_411
            {

                get
                {

                    return m_Error411;
                }
            }

            public string Error_412
            {

                get
                {

                    return m_Error412;
                }
            }

            public string Error_413
            {

                get
                {

                    return m_Error413;
                }
            }

            public string Error_414
            {

                get
                {

                    return m_Error414;
                }
            }

            public string Error_417
            {

                get
                {

                    return m_Error417;
                }
            }

            public string Error_500
            {

                get
                {

                    return m_Error500;
                }
            }

            public string Error_501
            {

                get
                {

                    return m_Error501;
                }
            }

            public string Error_502
            {

                get
                {

                    return m_Error502;
                }
            }

            public string Error_503
            {

                get
                {

                    return m_Error503;
                }
            }

            public string Error_504
            {

                get
                {

                    return m_Error504;
                }
            }

            public string Error_505
            {

                get
                {

                    return m_Error505;
                }
            }

            public string Error_Log
            {

                get
                {

                    return m_ErrorLog;
                }
            }

            /// <summary>
            /// Returns the stored GridCacheSettings object rather than a copy. Its setters change
            /// the one instance every caller shares, even though this property has no setter.
            /// </summary>
            public GridCacheSettings GridCache
            {

                get
                {

                    return m_GridCacheSettings;
                }
            }

            /// <summary>
            /// Like BodyReadTimeout, the value is passed on unchecked, so callers must handle zero
            /// or negative values themselves.
            /// </summary>
            public int HeaderReadTimeout
            {

                get
                {

                    return m_HeaderReadTimeout;
                }
            }

            public InternalResourceSettings InternalResources
            {

                get
                {

                    return m_InternalResources;
                }
            }

            public string IPList
            {

                get
                {

                    return m_IPList;
                }
            }

            /// <summary>
            /// Returns the shared KeepAliveSettings instance; changes made through its setters are
            /// seen by every later reader of this property.
            /// </summary>
            public KeepAliveSettings KeepAlive
            {

                get
                {

                    return m_KeepAlive;
                }
            }

            public string Licenses
            {

                get
                {

                    return m_Licenses;
                }
            }

            public bool Logging
            {

                get
                {

                    return m_Logging;
                }
            }

            /// <summary>
            /// Returns the shared LogRotationSettings object, whose SizeLimit setter refuses values
            /// below 512 while its other members accept anything.
            /// </summary>
            public LogRotationSettings LogRotation
            {

                get
                {

                    return m_LogRotation;
                }
            }

            /// <summary>
            /// The stored megabyte count is returned without any check, so a zero or negative limit
            /// is passed to callers unchanged.
            /// </summary>
            public int MaximumDownloadMB
            {

                get
                {

                    return m_MaximumDownloadMB;
                }
            }

            public int MaximumUploadMB
            {

                get
                {

                    return m_MaximumUploadMB;
                }
            }

            public int MaximumUriLength
            {

                get
                {

                    return m_MaximumUriLength;
                }
            }

            /// <summary>
            /// The session ceiling is returned as stored, with no check that it is positive.
            /// </summary>
            public int MaxSessions
            {

                get
                {

                    return m_MaxSessions;
                }
            }

            public string MIMETypesFile
            {

                get
                {

                    return m_MIMEFile;
                }
            }

            public bool Prompt_On_Start
            {

                get
                {

                    return m_PromptOnStart;
                }
            }

            public bool Prompt_On_Stop
            {

                get
                {

                    return m_PromptOnStop;
                }
            }

            public bool Prompt_With_Url
            {

                get
                {

                    return m_PromptWithUrl;
                }
            }

            public bool Reuse_Threads
            {

                get
                {

                    return m_ReuseThreads;
                }
            }

            public SamplePagesSettings SamplePages
            {

                get
                {

                    return m_SamplePages;
                }
            }

            public string Server_Name
            {

                get
                {

                    return m_ServerName;
                }
            }

            /// <summary>
            /// The port is an int with no range check here, so values outside 1 to 65535 are passed
            /// on to whatever binds the socket.
            /// </summary>
            public int Server_Port
            {

                get
                {

                    return m_ServerPort;
                }
            }

            public string Server_Software
            {

                get
                {

                    return m_ServerSoftware;
                }
            }

            public bool ServerSignature
            {

                get
                {

                    return m_ServerSignature;
                }
            }

            /// <summary>
            /// Returns the stored SessionFolderSettings object. That class has only getters, so
            /// unlike the other nested settings it cannot be changed after construction through
            /// this reference.
            /// </summary>
            public SessionFolderSettings SessionFolders
            {

                get
                {

                    return m_SessionFolders;
                }
            }

            public string Session_Cookie_Name
            {

                get
                {

                    return m_SessionCookieName;
                }
            }

            public int Session_Timeout
            {

                get
                {

                    return m_SessionTimeout;
                }
            }
            /// <summary>
            /// Returned independently of Session_Cookie_Name; nothing here ties the flag to whether
            /// a cookie name is set.
            /// </summary>
            public bool SessionCookiesEnabled
            {
                get
                {
                    return m_SessionCookiesEnabled;
                }
            }

            public string SSL_CertificateChainFile
            {

                get
                {

                    return m_SSLCertificateChainFile;
                }
            }

            public string SSL_CertificateFile
            {

                get
                {

                    return m_SSLCertificateFile;
                }
            }

            /// <summary>
            /// Returned as a plain string exactly as stored, and every caller receives the same
            /// value.
            /// </summary>
            public string SSL_CertificatePassword
            {

                get
                {

                    return m_SSLCertificatePassword;
                }
            }

            public string SSL_CipherList
            {

                get
                {

                    return m_SSLCipherList;
                }
            }

            /// <summary>
            /// This flag is stored apart from the certificate, key and chain file properties, and
            /// nothing here checks that those paths are set when it is true.
            /// </summary>
            public bool SSL_Enabled
            {

                get
                {

                    return m_SSLEnabled;
                }
            }

            public string SSL_KeyFile
            {

                get
                {

                    return m_SSLKeyFile;
                }
            }

            public ThreadSettings Threads
            {

                get
                {

                    return m_Threads;
                }
            }

            /// <summary>
            /// Backed by the field m_Title, so a search for a field matching the property name will
            /// not find it.
            /// </summary>
            public string Systray_Title
            {

                get
                {

                    return m_Title;
                }
            }

            public bool WarnOnShutdown
            {

                get
                {
                    return m_WarnOnShutdown;
                }
            }

            /// <summary>
            /// Holds flag and file-name pairs for three debug logs as public fields with no
            /// validation, so a flag can be true while its file name is still empty.
            /// </summary>
            public class DebugSettings
            {
                

                /// <summary>
                /// Public fields rather than properties, so callers assign them directly and no
                /// setter logic can run.
                /// </summary>
                public string RawHttpLogfile;
                public bool RawHttpLogging;
                public string ThreadTransitionLogfile;
                public bool ThreadTransitionLogging;
                public string XbasicErrorStackLogfile;
                public bool XbasicErrorStackLogging;

                /// <summary>
                /// Delegates to EstablishDefaultValues so that a new instance and a reset instance
                /// get exactly the same starting state.
                /// </summary>
                public DebugSettings()
                {

                    EstablishDefaultValues();
                }

                /// <summary>
                /// Sets every file name to an empty string and every flag to false. It can be
                /// called again on a live instance to turn off all three debug logs in one step.
                /// </summary>
                public bool EstablishDefaultValues()
                {

                    RawHttpLogfile = "";
                    RawHttpLogging = false;
                    ThreadTransitionLogfile = "";
                    ThreadTransitionLogging = false;
                    XbasicErrorStackLogfile = "";
                    XbasicErrorStackLogging = false;

                    // The result is true on every path, so callers cannot use it to detect a
                    // failure.
                    return true;
                }
            }

            /// <summary>
            /// Groups the grid cache options behind read-write properties, none of which check
            /// their values.
            /// </summary>
            public class GridCacheSettings
            {

                protected bool m_CacheEnabled;
                /// <summary>
                /// These field initializers run before the constructor body, which then overwrites
                /// all four fields, so the constructor's parameter defaults are the values that
                /// take effect.
                /// </summary>
                protected string m_CacheFileExt = ".cache";
                protected string m_DiskCacheFolder=null;
                protected int m_MaxRAM;

                /// <summary>
                /// A call with no arguments gives 40 MB of RAM, caching turned on, a null disk
                /// folder and the ".cache" extension. Named arguments let a caller override just
                /// one option.
                /// </summary>
                public GridCacheSettings(int MaximumRAMInMB = 40, bool CacheEnabled = true, string DiskCacheFolder = null, string CacheFileExtension = ".cache")
                {

                    m_MaxRAM = MaximumRAMInMB;
                    m_CacheEnabled = CacheEnabled;
                    m_CacheFileExt = CacheFileExtension;
                    m_DiskCacheFolder = DiskCacheFolder;
                }

                public bool CacheEnabled
                {

                    get
                    {

                        return m_CacheEnabled;
                    }

                    set
                    {

                        m_CacheEnabled = value;
                    }
                }

                public string CacheFileExtension
                {

                    get
                    {
                        return m_CacheFileExt;
                    }

                    set
                    {

                        m_CacheFileExt = value;
                    }
                }

                /// <summary>
                /// Starts out null unless the constructor is given a folder; the setter also
                /// accepts null or an empty string.
                /// </summary>
                public string DiskCacheFolder
                {

                    get
                    {

                        return m_DiskCacheFolder;
                    }

                    set
                    {

                        m_DiskCacheFolder = value;
                    }
                }

                /// <summary>
                /// Accepts any integer, including zero or a negative number, because the setter
                /// does no range check.
                /// </summary>
                public int MaximumRAMInMB
                {

                    get
                    {

                        return m_MaxRAM;
                    }

                    set
                    {

                        m_MaxRAM = value;
                    }
                }
            }

            /// <summary>
            /// Four independent on/off switches, each of which the constructor enables by default.
            /// </summary>
            public class InternalResourceSettings
            {

                protected bool m_A5Ajax;
                protected bool m_A5Image;
                protected bool m_Favicon;
                protected bool m_JavaScript;

                /// <summary>
                /// With no arguments all four switches are true, so a caller turns off a single
                /// resource by passing that one parameter as false.
                /// </summary>
                public InternalResourceSettings(bool A5Ajax = true, bool A5Image = true, bool Favicon = true, bool JavaScript = true)
                {

                    m_A5Ajax = A5Ajax;
                    m_A5Image = A5Image;
                    m_Favicon = Favicon;
                    m_JavaScript = JavaScript;
                }

                public bool A5Ajax
                {

                    get
                    {

                        return m_A5Ajax;
                    }

                    set
                    {

                        m_A5Ajax = value;
                    }
                }

                public bool A5Image
                {

                    get
                    {

                        return m_A5Image;
                    }

                    set
                    {

                        m_A5Image = value;
                    }
                }

                public bool Favicon
                {

                    get
                    {

                        return m_Favicon;
                    }

                    set
                    {

                        m_Favicon = value;
                    }
                }

                public bool JavaScript
                {

                    get
                    {

                        return m_JavaScript;
                    }

                    set
                    {

                        m_JavaScript = value;
                    }
                }
            }

            /// <summary>
            /// Groups the keep-alive switch and its two numeric limits; none of the setters
            /// validate their values.
            /// </summary>
            public class KeepAliveSettings
            {
                
                protected bool m_Enabled;
                protected int m_MaxRequests;
                protected int m_MaxTimeout;

                /// <summary>
                /// A call with no arguments gives enabled, 10 for MaxRequests and 15 for
                /// MaxTimeout. Zero or negative arguments are stored unchanged.
                /// </summary>
                public KeepAliveSettings(bool Enabled = true, int MaxRequests = 10, int MaxTimeout = 15)
                {

                    m_Enabled = Enabled;
                    m_MaxRequests = MaxRequests;
                    m_MaxTimeout = MaxTimeout;
                }

                /// <summary>
                /// The property is named Enable but its backing field is m_Enabled, and its
                /// constructor parameter is Enabled.
                /// </summary>
                public bool Enable
                {

                    get
                    {

                        return m_Enabled;
                    }

                    set
                    {

                        m_Enabled = value;
                    }
                }

                public int MaxRequests
                {

                    get
                    {

                        return m_MaxRequests;
                    }

                    set
                    {

                        m_MaxRequests = value;
                    }
                }

                public int MaxTimeout
                {

                    get
                    {

                        return m_MaxTimeout;
                    }

                    set
                    {

                        m_MaxTimeout = value;
                    }
                }
            }

            /// <summary>
            /// Groups the two rotation triggers with the size threshold. SizeLimit is the only
            /// setter in this file that rejects input.
            /// </summary>
            public class LogRotationSettings
            {
                
                protected bool m_RotateBySize;
                protected bool m_RotateDaily;
                protected int m_SizeLimit;

                /// <summary>
                /// The constructor assigns SizeLimit straight to the field without the 512 floor,
                /// so new LogRotationSettings(SizeLimit: 100) keeps 100, while setting the
                /// SizeLimit property to 100 afterwards would be ignored.
                /// </summary>
                public LogRotationSettings(bool RotateBySize = false, bool RotateDaily = false, int SizeLimit = 1024)
                {

                    m_RotateBySize = RotateBySize;
                    m_RotateDaily = RotateDaily;
                    m_SizeLimit = SizeLimit;
                }

                public bool RotateBySize
                {

                    get
                    {

                        return m_RotateBySize;
                    }

                    set
                    {

                        m_RotateBySize = value;
                    }
                }

                public bool RotateDaily
                {

                    get
                    {

                        return m_RotateDaily;
                    }

                    set
                    {

                        m_RotateDaily = value;
                    }
                }

                /// <summary>
                /// The two rotation flags are separate booleans, and nothing here prevents both
                /// being true or both being false.
                /// </summary>
                public int SizeLimit
                {

                    get
                    {

                        return m_SizeLimit;
                    }

                    set
                    {
                        // Values below 512 are dropped silently and the old limit is kept, with no
                        // exception or return code. For example, starting from the default 1024,
                        // setting 256 leaves 1024, while setting 512 or 2048 is stored.
                        if (value >= 512)
                        {

                            m_SizeLimit = value;
                        }                        
                    }
                }
            }

            /// <summary>
            /// Pairs an on/off flag with the URL path it applies to. Neither setter checks the
            /// path's format.
            /// </summary>
            public class SamplePagesSettings
            {

                protected bool m_Enabled;
                protected string m_UrlPath;

                /// <summary>
                /// With no arguments the pages are enabled under the default path shown. Passing
                /// null or an empty UrlPath is stored unchanged.
                /// </summary>
                public SamplePagesSettings(bool Enabled = true, string UrlPath = "/AlphaSamplePages")
                {

                    m_Enabled = Enabled;
                    m_UrlPath = UrlPath;
                }

                public bool Enabled
                {

                    get
                    {

                        return m_Enabled;
                    }

                    set
                    {

                        m_Enabled = value;
                    }
                }

                public string UrlPath
                {

                    get
                    {

                        return m_UrlPath;
                    }

                    set
                    {

                        m_UrlPath = value;
                    }
                }
            }

            /// <summary>
            /// Holds a file-system path and a URL that can be set only through the constructor,
            /// because both properties are get-only.
            /// </summary>
            public class SessionFolderSettings
            {
                
                protected string m_Path;
                protected string m_URL;

                /// <summary>
                /// The C# literal "\\" is a single backslash character, so the defaults are a lone
                /// backslash for the path and a lone slash for the URL.
                /// </summary>
                public SessionFolderSettings(string Path = "\\", string URL = "/")
                {

                    m_Path = Path;
                    m_URL = URL;
                }

                /// <summary>
                /// Returns the value given at construction. No setter exists, so changing it means
                /// building a new SessionFolderSettings.
                /// </summary>
                public string Path
                {
                    
                    get
                    {

                        return m_Path;
                    }
                }

                public string URL
                {

                    get
                    {

                        return m_URL;
                    }
                }
            }
           
            /// <summary>
            /// Holds thread pool sizes. The four-argument constructor enforces ordering rules
            /// between them, but the setters do not.
            /// </summary>
            public class ThreadSettings
            {

                protected int m_MaxSpareThreads;
                protected int m_MaxThreads;
                protected int m_MinSpareThreads;
                protected int m_StartThreads;

                /// <summary>
                /// These defaults (8, 48, 4, 8) already satisfy the rules the other constructor
                /// enforces: MaxThreads at most 59, MaxSpareThreads at most MaxThreads, and
                /// MinSpareThreads and StartThreads at most MaxSpareThreads.
                /// </summary>
                public ThreadSettings()
                {

                    m_MaxSpareThreads = 8;
                    m_MaxThreads = 48;
                    m_MinSpareThreads = 4;
                    m_StartThreads = 8;
                }

                /// <summary>
                /// Stores the arguments first, then lowers them in a fixed order so that each check
                /// compares against an already-limited value. Only upper bounds are applied, so
                /// zero or negative inputs are kept as given.
                /// </summary>
                public ThreadSettings(int MaxSpareThreads, int MaxThreads, int MinSpareThreads, int StartThreads)
                {
                    
                    
                    m_MaxSpareThreads = MaxSpareThreads;
                    m_MaxThreads = MaxThreads;
                    m_MinSpareThreads = MinSpareThreads;
                    m_StartThreads = StartThreads;

                    // MaxThreads is limited first, so the next check compares MaxSpareThreads
                    // against the lowered value. For example, (70, 100, 80, 90) gives MaxThreads
                    // 59, then MaxSpareThreads 59, MinSpareThreads 59 and StartThreads 59.
                    if (m_MaxThreads>59)
                    {
                        m_MaxThreads = 59;
                    }

                    // Spare threads cannot exceed the total. With (10, 6, 2, 4), MaxSpareThreads
                    // drops from 10 to 6.
                    if (m_MaxSpareThreads>m_MaxThreads)
                    {
                        m_MaxSpareThreads = m_MaxThreads;
                    }

                    // Runs after MaxSpareThreads has been limited, so the minimum follows the
                    // final maximum. With (8, 48, 10, 12), MinSpareThreads becomes 8.
                    if (m_MinSpareThreads > m_MaxSpareThreads)
                    {
                        m_MinSpareThreads = m_MaxSpareThreads;
                    }

                    // StartThreads is bounded by MaxSpareThreads, not by MaxThreads. With (8, 48,
                    // 4, 20), StartThreads becomes 8 even though 20 is below 48.
                    if (m_StartThreads > m_MaxSpareThreads)
                    {
                        m_StartThreads = m_MaxSpareThreads;
                    }                   
                }

                /// <summary>
                /// This setter and the three below store any value without repeating the
                /// constructor's limits, so changing a value after construction can break the
                /// ordering the constructor set up.
                /// </summary>
                public int MaxSpareThreads
                {

                    get
                    {

                        return m_MaxSpareThreads;
                    }

                    set
                    {

                        m_MaxSpareThreads = value;
                    }
                }

                public int MaxThreads
                {

                    get
                    {

                        return m_MaxThreads;
                    }

                    set
                    {

                        m_MaxThreads = value;
                    }
                }

                public int MinSpareThreads
                {

                    get
                    {

                        return m_MinSpareThreads;
                    }

                    set
                    {

                        m_MinSpareThreads = value;
                    }
                }

                /// <summary>
                /// After construction this can be set higher than MaxSpareThreads or MaxThreads,
                /// because the setter does not apply the check the constructor uses.
                /// </summary>
                public int StartThreads
                {

                    get
                    {

                        return m_StartThreads;
                    }

                    set
                    {

                        m_StartThreads = value;
                    }
                }
            }       
    }
}
