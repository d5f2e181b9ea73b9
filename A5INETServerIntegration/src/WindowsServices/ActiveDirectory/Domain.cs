#region Using Directives

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

using WelsaRex;

#endregion

namespace WindowsServices.ActiveDirectory
{
    #region Class: Domain

    /// <summary>
    /// Summary description for ActiveDirectoryDomain.
    /// </summary>
    public class Domain
    {
        #region Constants

        /// <summary>
        /// Win32 status codes compared against what DsGetDcName and NetGetJoinInformation return.
        /// ERROR_NO_SUCH_DOMAIN gets its own message in LookupName.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_NO_SUCH_DOMAIN = 1355;

        #endregion

        #region Private Data Members

        /// <summary>
        /// Result of the last public call. Constructor, GetOrganizationalUnits and
        /// ValidateCredentials reset it first, so callers must read CallResult right after the call
        /// they care about. GetGroups does not reset it, and it lets exceptions propagate instead.
        /// </summary>
        private CallResult _callResult;

        #endregion

        #region Methods: DSGetDcName, NetApiBufferFree

        /// <summary>
        /// The W entry point with CharSet.Unicode keeps the string marshalling consistent with the
        /// Unicode DomainControllerInfo struct. The buffer returned in domainControllerInfo is
        /// owned by Netapi32 and must be released with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", EntryPoint = "DsGetDcNameW", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int DsGetDcName([In] String computerName,
            [In] String domainName, [In] IntPtr domainGuid, [In] String siteName,
            [In] DSGETDCNAME_FLAGS flags, out IntPtr domainControllerInfo);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree([In] IntPtr buffer);

        /// <summary>
        /// The returned domain buffer is allocated by Netapi32 and has to be freed with
        /// NetApiBufferFree even when only the status is wanted.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int NetGetJoinInformation([In] string server, out IntPtr domain, out NetJoinStatus status);

        #endregion

        #region Constructors

        /// <summary>
        /// All-null arguments make Init fall back to the domain of the current security context.
        /// </summary>
        public Domain() : this(null, null, null) { }

        protected string _password = "";

        /// <summary>
        /// Construct a domain object.
        /// </summary>
        /// <param name="name">The name of the domain.  Can be the Windows Netbios name or the full DNS name.</param>
        /// <param name="userid"></param>
        /// <param name="password"></param>
        public Domain(string name, string userid = null, string password = null)
        {
            // Reset before the try so a failure in Init replaces it with the exception result, and
            // construction itself never throws.
            InitCallResult();
            try
            {
                Name = name;
                UserId = userid;
                Password = password;
                // Init runs only after Name is assigned, because it branches on whether Name is
                // empty or has a dot.
                Init();
            }
            catch (Exception e)
            {
                _callResult = new CallResult(e);                
            }
        }

        /// <summary>
        /// Normalises Name to the DNS form and fills NetBiosName. A name without a dot is treated
        /// as NetBIOS, so "CORP" is resolved to something like "corp.example.com". Lookup failures
        /// throw and are caught by the constructor.
        /// </summary>
        private void Init()
        {
            System.DirectoryServices.ActiveDirectory.Domain currentDomain = null;
            // if the name isn't currently set, try to get it
            // from the user and machine context
            try
            {
                // no name was specified
                if (String.IsNullOrWhiteSpace(Name))
                {
                    // if the netbios name was specified, lookup the full name
                    if (String.IsNullOrWhiteSpace(NetBiosName))
                    {
                        // otherwise, find the default domain we are attached to
                        currentDomain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                        // GetCurrentDomain throws when no domain context exists, and the
                        // constructor records that in CallResult.
                        Name = currentDomain.Name;
                    }
                    else
                    {
                        Name = GetDomainNameForNetbios(NetBiosName);
                    }
                }
                // a name was specified, but it's the netbios version
                else if (!Name.Contains("."))
                {
                    Name = GetDomainNameForNetbios(Name);
                }
                // calculate the NetBios name
                NetBiosName = GetNetbiosNameForDomain(Name);
            }
            finally
            {
                // Only the GetCurrentDomain branch creates a Domain object, so only that path has
                // something to dispose.
                if (currentDomain != null)
                {
                    currentDomain.Dispose();
                }
            }
        }

