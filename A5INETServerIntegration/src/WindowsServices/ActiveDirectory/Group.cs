using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

namespace WindowsServices.ActiveDirectory
{
    /// <summary>
    /// Active Directory wrapper dealing with copying group information so this doesn't need to
    /// be marshalled across application domains.
    /// 
    /// Groups may simply have names specified without any more information.  
    /// </summary>
    public class Group
    {
        // Store properties if this object is user entered data
        string name;
        string description;
        string distinguishedName;
        string sid;
        string displayName;
        string samAccountName;
        User[] users;  // Only populated when users are requested.

        // Public Properties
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

        public string DisplayName
        {
            get { return this.displayName; }
        }

        public string SameAccountName
        {
            get { return this.samAccountName; }
        }

        public User[] Users
        {
            get { return this.users; }
        }

        /// <summary>
        /// Coverts a GroupPrincipal Object into our own type which can be serialized across Application Domains.
        /// </summary>
        /// <param name="includeUsers">Include users in group (including nested.</param>
        public Group(Domain domain, GroupPrincipal group, bool includeUsers = false)
        {
            // The name is stored as NETBIOS\group, and the serialized form expects the same shape.
            this.name = String.Format(@"{0}\{1}", domain.NetBiosName, group.Name);
            this.description = group.Description;
            this.sid = group.Sid.ToString();
            this.distinguishedName = group.DistinguishedName;
            this.displayName = group.DisplayName;
            this.samAccountName = group.SamAccountName;

            List<User> Users = new List<User>();

            // Can be lengthy, so check only when outputting all properties.
            if(includeUsers)
            {
                // Passing true makes GetMembers recurse into nested groups, so users reached
                // through subgroups are included, while the groups themselves are skipped.
                PrincipalSearchResult<Principal> Results = group.GetMembers(true);
                try
                {
                    foreach (Principal CurPrincipal in Results)
                    {
                        // Are you a user, or another group?
                        if (CurPrincipal is UserPrincipal)
                        {
                            Users.Add(new User(CurPrincipal as UserPrincipal));
                        }
                    }
                }
                finally
                {
                    if (Results != null)
                    {
                        // The result set is enumerated a second time to dispose each principal,
                        // which may run the directory query again.
                        foreach (Principal CurPrincipal in Results)
                        {
                            if (CurPrincipal != null)
                                CurPrincipal.Dispose();
                        }
                        Results.Dispose();
                    }
                }
            }
            
            this.users = Users.ToArray();
        }

        /// <summary>
        /// Output the account name in DOMAIN\\USERNAME format by default, or 
        /// any other public properties that are non-empty by changing the
        /// format parameter:
        /// 
        ///  * U - Append a test user named TestUser-{name} using that name as both username and password
        ///  * S - Short format - Name only
        ///  * V - Verbose format - All public properties that have non-empty values across tab separated columns
        /// </summary>
        public override string ToString()
        {
            return this.ToString("S");
        }
        public string ToString(string format)
        {
            string[] data = null;
            int i = 0;

            // Verbose on output will print all instance public properties.
            if (format.Contains("V"))
            {
                Type cur = GetType();
                System.Reflection.PropertyInfo[] properties = cur.GetProperties();
                // data has one slot per property, but only non-null values advance i, so the null
                // slots left at the end still appear as empty tab-separated fields. The string
                // constructor drops empty fields, so a null shifts the later values.
                data = new string[properties.Length];

                foreach (System.Reflection.PropertyInfo Pi in properties)
                {
                    // Get data value
                    Object PropertyData = Pi.GetValue(this, null);

                    // If empty value, don't print
                    if (PropertyData != null)
                    {
                        data[i] = PropertyData.ToString();

                        // The users follow the group's fields after a double tab, one
                        // "name|samAccountName" each, as the string constructor reads them.
                        if (PropertyData is User[])
                            data[i] = "\t" + String.Join("\t", Array.ConvertAll((User[])PropertyData, u => User.EncodeMeaningfullWhitespace(u.Name) + "|" + User.EncodeMeaningfullWhitespace(u.SamAccountName)));

                        // Fully encode some parameters
                        if (String.Compare(Pi.Name, "Name", true) == 0 || String.Compare(Pi.Name, "SameAccountName", true) == 0)
                        {
                            // Name and SamAccountName are encoded so that whitespace in them
                            // survives the tab-separated format.
                            data[i] = User.EncodeMeaningfullWhitespace(data[i]);
                        }

                        i++;
                    }
                }
            }
            else
            {
                data = new string[1];
                data[i++] = User.EncodeMeaningfullWhitespace(this.name);
            }

            // Add a new user "TestUser-{Name}" to list.
            if (format.Contains("U"))
            {
                if (data != null)
                {
                    // Two slots are added and i is advanced once before writing, which leaves an
                    // empty field so the output contains a double tab before the test user.
                    System.Array.Resize<string>(ref data, data.Length + 2);
                    i++;
                    string Value = string.Format("TestUser-{0}", this.name);
                    data[i++] = String.Format("{0}|{1}",
                        User.EncodeMeaningfullWhitespace(Value), User.EncodeMeaningfullWhitespace(Value));
                }
            }
            
            return String.Join("\t", data);
        }

        /// <summary>
        /// Constructor to simply copy the account name in DOMAIN\\USERNAME format 
        /// without group data, or any other properties that are non-empty.  Use with caution, it does not 
        /// get the other properties of the object, only the account name.
        /// 
        /// Will be converted into a group object using its Name property when importing objects after recieving
        /// this data.
        /// </summary>
        public Group(string data)
        {
            if(!String.IsNullOrWhiteSpace(data))
            {
                // A double tab separates the group fields from the user list, matching the empty
                // field left by ToString with "U".
                String[] groupUsers = data.Split(new String[]{"\t\t"}, StringSplitOptions.RemoveEmptyEntries);
                if(groupUsers != null && groupUsers.Length > 0)
                {
                    // Populate the group
                    String[] paramList = groupUsers[0].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // A single field is taken as just the name; more fields are assigned to the
                    // fields behind the read-only properties, which are declared in the same order.
                    if (paramList != null && paramList.Length > 1)
                    {
                        Type cur = this.GetType();
                        System.Reflection.FieldInfo[] properties = cur.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        int i = 0;

                        foreach (System.Reflection.FieldInfo Pi in properties)
                        {
                            // Every property is read by position, so the field count and property
                            // order must match what ToString("V") wrote. The text ends before the
                            // users, which come after the double tab.
                            if (i >= paramList.Length || Pi.FieldType != typeof(string)) break;
                            string Input = paramList[i++];

                            // Fully encode some parameters
                            if (String.Compare(Pi.Name, "Name", true) == 0 || String.Compare(Pi.Name, "samAccountName", true) == 0)
                                Input = User.DecodeMeaningfullWhitespace(Input);

                            Pi.SetValue(this, Input);
                        }
                    }
                    else
                    {
                        this.name = User.DecodeMeaningfullWhitespace(paramList[0]);
                    }

                    // Populate the users in the group.
                    List<User> Users = new List<User>();
                    if (groupUsers.Length > 1 && !String.IsNullOrWhiteSpace(groupUsers[1]))
                    {
                        paramList = groupUsers[1].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (paramList != null)
                        {
                            // Each tab-separated entry after the double tab becomes one User,
                            // parsed by User's string constructor.
                            foreach (string UserData in paramList)
                                Users.Add(new User(UserData));
                        }
                    }
                    this.users = Users.ToArray();
                }
            }
        }
    }
}
