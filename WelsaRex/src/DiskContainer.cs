/*
 * Stores items as files in a folder on disk, optionally under a Windows logon built from the
 * Account and Password settings. ListItems and Verify each open an impersonation, do their file
 * work inside it and revert it in a finally block, so the identity comes back even when the work
 * throws. Listing walks all subfolders and gives paths relative to the folder, with forward
 * slashes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace WelsaRex
{
    /// <summary>
    /// A folder on disk (the connection string's Container), reached under the connection's Account
    /// and Password where one is given.
    /// </summary>
    internal class DiskContainer : DataContainer
    {
        internal DiskContainer(String ConnectionStringIn, Dictionary<String, String> ConnectionPropertiesIn) : base(ConnectionStringIn, ConnectionPropertiesIn)
        {
        }

        public override String StorageType { get { return "Disk"; } }

        public override bool ReferenceItem(out DataItem Item, String TargetPath)
        {
            ClearErrors();
            Item = new DiskItem(TargetPath, this);
            return true;
        }

        /// <summary>
        /// Starts the connection's impersonation; the caller disposes (reverts) it.
        /// </summary>
        internal CallResult GetStorageConnection(out SecurityImpersonation Impersonation)
        {
            // On failure Impersonation stays null, and the Win32 error from LogonUser comes back
            // as a failed CallResult instead of an exception.
            Impersonation = null;
            try
            {
                Impersonation = new SecurityImpersonation(Property("Account"), Property("Password"));
            }
            catch (Exception Ex) { return new CallResult(Ex); }
            return new CallResult();
        }

        public override bool ListItems(out String ListResult, String Prefix)
        {
            ListResult = "";
            SecurityImpersonation Impersonation = null;
            try
            {
                ClearErrors();
                CallResult = GetStorageConnection(out Impersonation);
                // The finally block still runs on this early return; after a failed logon there is
                // nothing to revert.
                if (!CallResult.Success) return false;
                StringBuilder Builder = new StringBuilder(4096);
                // A missing folder is no error here: the result is an empty list and success.
                if (Directory.Exists(Name))
                {
                    foreach (string File in Directory.GetFiles(Name, "*", SearchOption.AllDirectories))
                    {
                        // With Name "D:\data\" and file "D:\data\sub\a.txt", trimming the trailing
                        // separator and skipping one more character leaves "sub\a.txt", which the
                        // Replace turns into "sub/a.txt".
                        string EndName = File.Substring(Name.TrimEnd('\\', '/').Length + 1).Replace('\\', '/');
                        if (String.IsNullOrEmpty(Prefix) || EndName.StartsWith(Prefix, true, CultureInfo.InvariantCulture))
                            Builder.Append(EndName).Append("\r\n");
                    }
                }
                ListResult = Builder.ToString();
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            finally { if (Impersonation != null) Impersonation.Dispose(); }
            return CallResult.Success;
        }

        internal override bool Verify(Boolean ContainerMustExist)
        {
            SecurityImpersonation Impersonation = null;
            try
            {
                ClearErrors();
                CallResult = GetStorageConnection(out Impersonation);
                // A missing folder fails only when it must exist; otherwise nothing is created.
                if (CallResult.Success && ContainerMustExist && !Directory.Exists(Name))
                    CallResult = new CallResult(BelraRioErrorCode.NotFound, "Folder " + Name + " does not exist");
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            finally { if (Impersonation != null) Impersonation.Dispose(); }
            return CallResult.Success;
        }
    }

    /// <summary>
    /// Impersonates a Windows account (DOMAIN\User or User) for network credentials while it lives;
    /// without an account it does nothing.
    /// </summary>
    internal class SecurityImpersonation : IDisposable
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string User, string Domain, string Password, int LogonType, int LogonProvider, out IntPtr Token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr Handle);

        /// <summary>
        /// A LOGON32_LOGON_NEW_CREDENTIALS logon uses the given credentials only for outbound
        /// network access, and the local identity stays the same. This logon type needs the WINNT50
        /// provider.
        /// </summary>
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private IntPtr m_Token = IntPtr.Zero;
        private WindowsImpersonationContext m_Context;

        internal SecurityImpersonation(string Account, string Password)
        {
            // With no account there is no logon: both fields stay empty and RevertImpersonation
            // has nothing to undo.
            if (String.IsNullOrEmpty(Account)) return;
            string[] Parts = Account.Split('\\');
            // "CORP\svc" gives domain CORP and user svc; a bare "svc" gets the domain ".", the
            // local machine.
            string Domain = Parts.Length > 1 ? Parts[0] : ".";
            string User = Parts[Parts.Length - 1];
            if (!LogonUser(User, Domain, Password ?? "", LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out m_Token))
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            m_Context = WindowsIdentity.Impersonate(m_Token);
        }

        public void RevertImpersonation()
        {
            // Fields are cleared after use, so a second call, or Dispose after an explicit revert,
            // does nothing more.
            if (m_Context != null) m_Context.Undo();
            m_Context = null;
            if (m_Token != IntPtr.Zero) CloseHandle(m_Token);
            m_Token = IntPtr.Zero;
        }

        public void Dispose()
        {
            RevertImpersonation();
        }
    }
}
