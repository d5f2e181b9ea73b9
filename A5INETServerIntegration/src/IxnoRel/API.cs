/*
 * Resolves the IxnoRel.Client type and reports the outcome as a CallResult instead of throwing. If
 * the type is not already visible, Register either asks an XBasic session to load a development
 * client when running inside the evbero or alphadev host, or loads the client DLL from beside this
 * assembly or from a path an update check supplies. After loading, the type is located by scanning
 * the assemblies in the current domain.
 */
using System;
using System.Linq;
using WelsaRex;
using System.Security.Cryptography;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using A5DotNetReentry;
using AlveDex;

namespace IxnoRel
{
    public static class API
    {
        const string AlveDexClientTypeName = "IxnoRel.Client";
        const string AlveDexClientDLLName = "AlveDexClient.DLL";

        public static CallResult Register(string ImplementationType = "Prod", bool ForceServerMode = false)
        {
            // Kept as the result when the type is found; any failure replaces it with an error
            // result.
            CallResult result = new CallResult(0, (string)null, 0, (string)null, 0, (object)null);
            try
            {
                Type type = Type.GetType(AlveDexClientTypeName);

                // Type.GetType with a name lacking an assembly qualifier searches only the calling
                // assembly and mscorlib.
                if (Type.GetType(AlveDexClientTypeName) == null)
                {
                    if (!ForceServerMode && IsDevelopmentTime)
                    {
                        // This is a development client DLL running in a local debugger.
                        type = LoadDevClient();
                    }
                    else
                    {
                        string clientDLLName = Path.Combine(AssemblyDirectory, AlveDexClientDLLName);

                        try
                        {
                            ClientUpdater updater = new(ImplementationType);
                            if (updater.CheckForUpdates())
                            {
                                // The update path replaces the default only when CheckForUpdates
                                // returns true.
                                clientDLLName = updater.DLLFileName;
                            }
                        }
                        catch (Exception)
                        {
                            // Failure to update will still attempt to load our "best guess" DLL version, which should
                            // hopefully still work.
                        }

                        // Once loaded, the type is found by scanning domain assemblies, since a
                        // plain name lookup would not reach the loaded assembly.
                        Assembly.UnsafeLoadFrom(clientDLLName);
                        type = GetClientType();
                    }
                }

                if (type == null)
                {
                    result = new CallResult("Unexpected error registering IxnoRel API client - client type could not be found.");
                }
            }
            catch (Exception ex)
            {
                result = new CallResult("Unexpected exception registering IxnoRel API client.", ex);
            }

            return result;
        }

        static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its path is unescaped before taking the directory, turning
                // %20 back into spaces.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        static Type LoadDevClient()
        {
            Type type = null;

            XBasicSession XBasic = new(-1, true);

            // The invoked result is cast to bool; a non-bool result throws, which Register
            // catches.
            if ((bool)XBasic.Invoke("__hidden__IxnoRelLoadClientDLL"))
            {
                type = GetClientType();
            }

            return type;
        }

        static Type GetClientType()
        {
            Type type = null;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // The first assembly whose full name contains AlveDexClient and defines the type
                // ends the scan.
                if (assembly.FullName.Contains("AlveDexClient"))
                {
                    type = assembly.GetType(AlveDexClientTypeName);
                }
                if (type != null)
                {
                    break;
                }
            }

            return type;
        }

        static bool IsDevelopmentTime
        {
            get
            {
                string processName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                // Only the executable's file name is compared, ignoring case.
                return String.Compare(processName, "evbero.exe", true) == 0 || String.Compare(processName, "alphadev.exe", true) == 0;
            }
        }
    }
}
