/*
 * Finds the newest local copy of the client DLL and replaces it with a newer build from a remote
 * host when one is published. LocateDLL scans the executing assembly's folder and then three
 * application-data folders, and keeps the file with the highest assembly build number in
 * m_DLLFileName and m_DLLBuild. CheckForUpdates compares that build with the integer in a remote
 * text file. If the remote build is higher, it downloads the DLL, writes it to the first search
 * folder that accepts the write, and scans again. Each step records its outcome in the shared
 * m_CallResult, so DLLFileName only has meaning after CheckForUpdates has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Security.AccessControl;
using System.Security.Principal;

using WelsaRex;

namespace AlveDex
{
    public class ClientUpdater
    {
        // Data members
        //
        private CallResult m_CallResult = new CallResult(0, null, 0, null, 0, null);
        /// <summary>
        /// Filled by the constructor in a fixed order; SaveDLL writes to the first entry that
        /// accepts the file, and LocateDLL scans the entries in this order.
        /// </summary>
        protected List<string> m_SearchPath = new List<string>();
        private string m_DLLFileName = "";

        private const string m_DLLAppPath = @"JaltaTro\Alpha Anywhere Version 12";
        private const string m_DLLBaseName = "AlveDexClient.dll";
        private const string m_BuildBaseName = "AlveDexClientBuild.txt";

        /// <summary>
        /// Highest assembly build seen so far; it starts at 0 and only a strictly greater build
        /// replaces it, so a DLL whose build is 0 is never selected.
        /// </summary>
        private int m_DLLBuild = 0;

        /// <summary>
        /// {0} receives m_Implementation and {1} the file name, so each implementation reads its
        /// own binaries and build file.
        /// </summary>
        private const string m_HostPathTemplate = "https://s3.amazonaws.com/AlveDex{0}/Binaries/{1}";
        protected string HostDLLPath { get { return String.Format(m_HostPathTemplate, m_Implementation, m_DLLBaseName); } }
        protected string HostBuildPath { get { return String.Format(m_HostPathTemplate, m_Implementation, m_BuildBaseName); } }

        /// <summary>
        /// The constructor always overwrites this, even with its empty default argument, so "Dev"
        /// never survives construction.
        /// </summary>
        protected string m_Implementation = "Dev";

        public string DLLFileName { get { return m_DLLFileName; } }

        // Constructor(s)
        public ClientUpdater(string ImplementationIn = "")
        {
            // Path.Combine ignores zero-length parts, so an empty implementation makes each search
            // folder end at the application folder itself.
            m_Implementation = ImplementationIn;
            //
            // The search path and order for the DLL
            //
            m_SearchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          m_DLLAppPath, m_Implementation));
            m_SearchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                          m_DLLAppPath, m_Implementation));
            m_SearchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                          m_DLLAppPath, m_Implementation));
            // The temp folder is not searched: any local user may write a DLL there.
        }

        // Destructor
        ~ClientUpdater()
        {
        }

        // Methods
        //
        public bool CheckForUpdates()
        {
            // Any exception not handled by the steps below becomes the error result, and the
            // method returns false.
            try
            {
                //this is for development - you can use the localhost option for implemenation to use a localhost version of AlveDexClient.dll
                //you do not have to recompile every time you make a change
                if (String.Compare(m_Implementation, "local", true) == 0 || String.Compare(m_Implementation, "localhost", true) == 0)
                {
                    m_DLLFileName = m_DLLBaseName;
                    return true;
                }

                // Records whether a usable DLL existed before any download, so that a failed
                // update can still count as success below.
                bool bFoundLocalDLL = this.LocateDLL();
                
                // Compares the published build with m_DLLBuild as set by the scan just above.
                if (this.IsNewerDLLAvailable())
                {
                    byte[] bDLLBytes = null;
                    if (this.DownloadDLLFromServer(ref bDLLBytes))
                    {
                        if (this.SaveDLL(bDLLBytes))
                        {
                            // Scanning again selects the saved file only if its build is higher
                            // than the one already held, because ties keep the earlier choice.
                            this.LocateDLL();
                        }
                    }
                }

                // Errors from the remote check or download, such as a network failure or an
                // unparsable build number, are cleared when a local DLL was already found, so the
                // caller still gets success.
                if (m_CallResult.Error)
                {
                    if (bFoundLocalDLL)
                    {
                        m_CallResult = new CallResult(0, null, 0, null, 0, null);
                    }
                }
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return m_CallResult.Success;
        }

        /// <summary>
        /// Reads the whole response body into memory; the result depends only on whether an
        /// exception occurred, and Source is set only when the status is OK.
        /// </summary>
        private bool DownloadDLLFromServer(ref byte[] Source)
        {
            // Clears any error left by IsNewerDLLAvailable, so this call's own outcome is what
            // gets recorded.
            m_CallResult = new CallResult(0, null, 0, null, 0, null);
            try
            {
                string s = HostDLLPath;

                HttpWebRequest request;
                request = (HttpWebRequest)WebRequest.Create(s);
                // Asks for the connection to be closed after this single request.
                request.KeepAlive = false;
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode.Equals(HttpStatusCode.OK))
                    {   // HTTP status code is good
                        using (Stream r = response.GetResponseStream())
                        {
                            Source = null;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                r.CopyTo(ms);
                                Source = ms.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return m_CallResult.Success;
        }

        /// <summary>
        /// Reads the version from the file's metadata with AssemblyName.GetAssemblyName, which does
        /// not load the assembly; an unreadable or non-assembly file is skipped silently.
        /// </summary>
        private void ExamineDLLInPath(string TestPath)
        {
            string sDLLName = Path.Combine(TestPath, m_DLLBaseName);
            try
            {
                if (File.Exists(sDLLName))
                {
                    AssemblyName aName = AssemblyName.GetAssemblyName(sDLLName);
                    int iBuild = aName.Version.Build;
                    // A strictly-greater test means that on equal builds the folder scanned first
                    // wins.
                    if (iBuild > m_DLLBuild)
                    {
                        m_DLLBuild = iBuild;
                        m_DLLFileName = sDLLName;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The remote file must hold a bare integer. For example, "412" against a local build of
        /// 410 returns true. A failed download or parse records the error and returns false.
        /// </summary>
        private bool IsNewerDLLAvailable()
        {
            try
            {
                string s = HostBuildPath;

                WebClient Web = new WebClient();
                Web.Headers.Add("Accept", "text/plain");
                string sBuild = Web.DownloadString(s);
                int iBuild = int.Parse(sBuild);

                if (iBuild > m_DLLBuild)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                m_CallResult = new CallResult(e);
            }
            return false;
        }

        /// <summary>
        /// The executing assembly's folder is scanned before the search path, so it wins ties.
        /// </summary>
        private bool LocateDLL()
        {
            ExamineDLLInPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            foreach (string sPath in m_SearchPath)
            {
                ExamineDLLInPath(sPath);
            }
            // m_DLLFileName is never cleared, so on a second scan this stays true whenever the
            // earlier scan found a file.
            if (string.IsNullOrEmpty(m_DLLFileName))
            {
                return false;    // this is bad news, we didn't find a single DLL
            }
            return true;
        }

        /// <summary>
        /// Stops at the first folder that takes the file, so the machine-wide folder is used when
        /// writable and the per-user folders otherwise.
        /// </summary>
        private bool SaveDLL(byte[] DLLSource)
        {
            foreach (string sPath in m_SearchPath)
            {
                if (SaveDLLToFile(DLLSource, sPath))
                {
                    return true;
                }
            }
            return false;
        }

        private bool SaveDLLToFile(byte[] DLLSource, string DLLPath)
        {
            string sDLLPath = Path.Combine(DLLPath, m_DLLBaseName);
            try
            {
                // The access rule below is added only when the directory is created here; existing
                // directories keep their permissions.
                if (!Directory.Exists(DLLPath))
                {
                    Directory.CreateDirectory(DLLPath);

                    // make the directory readable by everyone from the start; only its owner
                    // and administrators may change the code in it
                    //
                    try 
                    { 
                        DirectorySecurity DirSecurity = Directory.GetAccessControl(DLLPath);
                        SecurityIdentifier id = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        // Grants the well-known Everyone group read and execute on the new
                        // directory.
                        DirSecurity.AddAccessRule(new FileSystemAccessRule(id, FileSystemRights.ReadAndExecute, AccessControlType.Allow));     
                        Directory.SetAccessControl(DLLPath, DirSecurity);
                    }
                    catch (Exception) { }
                }
                // Overwrites any existing file with the same name.
                File.WriteAllBytes(sDLLPath, DLLSource);
            }
            catch (Exception)
            {
                // Returning false lets SaveDLL move on to the next search folder.
                return false;    // just to get out quick on any issues
            }

            // Make sure the file can be read and loaded by any one; only its owner and
            // administrators may change it
            //
            try
            {
                // The file is already written at this point, so a failure to change its
                // permissions is ignored and the save still counts as success.
                FileSecurity FileSecurity = File.GetAccessControl(sDLLPath);
                SecurityIdentifier Worldid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                FileSecurity.AddAccessRule(new FileSystemAccessRule(Worldid, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                FileSecurity.AddAccessRule(new FileSystemAccessRule(Worldid, FileSystemRights.Read, AccessControlType.Allow));
                File.SetAccessControl(sDLLPath, FileSecurity);
            }
            catch (Exception) { }
            return true;
        }
    }
}
