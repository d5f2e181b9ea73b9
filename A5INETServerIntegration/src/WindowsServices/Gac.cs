using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Configuration;
using WelsaRex;

namespace WindowsServices
{
    /// <summary>
    /// Imported library functions for managing and accessing the GAC
    /// </summary>
    class Utils
    {
        /// <summary>
        /// fusion.dll provides the unmanaged assembly cache API; a negative HRESULT from these
        /// calls means failure.
        /// </summary>
        [DllImport("fusion.dll")]
        internal static extern int CreateAssemblyEnum(out IAssemblyEnum ppEnum, IntPtr pUnkReserved, IAssemblyName pName, AssemblyCacheFlags flags, IntPtr pvReserved);

        [DllImport("fusion.dll")]
        internal static extern int CreateAssemblyNameObject(out IAssemblyName ppAssemblyNameObj, [MarshalAs(UnmanagedType.LPWStr)] String szAssemblyName, CreateAssemblyNameObjectFlags flags, IntPtr pvReserved);
    }

    /// <summary>
    /// Manage GAC actions
    /// </summary>
    [ComVisible(false)]
    public static class Gac
    {
        /// <summary>
        /// Assemblies in the GAC
        /// </summary>
        public static CallResult GetAssemblies()
        {
            // Result to return
            CallResult CallStatus = new CallResult();
            List<string> AssemblyList = new List<string>();

            try
            {
                foreach (string AssemblyName in EnumAssemblies())
                    AssemblyList.Add(AssemblyName);

                AssemblyList.Sort();
                // The list is sorted first so the joined result is in ordinal-independent culture
                // order, one display name per line.
                CallStatus.ReturnDataValue = string.Join("\r\n", AssemblyList);
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }

            return CallStatus;
        }