        #endregion

        #region Error Codes

        /// <summary>
        /// Result codes written into CallResult.ResultCode by ValidateCredentials. These are public
        /// mutable statics, so other code can change them.
        /// </summary>
        public static int VALIDATE_CREDENTIALS_USER_DOESNT_EXIST = 50004;
        public static int VALIDATE_CREDENTIALS_ACCOUNT_LOCKED_OUT = 50011;
        public static int VALIDATE_CREDENTIALS_CREDENTIALS_INVALID = 50008;
        public static int VALIDATE_CREDENTIALS_SYSTEM_ERROR = 50012;

        /// <summary>
        /// Shared by all instances and both lookup directions, and case-insensitive. Entries are
        /// never removed, so a renamed domain keeps its old mapping for the life of the process.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, string> NetBiosAndDomainNameCache = new System.Collections.Concurrent.ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Methods: Public

        /// <summary>
        /// Get the PrincipalContext needed to get or create a UserPrincipal or GroupPrincipal
        /// object in this domain.
        /// </summary>
        /// <param name="organizationalUnitDN">The full distinguishedname of the OU to which this PrincipalContext refers.</param>
        /// <returns></returns>
        private PrincipalContext GetPrincipalContext(string organizationalUnitDN)
        {
            PrincipalContext context = null;
            // Explicit credentials are used only when UserId is set and the password is non-empty.
            // Otherwise the context runs as the calling process's identity.
            if (!String.IsNullOrWhiteSpace(Name) && !String.IsNullOrWhiteSpace(UserId) && _password != null && _password.Length > 0)
            {
                context = new PrincipalContext(ContextType.Domain, Name, organizationalUnitDN, UserId, _password);
            }
            else if (!String.IsNullOrWhiteSpace(Name))
            {
                context = new PrincipalContext(ContextType.Domain, Name, organizationalUnitDN);
            }
            else
            {
                // A null server lets PrincipalContext pick the domain of the current security
                // context.
                context = new PrincipalContext(ContextType.Domain, null, organizationalUnitDN);
            }
            return context;
        }

        /// <summary>
        /// Maps OU name to distinguished name. Names are not unique across a subtree, so of OUs
        /// with the same name the last one found is kept.
        /// </summary>
        private IDictionary<string, string> GetOuDictionary()
        {
            IDictionary<string, string> OuDictionary = new Dictionary<string, string>();
            DirectoryContext Context = null;

            // Same credential rule as GetPrincipalContext, so OU listing and principal searches
            // connect under the same identity.
            if (!String.IsNullOrWhiteSpace(Name) && !String.IsNullOrWhiteSpace(UserId) && _password != null && _password.Length > 0)
            {
                Context = new DirectoryContext(DirectoryContextType.Domain, Name, UserId, _password);
            }
            else if (!String.IsNullOrWhiteSpace(Name))
            {
                Context = new DirectoryContext(DirectoryContextType.Domain, Name);
            }
            else
            {
                Context = new DirectoryContext(DirectoryContextType.Domain);
            }

            using (var directoryDomain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(Context))
            {
                // This DirectoryEntry is not in a using block and is not disposed here.
                var directoryEntry = directoryDomain.GetDirectoryEntry();
                using (var directorySearcher = new DirectorySearcher(directoryEntry,
                 "(objectCategory=organizationalUnit)",
                 null,
                 SearchScope.Subtree))
                {
                    // The SearchResultCollection holds unmanaged resources, so the using block is
                    // needed to release them.
                    using (var searchResults = directorySearcher.FindAll())
                    {
                        // Iterate over array of search results
                        foreach (SearchResult searchResult in searchResults)
                        {
                            // Return desired property values
                            OuDictionary[searchResult.Properties["name"][0].ToString()] = searchResult.Properties["distinguishedname"][0].ToString();
                        }
                    }
                }
            }
            return OuDictionary;
        }

