/*
 * Finds, fetches and loads one activation assembly into the current process. It chooses among
 * three sources: the copy next to the running binaries, cached copies in shared, per-user and temp
 * folders, and a fresh download from an activation web host. The constructor drives the whole
 * sequence: it asks the host for its newest build number, compares that with the bin-folder build,
 * searches the cache folders for an exact match, downloads and saves the file when needed, and
 * finally calls LoadAssembly. The chosen file name, build, loaded assembly, load flag, server
 * build and server-failure flag are static, so every instance in the process shares them. Each
 * step records its outcome in CallResultCode and CallResultText, writes to a storage-backed log
 * writer, and reports errors to the Windows event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using A5LogWriter;
using WelsaRex;

namespace A5INETServerIntegration
{

	public class A5ActDLL
	{
		/// <summary>
		/// Outcome of this instance's latest step. It is 0 with text "Success" after a load, a
		/// 350xx code looked up through BelraRioErrorText after a failure, or -1 before anything
		/// completes or when Assembly.LoadFrom throws.
		/// </summary>
		private int m_CallResultCode;
		private string m_CallResultText;
		/// <summary>
		/// Relative folder appended to ProgramData and to roaming and local application data when
		/// searching for and saving the DLL. The finalizer also uses it for its fallback log file.
		/// </summary>
		private string m_DLLAppPath;
		private string m_DLLBaseName;
		private string m_DLLDownloadHost;
		/// <summary>
		/// Build number reported by the server, cached for the process. A value of 0 means it has
		/// not been fetched or could not be obtained, and while it stays 0 each new instance asks
		/// again unless m_ServerContactFailed is set.
		/// </summary>
		private static int m_BuildOnServer = 0;
		private static int m_DLLBuild = 0;
		/// <summary>
		/// Full path of the DLL chosen for loading. It is set by the constructor's bin-folder
		/// branches, LocateDLL or SaveDLLToFile, and read by LoadAssembly.
		/// </summary>
		private static string m_DLLFilename = string.Empty;
		/// <summary>
		/// Set only after Assembly.LoadFrom or Assembly.Load succeeds; once true, LoadAssembly and
		/// LocateDLL return at once.
		/// </summary>
		private static bool m_Loaded = false;
		private static Assembly m_LoadedAssembly = null;
		/// <summary>
		/// Static lock object for Monitor.TryEnter in LoadAssembly, so concurrent instances cannot
		/// load the file at the same time.
		/// </summary>
		private static object m_LoadInProgress = new object();
		private string m_InstanceID;
		/// <summary>
		/// Set when a request to the host throws. From then on neither the build query nor the
		/// download contacts the server again in this process.
		/// </summary>
		private static bool m_ServerContactFailed = false;
		private LogWriter m_Writer;
		/// <summary>
		/// The debug-mode marker is looked up once per process, so the first instance's BinaryPath
		/// decides whether trace lines are written and to which file.
		/// </summary>
		private static bool m_ZDbgScriptEditChecked = false;
		private static bool m_ZDbgScriptEditMode = false;
		private static string m_ZDbgTraceLogFile = string.Empty;

		/// <summary>
		/// Builds a new event log wrapper with a fixed source on every access rather than keeping
		/// one instance.
		/// </summary>
		private static EventLogNoExceptions m_EventLog
		{
			get
			{
				return new EventLogNoExceptions() { Source = "Alpha Anywhere Online Activation" };
			}
		}

		/// <summary>
		/// Runs the full locate, download and load sequence. When BinaryPath is null or blank, the
		/// folder of the application base directory is used, e.g. a base of C:\App\bin\ gives
		/// C:\App\bin. Callers read the outcome afterwards through LoadedAssembly, Build, Filename
		/// and CallResultCode.
		/// </summary>
		public A5ActDLL(string BinaryPath = null)
		{
			//initialize defaults
			m_CallResultCode = -1;
			m_CallResultText = string.Empty;
			m_DLLAppPath = @"JaltaTro\Alpha Anywhere Version 12";
			m_DLLBaseName = @"A5ACLib.dll";
			m_DLLDownloadHost = @"activation.example";
			// Instance GUID in the 32-digit hex "N" form, written on each trace line so lines from
			// concurrent instances can be told apart.
			m_InstanceID = Guid.NewGuid().ToString("N");

			// Locking this only serializes calls on the same instance; loading across instances is
			// guarded by m_LoadInProgress inside LoadAssembly.
			lock (this)
			{
				// Any exception thrown in this block is swallowed by the empty catch below. A
				// constructor that fails part-way therefore leaves its outcome only in the static
				// fields and CallResultCode.
				try
				{
					//begin logging
					string ContainerValue = "Provider='AmazonS3';"
						 + "AccessKey='YOUR_ACCESS_KEY';"
						 + "SecretKey='YOUR_SECRET_KEY';"
						 + "Container='ActivationError';";
					// Log name prefix of machine name, an underscore and a local timestamp to the
					// millisecond, so each constructor run gets its own log.
					string Prefix = "ActivationDLLDownloadLogging/" + Environment.MachineName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
					m_Writer = new StorageLogWriter(ContainerValue, Prefix, "");
					int FunctionID = m_Writer.RecordContextEntry("A5ActDLL Constructor", false);
					if (BinaryPath == null || BinaryPath.Trim().Length == 0) { 
						BinaryPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory); 
					}
					if (!m_ZDbgScriptEditChecked) {
						m_ZDbgScriptEditChecked = true;
						// Trace mode is on only when the marker file exists in the bin folder at
						// the time of the first construction.
						m_ZDbgScriptEditMode = File.Exists(Path.Combine(BinaryPath, "scripteditordebugmode.debug"));
						m_ZDbgTraceLogFile = Path.Combine(BinaryPath, "WelcomeScreen.txt");
					}
					zDbgTraceLog("**** A5ActDLL Constructor");
					// The first read contacts the server; later reads return the cached value, or
					// zero after a failure.
					int BuildOnServer = this.BuildOnServer;
					if (BuildOnServer == 0)
					{//if the server build was not retrieved then load from binpath
						// With no server build, the bin-folder copy is preset as the file. The
						// comparison below then picks the bin folder for any bin build of zero or
						// more, including 0 when the file is absent.
						m_DLLFilename = Path.Combine(BinaryPath, m_DLLBaseName);
						m_Writer.WriteLogEntry(LogEntryType.Debug, "The activation server did not provide a valid build number so using the DLL located in the bin folder ({0}).", BinaryPath);
					}
					// Choice of source, e.g. with server build 5210: a bin build of 5300 or 5210
					// is used as is. A bin build of 5100 leads to LocateDLL(5210), which looks in
					// the cache folders for exactly 5210. If that fails, the file is downloaded
					// and saved, and its build is recorded as 5210.
					int DLLBuildFromPath = GetDLLBuildFromPath(BinaryPath);

					//if the build at the server is older than that of the DLL in the bin folder then use the one in the folder
					if (DLLBuildFromPath >= BuildOnServer)
					{
						m_DLLFilename = Path.Combine(BinaryPath, m_DLLBaseName);
						m_DLLBuild = DLLBuildFromPath;
						m_Writer.WriteLogEntry(LogEntryType.Debug, "Looking for DLL build {0}, using build {1} found in the bin folder ({2}).", BuildOnServer, DLLBuildFromPath, BinaryPath);
					}
					//look for correct build
					else if (LocateDLL(BuildOnServer))
					{
						m_DLLBuild = BuildOnServer;
						m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} found by LocateDLL() in {1}", BuildOnServer, m_DLLFilename);
					}
					else
					{
						//download correct build
						m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} not found in any location, downloading from server.", BuildOnServer);
						// The download is held in memory first so it can still be loaded from
						// bytes if no folder accepts the file. After such a load m_Loaded is set,
						// and the final LoadAssembly() call returns at once.
						byte[] DLLSource = null;
						if (DownloadDLLFromServer(ref DLLSource))
						{
							//save it
							if (SaveDLL(DLLSource))
							{
								m_DLLBuild = BuildOnServer;
								m_Writer.WriteLogEntry(LogEntryType.Debug, "Downloaded DLL saved to {0}.", m_DLLFilename);
							}
							else
							{	//log
								// A save failure is written to the event log as information rather
								// than as an error before the in-memory load is tried.
								int code = 35023;
								string message = BelraRioErrorText.LookUpText(code);
								m_Writer.WriteLogEntry(LogEntryType.Error, message);
								m_EventLog.WriteEntry(message, EventLogEntryType.Information, code);
								//resort to memory
								LoadAssembly(DLLSource);
							}
						}
						else
						{	//!downloaded

							// When the download fails, the older bin-folder copy is used even
							// though it is behind the server build.
							m_DLLFilename = Path.Combine(BinaryPath, m_DLLBaseName);
							m_DLLBuild = DLLBuildFromPath;
							m_Writer.WriteLogEntry(LogEntryType.Debug, "No local DLL build {0} found and failed to download it from the server, so using DLL build {0} from the bin folder ({1}).", DLLBuildFromPath, BinaryPath);
						}
					}

					//finally
					LoadAssembly();

					m_Writer.RecordContextExit(FunctionID);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Closes the log writer. Only when Close reports an error are the buffered entries,
		/// captured before closing, written to a text file under the ProgramData application
		/// folder; any failure there is ignored.
		/// </summary>
		~A5ActDLL()
		{
			string LastLogEntries = m_Writer.BufferContents;
			CallResult CallResult = m_Writer.Close();
			if (CallResult.Error)
			{
				try
				{
					string LogFile = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						Path.Combine(m_DLLAppPath, "ActivationDLLLoadLog.txt"));
					File.WriteAllText(LogFile, LastLogEntries);
				}
				catch
				{ }
			}
			m_Writer = null;
		}

		/// <summary>
		/// Build, Filename and LoadedAssembly read static fields, so they show the process-wide
		/// state set by whichever instance ran last.
		/// </summary>
		public int Build
		{
			get { return m_DLLBuild; }
		}

		public int CallResultCode
		{
			get { return m_CallResultCode; }
		}

		public string CallResultText
		{
			get { return m_CallResultText; }
		}

		public string Filename
		{
			get { return m_DLLFilename; }
		}

		public Assembly LoadedAssembly
		{
			get { return m_LoadedAssembly; }
		}

		/// <summary>
		/// Calls the bool overload with false; the constructor's LoadAssembly() call binds to this
		/// overload.
		/// </summary>
		public bool LoadAssembly()
		{ return LoadAssembly(false); }

		/// <summary>
		/// Loads m_DLLFilename with Assembly.LoadFrom and returns whether an assembly is loaded. If
		/// one already is, it reports success at once. Otherwise it waits at most 10 ms for the
		/// static load lock and returns false if another caller holds it. With
		/// ExitIfLoadWillBeForced true, getting the lock means a load would go ahead, so it returns
		/// false without loading.
		/// </summary>
		public bool LoadAssembly(bool ExitIfLoadWillBeForced = false)
		{
			zDbgTraceLog("** Entered LoadAssembly()");
			if (m_Loaded)
			{
				m_CallResultCode = 0;
				m_CallResultText = "Success";
				AbortLogging();
				zDbgTraceLog("Assembly already loaded, exiting");
				return true;
			}
			bool LockAcquired = false;
			try {
				// The short timeout makes a busy loader fail this call fast instead of blocking;
				// the finally block releases the lock only if it was taken.
				LockAcquired = Monitor.TryEnter(m_LoadInProgress, 10);
				if (LockAcquired) {
					zDbgTraceLog("Lock Acquired");
					if (ExitIfLoadWillBeForced) {
						zDbgTraceLog("Load will be forced, exiting");
						return false;
					}

					int FunctionID = m_Writer.RecordContextEntry("LoadAssembly");

					// A blank name or a missing file gives code 35021 without any load attempt.
					if (String.IsNullOrEmpty(m_DLLFilename.Trim()) || !File.Exists(m_DLLFilename))
					{
						zDbgTraceLog("DLL wasn't found, couldn't be downloaded, so there is nothing to load");
						m_Loaded = false;
						m_CallResultCode = 35021;
						m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
						string message = "Error loading assembly from " + m_DLLFilename + ". Filename is empty or file does not exist.";
						m_Writer.WriteLogEntry(LogEntryType.Error, message);
						m_EventLog.WriteEntry(message + "\n" + m_CallResultText, EventLogEntryType.Error, m_CallResultCode);
					}
					else
					{
						try
						{
							zDbgTraceLog("About to load assembly from " + m_DLLFilename);
							// A load exception is recorded with code -1 and the exception text,
							// and m_Loaded stays false.
							m_LoadedAssembly = Assembly.LoadFrom(m_DLLFilename);
							zDbgTraceLog("Assembly loaded");
							m_Loaded = true;
							m_CallResultCode = 0;
							m_CallResultText = "Success";
							m_Writer.WriteLogEntry(LogEntryType.Debug, "Assembly successfully loaded from {0}.", m_DLLFilename);
						}
						catch (Exception ex)
						{
							zDbgTraceLog("Assembly failed to load: " + ex.Message);
							m_CallResultCode = -1;
							m_CallResultText = ex.Message;
							m_Writer.WriteLogEntry(LogEntryType.Error, "Exception loading assembly from {0}: {1}.", m_DLLFilename, ex.Message);
						}
					}

					m_Writer.RecordContextExit(FunctionID);
					zDbgTraceLog("Exiting LoadAssembly()");
					return m_Loaded;
				}
				else {
					zDbgTraceLog("Failed to acquire lock for loadAssembly, exiting");
					return false;
				}
			} catch {
				// Any exception not handled above makes the call return false; the finally block
				// still releases the lock.
				return false;
			} finally {
				if (LockAcquired) {
					Monitor.Exit(m_LoadInProgress);
				}
			}
		}

		/// <summary>
		/// Delegates to the writer's AbortLogging. It is called on paths where the work was already
		/// done, such as an assembly already loaded or a cached server build.
		/// </summary>
		private void AbortLogging()
		{
			m_Writer.AbortLogging();
		}

		/// <summary>
		/// Returns the newest build number offered by the host, fetched over HTTPS only when none
		/// is stored and no earlier contact failed. The response body must be a plain integer;
		/// anything else throws in Convert.ToInt32, is caught below and marks the server as failed.
		/// A non-OK status logs 35022 and leaves the value 0 without setting the failure flag, so a
		/// later instance asks again.
		/// </summary>
		private int BuildOnServer
		{
			get
			{
				zDbgTraceLog("** Entered BuildOnServer getter");
				int FunctionID = m_Writer.RecordContextEntry("BuildOnServer getter");
				string Destination = "https://" + m_DLLDownloadHost + "/GetLatestDLLBuildNumber.aspx";
				// After a failed contact, the cached value (normally 0) is returned with code
				// 35032.
				if (m_ServerContactFailed)
				{
					zDbgTraceLog("contacting the server failed previously, so don't try to make contact again");
					m_CallResultCode = 35032;
					m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
					m_Writer.WriteLogEntry(LogEntryType.Error, m_CallResultText);
					m_EventLog.WriteEntry(m_CallResultText, EventLogEntryType.Error, m_CallResultCode);
				}
				else if (m_BuildOnServer == 0)
				{
					try
					{
						HttpWebRequest WebRequest = System.Net.WebRequest.Create(Destination) as HttpWebRequest;
						zDbgTraceLog("Request created");
						//get Alpha Anywhere proxy settings and assign
						WebProxy A5Proxy = GetWebProxy(Destination);
						if (A5Proxy != null)
						{
							WebRequest.Proxy = A5Proxy;
							zDbgTraceLog("Default proxy settings retrieved from Alpha registry/OS");
						}
						else
						{
							zDbgTraceLog("Default proxy settings were not retrieved from Alpha registry/OS");
						}

						using (HttpWebResponse WebResponse = WebRequest.GetResponse() as HttpWebResponse)
						{
							zDbgTraceLog("Got Response");
							if (WebResponse.StatusCode.Equals(HttpStatusCode.OK))
							{
								zDbgTraceLog("HTTP Status is 200");
								using (System.IO.Stream ResponseStream = WebResponse.GetResponseStream())
								using (System.IO.StreamReader StreamReader = new System.IO.StreamReader(ResponseStream))
								{
									zDbgTraceLog("Read Response");
									// Example: a body of 5210 stores 5210, while an empty body
									// throws and goes to the catch.
									m_BuildOnServer = Convert.ToInt32(StreamReader.ReadToEnd());
									m_Writer.WriteLogEntry(LogEntryType.Debug, "Build number returned by {0} is {1}", Destination, m_BuildOnServer);
									zDbgTraceLog("Build returned by server is " + m_BuildOnServer);
								}
							}
							else
							{
								zDbgTraceLog("HTTP Status is NOT 200");
								m_CallResultCode = 35022;
								m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
								string message = m_CallResultText + ": " + WebResponse.StatusDescription;
								m_Writer.WriteLogEntry(LogEntryType.Error, message);
								m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception, including a parse failure, stops all further server
						// contact in this process and gives code 35024.
						m_ServerContactFailed = true;
						m_CallResultCode = 35024;
						m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
						string message = m_CallResultText + ": " + ex.Message;
						m_Writer.WriteLogEntry(LogEntryType.Error, message);
						m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
					}
				}
				else
				{
					m_Writer.WriteLogEntry(LogEntryType.Debug, "Build on server has already been determined to be {0} so the server is not being checked again.", m_BuildOnServer);
					AbortLogging();
				}

				m_Writer.RecordContextExit(FunctionID);

				return m_BuildOnServer;
			}
		}

		/// <summary>
		/// Downloads the newest DLL into Source and returns true only for an OK response read to
		/// its end; a zero-length body still returns true with an empty array. Errors leave Source
		/// untouched and return false: 35025 for a non-OK status, or 35026 for an exception, which
		/// also sets m_ServerContactFailed.
		/// </summary>
		private bool DownloadDLLFromServer(ref byte[] Source)
		{
			int FunctionID = m_Writer.RecordContextEntry("DownloadDLLFromServer");

			bool result = false;

			if (m_ServerContactFailed)
			{
				m_CallResultCode = 35032;
				m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
				m_Writer.WriteLogEntry(LogEntryType.Error, m_CallResultText);
				m_EventLog.WriteEntry(m_CallResultText, EventLogEntryType.Error, m_CallResultCode);
			}
			else
			{

				string Destination = "https://" + m_DLLDownloadHost + "/GetLatestDLL.aspx";

				try
				{
					var WebRequest = System.Net.WebRequest.Create(Destination) as HttpWebRequest;
					WebRequest.KeepAlive = false;  //so it closes and doesn't leak

					using (var WebResponse = WebRequest.GetResponse() as HttpWebResponse)
					{
						m_Writer.WriteLogEntry(LogEntryType.Debug, "Accessed {0} to download the latest DLL.", Destination);

						if (WebResponse.StatusCode.Equals(HttpStatusCode.OK))
						{


							using (System.IO.Stream ResponseStream = WebResponse.GetResponseStream())
							{
								using (var OutputStream = new System.IO.MemoryStream())
								{
									// The body is copied in 16 KB chunks until Read returns 0, so
									// its length need not be known in advance.
									byte[] InBuffer = new byte[16384];

									int BytesRead       = 0;
									while ((BytesRead = ResponseStream.Read(InBuffer, 0, InBuffer.Length))  > 0)
									{
										OutputStream.Write(InBuffer, 0, BytesRead);
									}

									Source = OutputStream.ToArray();
									result = true;
									m_Writer.WriteLogEntry(LogEntryType.Debug, "Latest DLL downloaded and is being returned as byte[].");
								}
							}
						}
						else
						{
							m_CallResultCode = 35025;
							m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
							string message = m_CallResultText + ": " + WebResponse.StatusDescription;
							m_Writer.WriteLogEntry(LogEntryType.Error, message);
							m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
						}
					}
				}
				catch (Exception ex)
				{
					m_ServerContactFailed = true;
					m_CallResultCode = 35026;
					m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
					string message = m_CallResultText + ": " + ex.Message;
					m_Writer.WriteLogEntry(LogEntryType.Error, message);
					m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
				}

			}

			m_Writer.RecordContextExit(FunctionID);

			return result;
		}

		/// <summary>
		/// Returns the build part of the assembly version of the DLL in the given folder, e.g.
		/// version 12.4.5210.0 gives 5210. AssemblyName.GetAssemblyName reads only metadata and
		/// does not load the file into the process. A missing file returns 0, and an unreadable one
		/// returns 0 with code 35027.
		/// </summary>
		private int GetDLLBuildFromPath(string TargetPath)
		{
			int FunctionID = m_Writer.RecordContextEntry("GetDLLBuildFromPath");

			int result = 0;
			string DLL = Path.Combine(TargetPath, m_DLLBaseName);

			try
			{
				if (File.Exists(DLL))
				{
					AssemblyName DLLInfo = AssemblyName.GetAssemblyName(DLL);
					result = DLLInfo.Version.Build;
					m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL at {0} is build {1}.", DLL, result);
				}
				else
				{
					m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL {0} does not exist.", DLL);
				}
			}
			catch (Exception ex)
			{
				m_CallResultCode = 35027;
				m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
				string message = m_CallResultText + " (" + DLL + ") : " + ex.Message;
				m_Writer.WriteLogEntry(LogEntryType.Error, message);
				m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
			}

			m_Writer.RecordContextExit(FunctionID);

			return result;
		}

		/// <summary>
		/// Builds the proxy for a request to Destination and caches the answer per user in the
		/// registry. The key is made from this assembly's company, product and major.minor version.
		/// A stored address is reused directly and an empty stored value means no proxy; only when
		/// nothing is stored is the system default proxy asked, and its answer saved.
		/// </summary>
		private WebProxy GetWebProxy(string Destination)
		{
			Uri ProxyAddress = null;
			ICredentials ProxyCredentials = null;
			string Company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute), false)).Company;
			string Product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute), false)).Product;
			int majorVer = Assembly.GetExecutingAssembly().GetName().Version.Major;
			int minorVer = Assembly.GetExecutingAssembly().GetName().Version.Minor;
			string keyBase = @"HKEY_CURRENT_USER\Software\" + Company + "\\" + Product + " " + majorVer.ToString() + "." + minorVer.ToString() + "\\WebProxy";
			string valueId = "WebProxy";
			string noProxy = "__no_proxy_defined__";
			// GetValue returns null when the key is missing and the default when only the value is
			// missing; both are mapped to the sentinel.
			string keyValue = (string)Registry.GetValue(keyBase, valueId, noProxy);
			if (keyValue == null)
			{
				keyValue = noProxy;
			}

			//read existing value and use it if found
			if (keyValue == noProxy)
			{	//otherwise use Global Proxy and store what we get back

				IWebProxy DefaultProxy = WebRequest.DefaultWebProxy;
				if (DefaultProxy != null)
				{
					// The default proxy returns the destination itself when the host is bypassed.
					// That case is stored as an empty string, which means connect directly.
					ProxyAddress = DefaultProxy.GetProxy(new Uri(Destination));
					if (ProxyAddress.AbsoluteUri != Destination)
					{
						// Default credentials are attached only on the run that discovers the
						// proxy; later runs that read the address from the registry pass null
						// credentials.
						ProxyCredentials = DefaultProxy.Credentials;
						keyValue = ProxyAddress.AbsoluteUri;
					}
					else
					{
						ProxyAddress = null;
						keyValue = string.Empty;
					}
				}
				try
				{	//save the value
					// A registry write refused for lack of rights is ignored, and the value is
					// still used for this call.
					Registry.SetValue(keyBase, valueId, keyValue);
				}
				catch (UnauthorizedAccessException)
				{ }
			}
			if (keyValue != string.Empty)
			{
				ProxyAddress = new Uri(keyValue);
			}
			if (ProxyAddress == null)
			{
				return null;
			}
			else
			{
				// BypassOnLocal is false and no bypass list is given, so every address goes
				// through this proxy.
				return new WebProxy(ProxyAddress, false, null, ProxyCredentials);
			}
		}

		/// <summary>
		/// Loads the downloaded bytes straight into the process with Assembly.Load; it is used when
		/// no folder accepted the saved file. This method does not change m_DLLFilename. Failure
		/// gives code 35028.
		/// </summary>
		private bool LoadAssembly(byte[] DLLSource)
		{
			int FunctionID = m_Writer.RecordContextEntry("LoadAssembly(byte[] DLLSource)");
			zDbgTraceLog("** Entered LoadAssembly(DLLSource)");

			if (m_Loaded)
			{
				m_CallResultCode = 0;
				m_CallResultText = "Success";
				AbortLogging();
				zDbgTraceLog("Assembly already loaded, exiting");
				return true;
			}

			try
			{
				m_LoadedAssembly = Assembly.Load(DLLSource);
				m_Loaded = true;
				m_CallResultCode = 0;
				m_CallResultText = "Success";
				m_Writer.WriteLogEntry(LogEntryType.Debug, "Assembly successfully loaded from memory.");
			}
			catch (Exception ex)
			{
				m_CallResultCode = 35028;
				m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
				string message = m_CallResultText + ": " + ex.Message;
				m_Writer.WriteLogEntry(LogEntryType.Error, message);
				m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
			}

			m_Writer.RecordContextExit(FunctionID);

			return m_Loaded;
		}
		
		/// <summary>
		/// Searches the shared ProgramData folder, then roaming and local application data, then
		/// the temp folder, for a DLL whose build equals TargetBuild exactly. The first match
		/// becomes m_DLLFilename, and a newer build does not count as a match. When an assembly is
		/// already loaded, it returns true without searching or changing the file name.
		/// </summary>
		private bool LocateDLL(int TargetBuild)
		{
			int FunctionID = m_Writer.RecordContextEntry("LocateDLL");

			m_Writer.WriteLogEntry(LogEntryType.Debug, "Looking for DLL build {0}.", TargetBuild);
			
			if (m_Loaded)
			{
				m_Writer.WriteLogEntry(LogEntryType.Debug, "A DLL is already loaded so returning immediately.");
				m_Writer.RecordContextExit(FunctionID);
				AbortLogging();
				return true;
			}

			// Check ProgramData
			string TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_DLLAppPath);
			if (GetDLLBuildFromPath(TargetPath) == TargetBuild)
			{
				m_DLLFilename = Path.Combine(TargetPath, m_DLLBaseName);
				m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} located in folder {1}.", TargetBuild, TargetPath);
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Check RoamingAppData
			TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_DLLAppPath);
			if (GetDLLBuildFromPath(TargetPath) == TargetBuild)
			{
				m_DLLFilename = Path.Combine(TargetPath, m_DLLBaseName);
				m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} located in folder {1}.", TargetBuild, TargetPath);
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Check LocalAppData
			TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_DLLAppPath);
			if (GetDLLBuildFromPath(TargetPath) == TargetBuild)
			{
				m_DLLFilename = Path.Combine(TargetPath, m_DLLBaseName);
				m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} located in folder {1}.", TargetBuild, TargetPath);
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Check Temp Folder
			TargetPath = Path.GetTempPath();
			if (GetDLLBuildFromPath(TargetPath) == TargetBuild)
			{
				m_DLLFilename = Path.Combine(TargetPath, m_DLLBaseName);
				m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL build {0} located in folder {1}.", TargetBuild, TargetPath);
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			m_Writer.WriteLogEntry(LogEntryType.Debug, "No DLL having build {0} could be located in any of the search paths.", TargetBuild);
			m_Writer.RecordContextExit(FunctionID);
			return false;

		}

		/// <summary>
		/// Writes the downloaded bytes to the first of the same four folders, in LocateDLL's order,
		/// that accepts them, so a later LocateDLL finds this copy. Only when all four fail does it
		/// log 35029 and return false.
		/// </summary>
		private bool SaveDLL(byte[] DLLSource)
		{
			int FunctionID = m_Writer.RecordContextEntry("SaveDLL");

			// Save to ProgramData
			string DLLPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_DLLAppPath);
			if (SaveDLLToFile(DLLSource, DLLPath))
			{
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Save to RoamingAppdata
			DLLPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_DLLAppPath);
			if (SaveDLLToFile(DLLSource, DLLPath))
			{
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Save to LocalAppdata
			DLLPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_DLLAppPath);
			if (SaveDLLToFile(DLLSource, DLLPath))
			{
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			// Save to Temp Folder
			DLLPath = Path.GetTempPath();
			if (SaveDLLToFile(DLLSource, DLLPath))
			{
				m_Writer.RecordContextExit(FunctionID);
				return true;
			}

			m_CallResultCode = 35029;
			m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
			string message = m_CallResultText;
			m_Writer.WriteLogEntry(LogEntryType.Error, message);
			m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);

			m_Writer.RecordContextExit(FunctionID);
			return false;

		}

		/// <summary>
		/// Writes DLLSource under the DLL name in DLLPath and makes that the static file name used
		/// by LoadAssembly. A folder that does not exist or cannot be opened makes File.Create or
		/// File.OpenWrite throw. That returns false with code 35030, and SaveDLL moves on to the
		/// next folder.
		/// </summary>
		private bool SaveDLLToFile(byte[] DLLSource, string DLLPath)
		{
			int FunctionID = m_Writer.RecordContextEntry("SaveDLLToFile");

			string DLLFilename = Path.Combine(DLLPath, m_DLLBaseName);
			FileStream DLLFile = null;

			//create/overwrite the file
			try
			{
				if (!File.Exists(DLLFilename))
				{   //use whatever access the OS provides
					DLLFile = File.Create(DLLFilename);
					m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL {0} does not exist so creating a new file.", DLLFilename);

				}
				else
				{
					DLLFile = File.OpenWrite(DLLFilename);
					m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL {0} already exists so overwriting the file.", DLLFilename);
				}

				//overwrite file
				try
				{
					try
					{
						using (var DLLFileWriter = new BinaryWriter(DLLFile))
						{
							// OpenWrite keeps existing content, so the position is reset before
							// writing and the length trimmed after it. For example, an old 200 KB
							// file overwritten with 150 KB loses its last 50 KB instead of keeping
							// stale bytes.
							DLLFileWriter.Seek(0, SeekOrigin.Begin);
							DLLFileWriter.Write(DLLSource);
							DLLFile.SetLength(DLLSource.Length);
							m_Writer.WriteLogEntry(LogEntryType.Debug, "DLL {0} has been saved.", DLLFilename);
							m_DLLFilename = DLLFilename;
						}
					}
					catch (Exception ex)
					{
						m_CallResultCode = 35030;
						m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
						string message = m_CallResultText + " (" + DLLFilename + ") : " + ex.Message;
						m_Writer.WriteLogEntry(LogEntryType.Error, message);
						m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
					}
				}
				finally
				{
					// The stream is closed here as well, which also covers the case where the
					// BinaryWriter constructor throws.
					DLLFile.Close();
				}

			}
			catch (Exception ex)
			{
				m_CallResultCode = 35030;
				m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
				string message = m_CallResultText + " (" + DLLFilename + ") : " + ex.Message;
				m_Writer.WriteLogEntry(LogEntryType.Error, message);
				m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
				m_Writer.RecordContextExit(FunctionID);
				return false;
			}

			//give rights so non-admins can overwrite the file
			try
			{
				FileSecurity FileAccessRights = File.GetAccessControl(DLLFilename);
				// WorldSid is the well-known Everyone group. A failure to read or set the ACL logs
				// 35031, but the method still returns true because the file was written.
				var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				//Everyone
				FileAccessRights.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow));
				FileAccessRights.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Read, AccessControlType.Allow));
				FileAccessRights.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Write, AccessControlType.Allow));  //file exists permission here
				FileAccessRights.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Modify, AccessControlType.Allow));  //file exists permission here
				File.SetAccessControl(DLLFilename, FileAccessRights);
				m_Writer.WriteLogEntry(LogEntryType.Debug, "ACL set on DLL file {0}.", DLLFilename);
			}
			catch (Exception ex)
			{
				m_CallResultCode = 35031;
				m_CallResultText = BelraRioErrorText.LookUpText(m_CallResultCode);
				string message = m_CallResultText + " (" + DLLFilename + ") : " + ex.Message;
				m_Writer.WriteLogEntry(LogEntryType.Error, message);
				m_EventLog.WriteEntry(message, EventLogEntryType.Error, m_CallResultCode);
			}


			m_Writer.RecordContextExit(FunctionID);
			return true;
		}
		/// <summary>
		/// Appends one line per call to the trace file: a round-trip timestamp, the instance GUID
		/// and the message. It writes only in debug-marker mode and never for blank messages, and
		/// any file error is swallowed so tracing cannot disturb the load. Calls made before the
		/// constructor sets the file path return early because the path starts empty.
		/// </summary>
		private void zDbgTraceLog(string LogEntry)
		{//try to make this really fail-safe
			if (!m_ZDbgScriptEditMode) { return; }
			if (String.IsNullOrEmpty(m_ZDbgTraceLogFile.Trim())) { return; }
			if (String.IsNullOrEmpty(LogEntry.Trim())) { return; }
			try
			{
				System.IO.File.AppendAllText(m_ZDbgTraceLogFile, System.DateTime.Now.ToString("o")
					+ ": " + m_InstanceID
					+ ": " + LogEntry
					+ "\r\n");
			}
			catch
			{ }
		}
	}


} // end of root namespace
