/*
 * Turns directory principals into plain snapshots and string forms that can be passed around
 * without a live directory connection. A User is filled in one of two ways: from a UserPrincipal,
 * copying its attributes and expanding its groups into DOMAIN\group lines, or from "name|account"
 * text. FromUsername and GetUserRoles open a PrincipalContext, look a user up by SAM account name,
 * and dispose the principal objects they opened before returning. The constructor and GetUserRoles
 * both turn a DC= path into a dotted DNS name through one shared thread-safe cache. That name then
 * goes to Domain.GetNetbiosNameForDomain to get the group prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text.RegularExpressions;

using System.Reflection;

namespace WindowsServices.ActiveDirectory
{
    public class OrganizationalUnit
    {
        /// <summary>
        /// Represents "Name" of Organizational Unit
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Distinguished Name of Organizational Unit
        /// </summary>
        public string DistinguishedName { get; set; }
    }

    /// <summary>
    /// Represents an Active Directory user. 
    /// </summary>
    public class User
    {
        #region Fields
        /// <summary>
        /// Fields are assigned only in the constructors and never afterwards, so a User is a
        /// point-in-time copy; the text constructor leaves all but two at their defaults.
        /// </summary>
        private string name;
        private string description;
        private string distinguishedName;
        private string sid;
        private DateTime? accountExpirationDate;
        private DateTime? accountLockoutTime;
        private int badLogonCount;
        private bool delegationPermitted;
        private string displayName;
        private string emailAddress;
        private string employeeId;
        private bool? enabled;
        private string givenName;
        private string homeDirectory;
        private string homeDrive;
        private DateTime? lastBadPasswordAttempt;
        private DateTime? lastLogon;
        private DateTime? lastPasswordSet;
        private string middleName;
        private bool passwordNeverExpires;
        private bool passwordNotRequired;
        private string samAccountName;
        private string scriptPath;
        private bool smartcardLogonRequired;
        private string surname;
        private bool userCannotChangePassword;
        private string userPrincipalName;
        private string voiceTelephoneNumber;
        /// <summary>
        /// The object GUID as 32 hex digits without hyphens (format "N"), or an empty string when
        /// the principal has none.
        /// </summary>
        private string guid;
        /// <summary>
        /// One NETBIOS\group entry per line, separated by CRLF; empty when the user has no groups,
        /// and null for a User built from text.
        /// </summary>
        private string roles;
        #endregion

        #region Properties
        public string Name
        {
            get { return this.name; }
        }
        public string Description
        {
            get { return this.description; }
        }
        public string DistinguishedName
        {
            get { return this.distinguishedName; }
        }
        public string Sid
        {
            get { return this.sid; }
        }
        public DateTime? AccountExpirationDate
        {
            get { return this.accountExpirationDate; }
        }
        public Nullable<DateTime> AccountLockoutTime
        {
            get { return this.accountLockoutTime; }
        }
        public int BadLogonCount
        {
            get { return this.badLogonCount; }
        }
        public bool DelegationPermitted
        {
            get { return this.delegationPermitted; }
        }
        public string DisplayName
        {
            get { return this.displayName; }
        }
        public string EmailAddress
        {
            get { return this.emailAddress; }
        }
        public string EmployeeId
        {
            get { return this.employeeId; }
        }
        public bool? Enabled
        {
            get { return this.enabled; }
        }
        public string GivenName
        {
            get { return this.givenName; }
        }
        public string HomeDirectory
        {
            get { return this.homeDirectory; }
        }
        public string HomeDrive
        {
            get { return this.homeDrive; }
        }
        public DateTime? LastBadPasswordAttempt
        {
            get { return this.lastBadPasswordAttempt; }
        }
        public DateTime? LastLogon
        {
            get { return this.lastLogon; }
        }
        public DateTime? LastPasswordSet
        {
            get { return this.lastPasswordSet; }
        }
        public string MiddleName
        {
            get { return this.middleName; }
        }
        public bool PasswordNeverExpires
        {
            get { return this.passwordNeverExpires; }
        }
        public bool PasswordNotRequired
        {
            get { return this.passwordNotRequired; }
        }
        public string SamAccountName
        {
            get { return this.samAccountName; }
        }
        public string ScriptPath
        {
            get { return this.scriptPath; }
        }
        public bool SmartcardLogonRequired
        {
            get { return this.smartcardLogonRequired; }
        }
        public string Surname
        {
            get { return this.surname; }
        }
        public bool UserCannotChangePassword
        {
            get { return this.userCannotChangePassword; }
        }
        public string UserPrincipalName
        {
            get { return this.userPrincipalName; }
        }
        public string VoiceTelephoneNumber
        {
            get { return this.voiceTelephoneNumber; }
        }
        public string Guid
        {
            get { return this.guid; }
        }
        public string Roles
        {
            get { return this.roles; }
        }

        #endregion

        #region Static Helpers
        /// <summary>
        /// Backslashes must be doubled first; done later, the step would also double the backslash
        /// just written before n or t. Example: a real tab between a and b becomes a, backslash, t,
        /// b.
        /// </summary>
        public static string EncodeMeaningfullWhitespace(string value)
        {
            if (value == null)
            {
                return value;
            }

            value = value.Replace("\\", "\\\\");
            value = value.Replace("\n", "\\n");
            return value.Replace("\t", "\\t");
        }
        /// <summary>
        /// Replaces double backslashes first, then \t, then \n; the text constructor runs it on
        /// each trimmed part.
        /// </summary>
        public static string DecodeMeaningfullWhitespace(string value)
        {
            if (value == null)
            {
                return value;
            }

            value = value.Replace("\\\\", "\\");
            value = value.Replace("\\t", "\t");
            return value.Replace("\\n", "\n");
        }
        #endregion

        /// <summary>
        /// Emits the reflected public property values joined by tabs, in the order GetProperties
        /// returns them, each in its own column; a null property leaves its column empty.
        /// </summary>
        public override string ToString()
        {
            Type t = this.GetType();
            PropertyInfo[] infos = t.GetProperties();

            // One slot for each property; string.Join writes a null slot as an empty column.
            string[] values = new string[infos.Length];

            int index = 0;
            foreach (PropertyInfo info in infos)
            {
                object value = info.GetValue(this, null);

                if (value != null)
                {
                    // quote meaningfull whitespaces, in every value, so that a tab or a line
                    // break in one (such as the roles' line breaks) stays inside its column
                    values[index] = EncodeMeaningfullWhitespace(value.ToString());
                }
                // The index advances for null values too, so each slot stays aligned with its
                // PropertyInfo and a missing value still occupies a column.
                index++;
            }

            return string.Join("\t", values);
        }
        #region Constructor

        /// <summary>
        /// Copies every attribute while the principal is still open; the caller keeps ownership of
        /// user. Nothing here catches exceptions, so a failure in GetGroups or the domain lookup
        /// propagates and no User is produced.
        /// </summary>
        public User(UserPrincipal user)
        {
            this.name = user.Name;
            this.description = user.Description;
            this.distinguishedName = user.DistinguishedName;
            // Stored in the SID's string form, the S-1-... notation.
            this.sid = user.Sid.ToString();
            this.accountExpirationDate = user.AccountExpirationDate;
            this.accountLockoutTime = user.AccountLockoutTime;
            this.badLogonCount = user.BadLogonCount;
            this.delegationPermitted = user.DelegationPermitted;
            this.displayName = user.DisplayName;
            this.emailAddress = user.EmailAddress;
            this.employeeId = user.EmployeeId;
            this.enabled = user.Enabled;
            this.givenName = user.GivenName;
            this.homeDirectory = user.HomeDirectory;
            this.homeDrive = user.HomeDrive;
            this.lastBadPasswordAttempt = user.LastBadPasswordAttempt;
            this.lastLogon = user.LastLogon;
            this.lastPasswordSet = user.LastPasswordSet;
            this.middleName = user.MiddleName;
            this.passwordNeverExpires = user.PasswordNeverExpires;
            this.passwordNotRequired = user.PasswordNotRequired;
            this.samAccountName = user.SamAccountName;
            this.scriptPath = user.ScriptPath;
            this.smartcardLogonRequired = user.SmartcardLogonRequired;
            this.surname = user.Surname;
            this.userCannotChangePassword = user.UserCannotChangePassword;
            this.userPrincipalName = user.UserPrincipalName;
            this.voiceTelephoneNumber = user.VoiceTelephoneNumber;
            this.guid = user.Guid.HasValue ? user.Guid.Value.ToString("N") : ""; ;
            roles = "";
            // The DNS name comes from the DC= parts of the user's own distinguished name, e.g.
            // CN=User1,OU=Staff,DC=corp,DC=local gives corp.local.
            String netBiosName = Domain.GetNetbiosNameForDomain(GetDnsFromLdapPath(user.DistinguishedName));

            PrincipalSearchResult<Principal> groups = null;
            try
            {
                groups = user.GetGroups();
                // With prefix CORP and groups Domain Users and Sales, roles becomes CORP\Domain
                // Users, CRLF, CORP\Sales.
                roles = string.Join("\r\n", groups.Select(group => string.Format(@"{0}\{1}", netBiosName, group.SamAccountName)).ToArray());
            }
            finally
            {
                // Disposes each group principal and then the search result whether or not the join
                // succeeded; if GetGroups itself threw, groups is still null and nothing is
                // disposed.
                if (groups != null)
                {
                    foreach (var g in groups)
                    {
                        if (g != null) g.Dispose();
                    }
                    groups.Dispose();
                }
            }
        }

        /// <summary>
        /// Parses text such as "Sales Team|sales01" into Name "Sales Team" and SamAccountName
        /// "sales01". Each part is trimmed, then unescaped. Parts after the second are ignored. A
        /// null argument throws from Split.
        /// </summary>
        public User(string name)
        {
            string[] values = name.Split('|');

            if (values != null && values.Length > 0)
            {
                this.name = DecodeMeaningfullWhitespace(values[0].Trim());
                if (values.Length > 1)
                {
                    this.samAccountName = DecodeMeaningfullWhitespace(values[1].Trim());
                }
            }
        }
        #endregion

        #region DomainReferences
        /// <summary>
        /// Captures each DC= value up to the next comma; with default options the match is
        /// case-sensitive.
        /// </summary>
        static Regex domainparts = new Regex(@"DC=(?<dc>[^,]+)");
        /// <summary>
        /// Maps a path to its dotted DNS name for all threads; keys compare ignoring case, so paths
        /// differing only in letter case share an entry.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<string, string> domainDns = new System.Collections.Concurrent.ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Joins the DC values with dots: DC=corp,DC=local gives corp.local. A path without DC=
        /// parts yields, and caches, an empty string. A null path throws ArgumentNullException from
        /// the first TryGetValue.
        /// </summary>
        private static string GetDnsFromLdapPath(string ldapPath)
        {
            string ret = "";
            // The first read happens without the lock, which the concurrent dictionary allows while
            // another thread writes to it; the check is repeated under the lock.
            if (domainDns.TryGetValue(ldapPath, out ret))
            {
                return ret;
            }

            // Locking the dictionary itself serializes the build, so two threads that miss the
            // cache together compute and add a path once.
            lock (domainDns)
            {
                // check again incase competing thread alread created.
                if (domainDns.TryGetValue(ldapPath, out ret))
                {
                    return ret;
                }

                ret = "";
                try
                {
                    var matches = domainparts.Matches(ldapPath);
                    List<string> parts = new List<string>();

                    foreach (Match m in matches)
                    {
                        parts.Add(m.Groups["dc"].Value);
                    }

                    ret = string.Join(".", parts);

                    domainDns.TryAdd(ldapPath, ret);
                }
                catch (Exception)
                { }
                // Returns the joined name, or empty if building threw before the join; a path
                // whose build threw is not cached and is tried again next time.
                return ret;
            }
        }
        #endregion

        #region Conversions 
        public static string[] GetUserRoles(string name, string connectionString,
          string username = null, string password = null, string attributeMapUsername = "sAMAccountName")
        {
            string[] roles = null;
            PrincipalContext principalContext = null;
            UserPrincipal u = null;
            PrincipalSearchResult<Principal> groups = null;

            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(connectionString))
            {
                return new string[0];
            }
            try
            {
                UriBuilder b = new UriBuilder(connectionString);

                // Explicit credentials apply only when there is a host, a non-blank user name and
                // a non-empty password. Otherwise the context binds with the process identity, to
                // the host if given or to the default domain.
                if (!string.IsNullOrWhiteSpace(b.Host) && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrEmpty(password))
                {
                    principalContext = new PrincipalContext(ContextType.Domain, b.Host, username, password);
                }
                else if (!string.IsNullOrWhiteSpace(b.Host))
                {
                    principalContext = new PrincipalContext(ContextType.Domain, b.Host);
                }
                else
                {
                    principalContext = new PrincipalContext(ContextType.Domain);
                }

                u = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, name);
                if (u != null)
                {
                    // Unlike the constructor, the prefix comes from the connection string's path
                    // rather than the user's distinguished name.
                    string domain = Domain.GetNetbiosNameForDomain(GetDnsFromLdapPath(b.Path));
                    groups = u.GetGroups();
                    roles = groups.Select(group => string.Format(@"{0}\{1}", domain, group.SamAccountName)).ToArray();
                }

            }
            finally
            {
                // Cleanup runs in reverse order of creation and also after an exception, which
                // then propagates.
                if (groups != null)
                {
                    foreach (var g in groups)
                    {
                        if (g != null) g.Dispose();
                    }
                    groups.Dispose();
                }

                if (u != null) u.Dispose();
                if (principalContext != null) principalContext.Dispose();
            }

            return roles;
        }

        public static User FromUsername(string userName)
        {
            User ret = null;

            if (String.IsNullOrWhiteSpace(userName))
            {
                return null;
            }

            PrincipalContext principalContext = null;
            UserPrincipal userPrincipal = null;

            try
            {
                string [] userParts = userName.Split(new [] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                
                if(userParts.Length == 2)
                {
                    principalContext = new PrincipalContext(ContextType.Domain, userParts[0]);
                    userName = userParts[1];
                }
                else
                {
                    principalContext = new PrincipalContext(ContextType.Domain);
                }

                userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, userName);
                if (userPrincipal != null)
                {
                    // Built before the finally block disposes the principal, because the
                    // constructor still asks it for groups.
                    ret = new User(userPrincipal);
                }

            }
            finally
            {
                if (userPrincipal != null)
                    userPrincipal.Dispose();

                if (principalContext != null)
                    principalContext.Dispose();
            }

            return ret;
        }
        #endregion
    }
}