        /// <summary>
        /// Return a list of OU's from this domain.
        /// </summary>
        /// <returns></returns>
        public OrganizationalUnit[] GetOrganizationalUnits()
        {
            // Any failure yields an empty array with the exception in CallResult, never a partial
            // list.
            InitCallResult();
            List<OrganizationalUnit> ousfound = new List<OrganizationalUnit>();
            try
            {

                var OuDict = GetOuDictionary();
                foreach (var OuItem in OuDict)
                {
                    var ou = new OrganizationalUnit();
                    ou.Name = OuItem.Key;
                    ou.DistinguishedName = OuItem.Value;
                    ousfound.Add(ou);
                }

            }
            catch (Exception e)
            {
                _callResult = new CallResult(e);
            }
            return ousfound.ToArray();
        }

        /// <summary>
        /// Get the list of all Group's in the current Domain.  Optionally, include the Users
        /// in each of those Groups.
        /// </summary>
        /// <param name="includeUsers">True to include the Users in the Group, false(default) otherwise</param>
        /// <returns>Array of Groups in this domain</returns>
        public Group[] GetGroups(bool includeUsers = false, string organizationalUnit = null)
        {
            PrincipalContext context = null;
            List<Group> groupList = new List<Group>();
            GroupPrincipal group = null;
            PrincipalSearcher search = null;
            PrincipalSearchResult<Principal> results = null;

            try
            {
                string DistinguishedName = null;
                if (!string.IsNullOrWhiteSpace(organizationalUnit))
                {
                    var OuDict = GetOuDictionary();
                    // TryGetValue sets the out value to null on a miss anyway. The explicit reset
                    // makes that fallback obvious.
                    if (!OuDict.TryGetValue(organizationalUnit, out DistinguishedName))
                    {
                        DistinguishedName = null;
                    }
                }

                context = GetPrincipalContext(DistinguishedName);
                // An empty GroupPrincipal acts as the query-by-example filter, so every group
                // under the context is matched.
                group = new GroupPrincipal(context);

                search = new PrincipalSearcher(group);
                results = search.FindAll();
                foreach (Principal result in results)
                {
                    // The searcher can return other Principal types, so anything that is not a
                    // group is skipped.
                    if (result is GroupPrincipal)
                    {
                        // we cast it below so this is ok
                        groupList.Add(new Group(this, result as GroupPrincipal, includeUsers));
                    }
                }
            }
            finally
            {
                // Enumerating results again yields fresh principal objects for disposal. Each
                // Group is built during the first loop, before anything is disposed.
                if (results != null)
                {
                    foreach (Principal item in results)
                    {
                        if (item != null)
                        {
                            item.Dispose();
                        }
                    }

                    results.Dispose();
                }

                if (search != null)
                {
                    search.Dispose();
                }

                if (group != null)
                {
                    group.Dispose();
                }

                if (context != null)
                {
                    context.Dispose();
                }
            }

            return groupList.ToArray();

        }

        /// <summary>
        /// Validate (verify) a given set of credentials against this domain.
        /// </summary>
        /// <param name="userId">Valid User Id for this domain.</param>
        /// <param name="password">Valid password for this domain.</param>
        /// <returns>True if the credentials are valid, false otherwise.  If false,
        /// use the CallResult property to get the failure condition.</returns>
        public bool ValidateCredentials(string userId, string password)
        {
            // Exactly one of the VALIDATE_CREDENTIALS_* codes is set on every false return. On
            // success ReturnDataValue holds a User.
            InitCallResult();
            PrincipalContext context = null;
            bool validated = false;
            UserPrincipal user = null;

            try
            {
                context = GetPrincipalContext(null);

                // find the user account
                user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userId);
                if (user != null)
                {
                    if (!user.IsAccountLockedOut())
                    {
                        // if we authenticate, good to go otherwise we return false.
                        if (context.ValidateCredentials(userId, password, ContextOptions.Negotiate))
                        {
                            _callResult.ReturnDataValue = new User(user);
                            validated = true;
                        }
                        else
                        {
                            // invalid password
                            _callResult.ResultCode = VALIDATE_CREDENTIALS_CREDENTIALS_INVALID;
                        }
                    }
                    else
                    {
                        _callResult.ResultCode = VALIDATE_CREDENTIALS_ACCOUNT_LOCKED_OUT;
                    }
                }
                else
                {
                    _callResult.ResultCode = VALIDATE_CREDENTIALS_USER_DOESNT_EXIST;
                }
            }
            catch (Exception e)
            {
                // Here the exception is folded into the system-error code with its message, rather
                // than replacing the whole CallResult as elsewhere.
                _callResult.ResultCode = VALIDATE_CREDENTIALS_SYSTEM_ERROR;
                _callResult.NativeText = e.Message;
            }
            finally
            {
                if (user != null)
                {
                    user.Dispose();
                }

                if (context != null)
                {
                    context.Dispose();
                }
            }