        /// <summary>
        /// Ask whether an assembly is installed
        /// 
        /// ReturnDataValue = true or false if an assembly is installed into the GAC.
        /// </summary>
        /// <returns>Success true or false set in ReturnDataValue property</returns>
        public static CallResult IsAssemblyInstalled(string assemblyName, System.Version version = null)
        {
            // Result to return
            CallResult CallStatus = new CallResult();

            CallStatus.ReturnDataValue = false;
            try
            {
                AssemblyName asmName;
                foreach (string Cur in EnumAssemblies())
                {
                    // This is a prefix match, so the name "System.Data" also matches
                    // "System.Data.Linq" and any other assembly that starts with it.
                    if (Cur.StartsWith(assemblyName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (version != null)
                        {
                            asmName = new AssemblyName(Cur);
                            // Only versions equal to or above the requested one count as
                            // installed; lower versions are skipped and the search goes on.
                            if (asmName.Version.CompareTo(version) < 0)
                                continue;
                        }

                        CallStatus.ReturnDataValue = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }

            return CallStatus;
        }

        /// <summary>
        /// Install .NET MySQL Connector
        /// </summary>
        /// <returns>Returns true for successfully done, false if it failed partway</returns>
        public static CallResult InstallMySQLConnector()
        {
            // Result to return
            CallResult CallStatus = new CallResult();
            Process p = null;
            string CurrentDir = null;
            Assembly a = null;

            try
            {
                // Run the installer from the directory of this assembly.
                a = Assembly.GetExecutingAssembly();
                CurrentDir = Path.GetDirectoryName(a.Location);

                // GetStartInfo
                ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(CurrentDir, "A5InstallMySQLConnector.exe"), "/noui");
                psi.ErrorDialog = false;
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // Putting this assembly's folder first on Path lets the installer find files
                // placed beside it before any others.
                psi.EnvironmentVariables["Path"] = CurrentDir + ";" + psi.EnvironmentVariables["Path"];
                psi.WorkingDirectory = CurrentDir;

                // Start
                p = Process.Start(psi);
                // Standard output is read to the end while waiting, so a child that fills the
                // output pipe cannot block, and a child that never ends still meets the timeout.
                System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
                // The installer gets 60000 ms, one minute, before it is killed and the call fails.
                if (p.WaitForExit(60000))
                {
                    // If nonzero exit code, then throw an exception with the output
                    if (p.ExitCode != 0)
                        throw new Exception(output.Result);

                    // Try to RESET basic connection types, however if it errors out 
                    // then we need connection to work without restarting
                    string ObjName = "";
                    try
                    {
                        // Clean ADO settings for future needs
                        ObjName = "DbProviderFactories";
                        Type DbProviderFactoriesType = typeof(System.Data.Common.DbProviderFactories);
                        // This resets a private static field in DbProviderFactories so the
                        // provider list is rebuilt from the refreshed system.data section; if the
                        // field is not found, SetValue throws and the error message names this
                        // object.
                        FieldInfo InitStateField = DbProviderFactoriesType.GetField("_initState", BindingFlags.NonPublic | BindingFlags.Static);
                        InitStateField.SetValue(null, 0);
                        ConfigurationManager.RefreshSection("system.data");

                        // Alpha Anywhere ADO Stuff
                        ObjName = "A5ADOConnectionDialogs.DataProvider";
                        // Type.GetType with false returns null when the assembly is absent, so the
                        // reset is skipped instead of failing.
                        DbProviderFactoriesType = Type.GetType("A5ADOConnectionDialogs.DataProvider, A5ADOConnectionDialogs", false);
                        if (DbProviderFactoriesType != null)
                        {
                            InitStateField = DbProviderFactoriesType.GetField("_mySQLDataProviderLoadFailed", BindingFlags.NonPublic | BindingFlags.Static);
                            InitStateField.SetValue(null, false);
                        }

                        ObjName = "A5ADOConnectionDialogs.DataSource";
                        // This overload also returns null rather than throwing when the type
                        // cannot be found.
                        DbProviderFactoriesType = Type.GetType("A5ADOConnectionDialogs.DataSource, A5ADOConnectionDialogs");
                        if (DbProviderFactoriesType != null)
                        {
                            InitStateField = DbProviderFactoriesType.GetField("_MySQLDataSource", BindingFlags.NonPublic | BindingFlags.Static);
                            InitStateField.SetValue(null, null);
                        }
                    }
                    catch (Exception e)
                    {
                        // The installer already succeeded when this is thrown; only the in-process
                        // provider state could not be reset.
                        throw new Exception(String.Format("Not able to reset {0} cache. Please restart Alpha Anywhere so that the MySQL provider will be available.", ObjName), e);
                    }
                }
                else
                {
                    p.Kill();
                    throw new Exception("MySQL Connector install did not complete in the expected amount of time (1 minute).");
                }
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }
            finally
            {
                if (p != null)
                {
                    // Close releases the process handle in both the success and the failure paths.
                    p.Close();
                }
            }

            return CallStatus;
        }

        /// <summary>
        /// Private to iterate through the unmanaged classes Utils.CreateAssemblyEnum, etc.
        /// </summary>
        private static IEnumerable<string> EnumAssemblies(string AssemblyName = null)
        {
            // Number status exit
            int hr = 0;
            IAssemblyName fusionName = null;
            IAssemblyEnum assemblyEnum = null;

            if (AssemblyName != null)
                hr = Utils.CreateAssemblyNameObject(out fusionName, AssemblyName, CreateAssemblyNameObjectFlags.CANOF_PARSE_DISPLAY_NAME, IntPtr.Zero);

            // With no name filter, fusionName stays null and the enumeration covers every assembly
            // in the GAC.
            if (hr >= 0)
                hr = Utils.CreateAssemblyEnum(out assemblyEnum, IntPtr.Zero, fusionName, AssemblyCacheFlags.GAC, IntPtr.Zero);

            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);  // Will throw here

            do
            {
                // The enumeration ends when GetNextAssembly returns no name, which also covers an
                // empty GAC.
                hr = assemblyEnum.GetNextAssembly(new IntPtr(0), out fusionName, 0);

                if (hr < 0)
                    Marshal.ThrowExceptionForHR(hr);  // Will throw here

                // fusionName can still be null if there are no assemblies installed in GAC
                if (fusionName != null)
                    yield return GetFullName(fusionName);
            } while (fusionName != null);
        }

        /// <summary>
        /// Helper button to get full name when iterating through assmblies.
        /// </summary>
        private static string GetFullName(IAssemblyName fusionAsmName)
        {
            StringBuilder nameBuffer = new StringBuilder(1024);

            int hr = 0;
            // The buffer length is passed in characters and matches the StringBuilder capacity, so
            // the two must be changed together.
            int bufflen = 1024;
            // Version, culture, public key token, processor architecture and retargetable flags
            hr = fusionAsmName.GetDisplayName(nameBuffer, ref bufflen, 167);

            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);

            return nameBuffer.ToString();
        }

        /// <summary>
        /// Data format to return AssemblyTypes in
        /// </summary>
        public enum AssemblyTypeFormat
        {
            /// <summary>
            /// AssemblyTypeFormat = {Data=DrasaFen.Alpha5LoadAssemblyException, DrasaFen, Version=12.3.1328.0, Culture=neutral, PublicKeyToken=5a5f5cd73f21bd63}Alpha5LoadAssemblyException
            /// </summary>
            Listbox = 1,

            /// <summary>
            /// Alpha5LoadAssemblyException
            /// </summary>
            NameOnly,

            /// <summary>
            /// Alpha5LoadAssemblyException|DrasaFen.Alpha5LoadAssemblyException, DrasaFen, Version=12.3.1328.0, Culture=neutral, PublicKeyToken=5a5f5cd73f21bd63
            /// </summary>
            NamePipeAssemblyFullname,
            
