// $Import$

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath; 
using A5DotNetReentry;

// end import
namespace A5INETServerIntegration
{
	// Server Element
	public partial class ServerSettings
	{
		
		// Initialize Values
		private void InitWithXbasicSettings(XBasicObject XbasicServerSettings) {
			// Copies server configuration from an Xbasic object into this class's fields by
			// reading its members through dynamic binding. Each assignment sits in its own
			// try/catch, so a member that is missing or cannot be converted leaves only that field
			// at its previous value and the copy goes on. Grouped elements become nested settings
			// objects built from the sub-object's members. The using block disposes the passed
			// object when the copy ends, so callers should not use it afterwards.
			using (dynamic settings = XbasicServerSettings) {
				try {m_A5wPageExtension = settings.A5W_PageExtension;} catch {}
				try {m_AccessLog = settings.Access_Log;} catch {}
				try {m_AllowDenyIP = settings.AllowDenyIP;} catch {}
				try {m_AllowDirBrowse = settings.AllowDirBrowse;} catch {}
				try {m_Autostart = settings.Autostart;} catch {}
				try {m_BindIP = settings.BindIP;} catch {}
				// Explicit int casts on dynamic values are bound at runtime; a value that cannot
				// be converted throws, is caught, and the field keeps its old value.
				try {m_BodyReadTimeout = (int)settings.BodyReadTimeout;} catch {}
				try {m_CheckSecurity = settings.CheckSecurity;} catch {}
				// Element entry: Debugging
				try {m_DebugSettings = new DebugSettings();} catch {}
				// Unlike the other groups, Debugging is built empty first and filled one property
				// at a time, so one missing debugging member skips only that property, not the
				// whole group.
				try {m_DebugSettings.RawHttpLogfile = settings.Debugging.RawHttpLogfile;} catch {}
				try {m_DebugSettings.RawHttpLogging = settings.Debugging.RawHttpLogging;} catch {}
				try {m_DebugSettings.ThreadTransitionLogfile = settings.Debugging.ThreadTransitionLogfile;} catch {}
				try {m_DebugSettings.ThreadTransitionLogging = settings.Debugging.ThreadTransitionLogging;} catch {}
				try {m_DebugSettings.XbasicErrorStackLogfile = settings.Debugging.XbasicErrorStackLogfile;} catch {}
				try {m_DebugSettings.XbasicErrorStackLogging = settings.Debugging.XbasicErrorStackLogging;} catch {}
				
				try {m_DefaultPage = settings.DefaultPage;} catch {}
				try {m_DocumentRoot = settings.DOCUMENT_ROOT;} catch {}
				try {m_EnableGzip = settings.EnableGzip;} catch {}
				try {m_EnableIPRestriction = settings.EnableIPRestriction;} catch {}
				try {m_Error400 = settings.Error_400;} catch {}
				try {m_Error401 = settings.Error_401;} catch {}
				try {m_Error403 = settings.Error_403;} catch {}
				try {m_Error404 = settings.Error_404;} catch {}
				try {m_Error405 = settings.Error_405;} catch {}
				try {m_Error406 = settings.Error_406;} catch {}
				try {m_Error407 = settings.Error_407;} catch {}
				try {m_Error408 = settings.Error_408;} catch {}
				try {m_Error411 = settings.Error_411;} catch {}
				try {m_Error412 = settings.Error_412;} catch {}
				try {m_Error413 = settings.Error_413;} catch {}
				try {m_Error414 = settings.Error_414;} catch {}
				try {m_Error417 = settings.Error_417;} catch {}
				try {m_Error500 = settings.Error_500;} catch {}
				try {m_ErrorLog = settings.Error_Log;} catch {}
				// Integer fields such as this timeout use the same runtime cast; a double such as
				// 30.7 would be truncated to 30.
				try {m_HeaderReadTimeout = (int)settings.HeaderReadTimeout;} catch {}
				// Element entry: InternalResources
				try {
					// All four members are read before the constructor runs, so if any one is
					// missing, m_InternalResources is not assigned and keeps its previous value.
					m_InternalResources = new InternalResourceSettings(settings.InternalResources.A5Ajax,settings.InternalResources.A5Image,settings.InternalResources.Favicon,settings.InternalResources.JavaScript);
				}catch {}
				try {m_IPList = settings.IPList;} catch {}
				// Element entry: KeepAlive
				try {
					// Enable is passed as-is, while MaxRequests and MaxTimeout are cast to int; a
					// failure on any of the three skips the whole KeepAlive group.
					m_KeepAlive = new KeepAliveSettings(settings.KeepAlive.Enable,(int)settings.KeepAlive.MaxRequests,(int)settings.KeepAlive.MaxTimeout);
				}catch {}
				try {m_Licenses = settings.Licenses;} catch {}
				try {m_Logging = settings.Logging;} catch {}
				// Element entry: Logrotation
				try {
					// The source member is named Logrotation, not LogRotation like the field;
					// SizeLimit is cast to int before the group is built.
					m_LogRotation = new LogRotationSettings(settings.Logrotation.RotateBySize,settings.Logrotation.RotateDaily,(int)settings.Logrotation.SizeLimit);
				}catch {}
				try {m_MaximumDownloadMB = (int)settings.MaximumDownloadMB;} catch {}
				try {m_MaximumUploadMB = (int)settings.MaximumUploadMB;} catch {}
				try {m_MaximumUriLength = (int)settings.MaximumUriLength;} catch {}
				try {m_MIMEFile = settings.MIMETypesFile;} catch {}
				try {m_PromptOnStart = settings.Prompt_On_Start;} catch {}
				try {m_PromptOnStop = settings.Prompt_On_Stop;} catch {}
				try {m_PromptWithUrl = settings.Prompt_With_Url;} catch {}
				// Element entry: SamplePages
				try {
					// The Enabled and UrlPath values go to the constructor as they are, without
					// conversion.
					m_SamplePages = new SamplePagesSettings(settings.SamplePages.Enabled,settings.SamplePages.UrlPath);
				}catch {}
				try {m_ServerName = settings.SERVER_NAME;} catch {}
				// The port is cast to int; if it cannot be converted, m_ServerPort keeps its
				// previous value.
				try {m_ServerPort = (int)settings.SERVER_PORT;} catch {}
				try {m_ServerSignature = settings.ServerSignature;} catch {}
				try {m_ServerSoftware = settings.SERVER_SOFTWARE;} catch {}
				try {m_SessionCookieName = settings.Session_Cookie_Name;} catch {}
				try {m_SessionCookiesEnabled = settings.SessionCookiesEnabled;} catch {}
				// Element entry: SessionFolders
				try {
					// Both the folder Path and the Url must resolve, or m_SessionFolders is left
					// unchanged.
					m_SessionFolders = new SessionFolderSettings(settings.SessionFolders.Path,settings.SessionFolders.Url);
				}catch {}
				try {m_SessionTimeout = (int)settings.Session_Timeout;} catch {}
				try {m_SSLCertificateChainFile = settings.SSL_CertificateChainFile;} catch {}
				try {m_SSLCertificateFile = settings.SSL_CertificateFile;} catch {}
				try {m_SSLCertificatePassword = settings.SSL_CertificatePassword;} catch {}
				try {m_SSLCipherList = settings.SSL_CipherList;} catch {}
				try {m_SSLEnabled = settings.SSL_Enabled;} catch {}
				try {m_SSLKeyFile = settings.SSL_KeyFile;} catch {}
				// Element entry: Threads
				try {
					// The arguments are positional and must keep the constructor's order: max
					// spare, max, min spare, then start threads.
					m_Threads = new ThreadSettings((int)settings.Threads.MaxSpareThreads,(int)settings.Threads.MaxThreads,(int)settings.Threads.MinSpareThreads,(int)settings.Threads.StartThreads);
				}catch {}
				// The Xbasic Systray_Title member fills m_Title.
				try {m_Title = settings.Systray_Title;} catch {}
				try {m_TraceLogFolder = settings.TraceLogFolder;} catch {}
				try {m_WarnOnShutdown = settings.WarnOnShutdown;} catch {}
			}
		}
	} // ServerSettings
}// A5INETServerIntegration