            return validated;
        }

        /// <summary>
        /// Test a connection string and username/password combination.
        /// Username and password may be empty or NULL.
        /// </summary>
        /// <param name="connectionString">LDAP string</param>
        /// <param name="username">Optional username</param>
        /// <param name="password">Optional password</param>
        /// <returns>call result</returns>
        public static CallResult TestConnectionString(string connectionString, string username, string password)
        {
            // Code 0 means the connection and credentials worked. 2099 means no native object came
            // back, and 2162 carries the exception message.
            CallResult cr = new CallResult(0);
            DirectoryEntry entry = null;
            try
            {
                // create the directory entry with the specified
                // credentials.
                if (String.IsNullOrWhiteSpace(username) && String.IsNullOrWhiteSpace(password))
                {
                    entry = new DirectoryEntry(connectionString);
                }
                else
                {
                    entry = new DirectoryEntry(connectionString, username, password);
                }
                // if we couldn't get anything, fail.
                if (entry == null || entry.NativeObject == null)
                {
                    cr.Code = BelraRioErrorCode.NotFound;
                    cr.NativeText = "Unable to locate user store.";
                    return cr;
                }
            }
            catch (System.Exception e)
            {
                cr.Code = 2162;
                cr.NativeText = e.Message;
                return cr;
            }
            finally
            {
                if (entry != null)
                {
                    entry.Dispose();
                }
            }
            return cr;
        }
        #endregion

        #region Methods: Static

        /// <summary>
        /// Get the domain name that corresponds to a netbiosName
        /// </summary>
        /// <param name="netbiosName">Netbios domain name.</param>
        /// <returns>Domain name for the specified Netbios domain.</returns>
        public static string GetDomainNameForNetbios(string netbiosName)
        {
            // DS_IS_FLAT_NAME states the input is NetBIOS, and DS_RETURN_DNS_NAME asks for
            // DomainName in DNS form.
            return LookupName(netbiosName, DSGETDCNAME_FLAGS.DS_IS_FLAT_NAME | DSGETDCNAME_FLAGS.DS_RETURN_DNS_NAME);
        }


        /// <summary>
        /// Returns the Netbios domain name for a given Domain name in DNS form.
        /// </summary>
        /// <param name="dns">Full DNS form of domain name.</param>
        /// <returns>Netbios version of domain name.</returns>
        public static string GetNetbiosNameForDomain(string dns)
        {
            // The inverse of GetDomainNameForNetbios, and it shares the same cache, keyed by the
            // input name.
            return LookupName(dns, DSGETDCNAME_FLAGS.DS_IS_DNS_NAME | DSGETDCNAME_FLAGS.DS_RETURN_FLAT_NAME);
        }

        /// <summary>
        /// Return the Domain object for the current domain context - ie, the
        /// domain of the currently logged on user, or, if no user is logged on, the
        /// domain to which this computer belongs.
        /// </summary>
        /// <returns>Domain for the current context, or null if none.</returns>
        private static System.DirectoryServices.ActiveDirectory.Domain GetCurrentUserOrMachineDomain()
        {
            System.DirectoryServices.ActiveDirectory.Domain ad = null;

            // if we're part of a domain
            if (IsInDomain())
            {
                // get the domain
                try
                {
                    // Throws when the process runs under an identity that has no domain, such as a
                    // local account. That case falls through to the machine domain below.
                    ad = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException)
                {
                    // no logged on user
                    ad = null;
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                {
                    // no logged in user
                    ad = null;
                }

                // if we didn't get the active domain, get the machine domain
                if (ad == null)
                {
                    try
                    {
                        // GetComputerDomain can also throw types other than the one caught here,
                        // and those propagate to the caller.
                        ad = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                    }
                    catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                    {
                        ad = null;
                    }
                }
            }

            return ad;
        }

        #endregion

        #region Properties

        public CallResult CallResult
        {
            get
            {
                return _callResult;
            }
        }

        private void InitCallResult()
        {
            _callResult = new CallResult(0);
        }

        /// <summary>
        /// Get the name of the current domain server by querying the ADFS of the current user account.
        /// If no user account is logged on, query the ADFS of the current domain of the local machine.
        /// In either case if the machine isn't part of any domains, return empty string.
        /// </summary>
        public static string CurrentDomainServerName
        {
            get
            {
                string serverName = "";
                System.DirectoryServices.ActiveDirectory.Domain ad = null;

                try
                {
                    ad = GetCurrentUserOrMachineDomain();

                    // The first listed domain controller is used. The order is whatever the
                    // collection returns, so this need not be the same server each time.
                    if (ad != null && ad.DomainControllers.Count > 0)
                    {
                        serverName = ad.DomainControllers[0].ToString();
                    }
                }
                finally
                {
                    if (ad != null)
                    {
                        ad.Dispose();
                    }
                }

                return serverName;
            }
        }

        /// <summary>
        /// Get the name of the current domain by querying the ADFS of the current user account.
        /// If no user account is logged on, query the ADFS of the current domain of the local machine.
        /// In either case if the machine isn't part of any domains, return empty string.
        /// </summary>
        public static string CurrentDomainName
        {
            get
            {
                string domainName = "";
                System.DirectoryServices.ActiveDirectory.Domain ad = null;

                try
                {
                    ad = GetCurrentUserOrMachineDomain();

                    if (ad != null)
                    {
                        domainName = ad.Name;
                    }
                }
                finally
                {
                    if (ad != null)
                    {
                        ad.Dispose();
                    }
                }

                return domainName;
            }
        }

        #endregion

        #region property: Name

        /// <summary>
        /// Name of Active Directory
        /// </summary>
        public string Name { get; set; }

        #endregion

        #region property: UserId

        /// <summary>
        /// User Id to use to access Active Directory connection.
        /// </summary>
        public string UserId { get; set; }

        #endregion

        #region property: NetBiosName

        /// <summary>
        /// Netbios version of the domain name.  For example, "EXAMPLE".
        /// </summary>
        public string NetBiosName { get; set; }

        #endregion

        #region property: Password

        /// <summary>
        /// Password to use to access Active Directory connection.
        /// Setter only.  This will never disclose the password for security reasons.
        /// </summary>
        public string Password
        {
            set
            {
                _password = value;
            }
        }

        #endregion

        #region Internal Helpers

        /// <summary>
        /// private worker function for the two domain conversion functions.
        /// </summary>
        /// <param name="name">name of the domain (netbios or dns).</param>
        /// <param name="flags">indicates the type of name being submitted.</param>
        /// <returns>The name of the domain as known by Active Directory.</returns>
        private static string LookupName(string name, DSGETDCNAME_FLAGS flags)
        {
            // try to get the name from our cache first
            string cachedname = "";
            // The unlocked read avoids the lock on cache hits, which the concurrent dictionary
            // allows during a write. The entry is checked again under the lock, because another
            // thread may have added it in between.
            if (NetBiosAndDomainNameCache.TryGetValue(name, out cachedname))
            {
                return cachedname;
            }

            lock (NetBiosAndDomainNameCache)
            {
                // not in our cache - try to locate the domain controller
                IntPtr buffer = IntPtr.Zero;
                cachedname = "";
                if (NetBiosAndDomainNameCache.TryGetValue(name, out cachedname))
                {
                    return cachedname;
                }
                try
                {
                    // A null computer name makes the locator run on the local machine. On success
                    // the buffer must be freed in finally, even after a throw.
                    int result = DsGetDcName(null, name, IntPtr.Zero, null, flags, out buffer);
                    if (result == ERROR_SUCCESS)
                    {
                        // The struct layout must match DOMAIN_CONTROLLER_INFO field for field. The
                        // strings are copied out here, before the buffer is freed.
                        DomainControllerInfo myadinfo = (DomainControllerInfo)Marshal.PtrToStructure
                            (buffer, typeof(DomainControllerInfo));

                        NetBiosAndDomainNameCache.TryAdd(name, myadinfo.DomainName);
                        return myadinfo.DomainName;
                    }
                    // Failures are not cached, so every later call retries the locator. The code
                    // is shown as 8 hex digits, for example 0x0000054B.
                    throw new ActiveDirectoryOperationException(result == ERROR_NO_SUCH_DOMAIN ?
                        "Current security context is not associated with an Active Directory domain or forest." :
                        String.Format("Error contacting Active Directory.  0x{0}", result.ToString("X8")));
                }
                finally
                {
                    // free the resources - always!
                    if (buffer != IntPtr.Zero)
                    {
                        NetApiBufferFree(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Values mirror the Windows DsGetDcName flags and must not be renumbered. Only the
        /// name-format flags are used here.
        /// </summary>
        [Flags]
        private enum DSGETDCNAME_FLAGS : uint
        {
            DS_FORCE_REDISCOVERY = 0x00000001,
            DS_DIRECTORY_SERVICE_REQUIRED = 0x00000010,
            DS_DIRECTORY_SERVICE_PREFERRED = 0x00000020,
            DS_GC_SERVER_REQUIRED = 0x00000040,
            DS_PDC_REQUIRED = 0x00000080,
            DS_BACKGROUND_ONLY = 0x00000100,
            DS_IP_REQUIRED = 0x00000200,
            DS_KDC_REQUIRED = 0x00000400,
            DS_TIMESERV_REQUIRED = 0x00000800,
            DS_WRITABLE_REQUIRED = 0x00001000,
            DS_GOOD_TIMESERV_PREFERRED = 0x00002000,
            DS_AVOID_SELF = 0x00004000,
            DS_ONLY_LDAP_NEEDED = 0x00008000,
            DS_IS_FLAT_NAME = 0x00010000,
            DS_IS_DNS_NAME = 0x00020000,
            DS_RETURN_DNS_NAME = 0x40000000,
            DS_RETURN_FLAT_NAME = 0x80000000,
        }

        /// <summary>
        /// Sequential Unicode layout is required for PtrToStructure to read the native structure
        /// correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DomainControllerInfo
        {
            public string DomainControllerName;
            public string DomainControllerAddress;
            public Int32 DomainControllerAddressType;
            public Guid DomainGuid;
            public string DomainName;
            public string DnsForestName;
            public Int32 Flags;
            public string DcSiteName;
            public string ClientSiteName;
        }

        /// <summary>
        /// Indicates the join status of the computer
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Determine whether or not the current machine account
        /// is a member of an Active Directory Domain using unmanaged code.
        /// </summary>
        /// <returns>True if it is a member of AD, false otherwise.</returns>
        internal static bool IsInDomain()
        {
            // hold a "return" value
            bool rval = false;

            // hold the status information from the network join request
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;

            // buffer for Net Info -- unused in this case
            IntPtr mybuffer = IntPtr.Zero;

            // make the actual API call
            int returncode = NetGetJoinInformation(null, out mybuffer, out status);

            // dispose of the net information structure - always, since
            // we don't really need it.
            if (mybuffer != IntPtr.Zero)
            {
                // The domain or workgroup name buffer is freed straight away, because only the
                // status is used.
                NetApiBufferFree(mybuffer);
            }

            // if we succeeded, and the status indicates we're joined to a domain
            // return true.  Otherwise, "RVAL" is false.
            if (returncode == ERROR_SUCCESS && status == NetJoinStatus.NetSetupDomainName)
            {
                rval = true;
            }
            return rval;
        }

        #endregion
    }
    #endregion
}