            /// <summary>
            /// DrasaFen.Alpha5LoadAssemblyException, DrasaFen, Version=12.3.1328.0, Culture=neutral, PublicKeyToken=5a5f5cd73f21bd63
            /// </summary>
            AssemblyFullnameOnly
        }
        
        
        /// <summary>
        /// Get types in an assembly
        /// </summary>
        public static CallResult GetAssemblyTypes(string assemblyDisplayName, AssemblyTypeFormat format = AssemblyTypeFormat.AssemblyFullnameOnly)
        {
            // Result to return
            CallResult CallStatus = new CallResult();

            Assembly SingleThreadAssembly = Assembly.GetExecutingAssembly();
            AppDomain CleanAppDomain = null;

            try
            {
                // Create new appdomain which we can unload in case any DLLs are left in memory.
                CleanAppDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName + "CleanAppDomain");

                // Create the appdomain to do our work
                CleanAppDomain CleanAppDomainProxy = (CleanAppDomain)CleanAppDomain.CreateInstanceAndUnwrap(SingleThreadAssembly.FullName, "WindowsServices.CleanAppDomain");

                // Call our proxy so we can unload the temporary app domain
                CallStatus.ReturnDataValue = CleanAppDomainProxy.GetAssemblyTypes(assemblyDisplayName, format);
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }
            finally
            {
                if (CleanAppDomain != null)
                    AppDomain.Unload(CleanAppDomain);
            }

            return CallStatus;
        }
        
        /// <summary>
        /// Used to retrieve public properties of extensions.
        /// </summary>
        public static CallResult GetTypePublicProperties(string assemblyQualifiedName)
        {
            // Result to return
            CallResult CallStatus = new CallResult();

            Assembly SingleThreadAssembly = Assembly.GetExecutingAssembly();
            AppDomain CleanAppDomain = null;

            try
            {
                // Create new appdomain which we can unload in case any DLLs are left in memory.
                CleanAppDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName + "CleanAppDomain");

                // Create the appdomain to do our work
                CleanAppDomain CleanAppDomainProxy = (CleanAppDomain)CleanAppDomain.CreateInstanceAndUnwrap(SingleThreadAssembly.FullName, "WindowsServices.CleanAppDomain");

                // Call our proxy so we can unload the temporary app domain
                CallStatus.ReturnDataValue = CleanAppDomainProxy.GetTypePublicProperties(assemblyQualifiedName);
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }
            finally
            {
                if (CleanAppDomain != null)
                    AppDomain.Unload(CleanAppDomain);
            }

            return CallStatus;
        }
    }

    /// <summary>
    /// CleanAppDomain used to access assemblies
    /// </summary>
    [Serializable]
    internal class CleanAppDomain : MarshalByRefObject
    {
        /// <summary>
        /// Alphabetize by type Name.
        /// </summary>
        private static int CompareTypes(System.Type x, System.Type y)
        {
            return String.Compare(x.Name, y.Name);
        }

        /// <summary>
        /// Get all types in an assembly
        /// </summary>
        public string GetAssemblyTypes(string AssemblyDisplayName, Gac.AssemblyTypeFormat format)
        {
            StringBuilder result = new StringBuilder();

            // Load it
            Assembly assembly = Assembly.Load(AssemblyDisplayName);

            // Load all public types and sort them
            Type[] types = assembly.GetExportedTypes();
            // Types are ordered by short name with String.Compare, so types with the same name
            // from different namespaces keep no fixed relative order.
            Array.Sort(types, CompareTypes);
            
            // Generate return string for each type depending upon format.
            string toAppend;
            foreach(Type type in types) 
            {
                if(format == Gac.AssemblyTypeFormat.Listbox)
                {
                    toAppend = String.Format("{{Data={0}}}{1}", type.AssemblyQualifiedName, type.Name);
                }
                else if(format == Gac.AssemblyTypeFormat.NameOnly)
                {
                    toAppend = type.Name;
                }
                else if(format == Gac.AssemblyTypeFormat.NamePipeAssemblyFullname)
                {
                    toAppend = String.Format("{0}|{1}", type.Name, type.AssemblyQualifiedName);
                }
                else
                {
                    toAppend = type.AssemblyQualifiedName;
                }
                
                result.AppendLine(toAppend);
            }

            return result.ToString();
        }

        /// <summary>
        /// Get all public properties of a type
        /// </summary>
        public string GetTypePublicProperties(string AssemblyQualifiedName)
        {
            List<string> results = new List<string>();

            // GetType returns null when the name cannot be resolved, and the next line then throws
            // NullReferenceException.
            Type result = System.Type.GetType(AssemblyQualifiedName);

            // Enumerate the properties
            PropertyInfo[] properties = result.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                results.Add(prop.Name);
            }

            results.Sort();
            return String.Join("\r\n", results.ToArray());
        }
    }
}
