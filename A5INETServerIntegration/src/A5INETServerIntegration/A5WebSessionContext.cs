using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using WelsaRex;

namespace A5INETServerIntegration
{
    /// <summary>
    /// A dynamic object representing the cookies collection.
    /// </summary>
    internal class CookieCollection : DynamicObject
    {
        /// <summary>
        /// The HTTP cookie collection.
        /// </summary>
        private HttpCookieCollection httpCookieCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CookieCollection"/> class.
        /// </summary>
        /// <param name="cookieCollection">The cookie collection.</param>
        public CookieCollection(HttpCookieCollection cookieCollection)
        {
            // A null collection is replaced with an empty one so every member below can use the
            // field without null checks; writes then go to that detached collection, not to any
            // request or response.
            httpCookieCollection = cookieCollection ?? new HttpCookieCollection();
        }

        /// <summary>
        /// Returns true if a given cookie exists.
        /// </summary>
        /// <param name="CookieName">The cookie name/key.</param>
        /// <returns>True if the specified cookie exists</returns>
        public bool Contains(string CookieName)
        {
            // Matching here ignores case, unlike TryGetMember, which matches cookie names exactly
            // through Array.IndexOf.
            return httpCookieCollection.AllKeys.Contains(CookieName, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns a cookie with the specified name or allocate a new one if not created already.
        /// </summary>
        /// <param name="CookieName">The cookie name.</param>
        /// <returns>An HttpCookie object representing the specified cookie</returns>
        public HttpCookie Get(string CookieName)
        {
            // HttpCookieCollection.Get is called directly, so whether a missing name yields null
            // or a new cookie depends on that collection's own behaviour, not on this wrapper.
            return httpCookieCollection.Get(CookieName);
        }

        /// <summary>
        /// Returns the names of the properties and cookies available as dynamic members.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Collection properties are listed first, so a cookie whose name equals a property
            // name (for example "Count") is reported only once, as the property.
            PropertyInfo[] propertyInfos = httpCookieCollection.GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            List<string> dynamicMemberNames = new List<string>();
            foreach (PropertyInfo propertyInfo in propertyInfos)
                dynamicMemberNames.Add(propertyInfo.Name);
            // Cookie names are added after the properties and only when not already present; the
            // comparison is case-sensitive, so "count" would still be listed beside "Count".
            foreach (string name in httpCookieCollection.AllKeys)
                if (!dynamicMemberNames.Contains(name)) dynamicMemberNames.Add(name);
            return dynamicMemberNames;
        }

        /// <summary>
        /// Provides the implementation for operations that get member values.
        /// </summary>
        /// <param name="binder">Provides information about the object that called the dynamic operation.</param>
        /// <param name="result">The result of the get operation.</param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Properties win over cookies: a cookie named like a collection property, even in
            // different case because of IgnoreCase, can't be read as a member and must be read
            // through Get instead.
            PropertyInfo propertyInfo = httpCookieCollection.GetType().GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (propertyInfo != null)
            {
                result = propertyInfo.GetValue(httpCookieCollection, null);
                return true;
            }
            // Cookie lookup is case-sensitive here, so a script asking for "sessionid" won't find
            // a cookie stored as "SessionID".
            if (Array.IndexOf(httpCookieCollection.AllKeys, binder.Name) >= 0)
            {
                result = httpCookieCollection[binder.Name];
                return true;
            }
            // Returning false makes the dynamic binder raise its usual missing-member error
            // instead of yielding null.
            result = null;
            return false;
        }

        /// <summary>
        /// Provides the implementation for operations that set member values.
        /// </summary>
        /// <param name="binder">Provides information about the object that called the dynamic operation.</param>
        /// <param name="value">The value to set to the member.</param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Assignment always adds a cookie; it never sets a property of the collection, even
            // when the member name matches one.
            HttpCookie newCookie;
            if (value is HttpCookie)
            {
                // A ready HttpCookie is added under its own Name, so the member name used in the
                // assignment is ignored in this case.
                newCookie = (HttpCookie)value;
            }
            else
            {
                // Any other value is stored as its ToString text; a null value throws here,
                // because null is not an HttpCookie and has no ToString.
                newCookie = new HttpCookie(binder.Name, value.ToString());
            }
            // Add can append a second cookie of the same name instead of replacing the first, so
            // repeated assignments may leave duplicates.
            httpCookieCollection.Add(newCookie);
            return true;
        }

        /// <summary>
        /// Provides the implementation for operations that invoke a member.
        /// </summary>
        /// <param name="binder">Provides information about the dynamic operation.</param>
        /// <param name="args">The arguments to the call.</param>
        /// <param name="result">The result of the get operation.</param>
        /// <returns></returns>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // NonPublic is included, so scripts can reach non-public instance methods of the
            // collection by name.
            BindingFlags invokeBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.NonPublic;
            MethodInfo methodInfo = null;
            object[] invokeArgs = new object[args.Length];
            Type[] invokeArgTypes = new Type[args.Length];
            int i = 0;
            foreach (object arg in args)
            {
                // A null argument throws here, since GetType needs an instance; callers can't pass
                // null to invoked methods.
                Type invokeArgType = arg.GetType();
                invokeArgTypes[i] = invokeArgType;
                // Script numbers arrive as double, which would not match the int overloads of
                // Get(int) and GetKey(int). For these two names only, the value becomes int, e.g.
                // 2.0 -> 2 (Convert.ChangeType rounds, so 1.5 -> 2).
                if (invokeArgType == typeof(double) && (string.Compare(binder.Name, "Get", true) == 0 || string.Compare(binder.Name, "GetKey", true) == 0))
                {
                    invokeArgs[i] = Convert.ChangeType(args[i], typeof(int));
                    invokeArgTypes[i] = typeof(int);
                }
                else
                {
                    invokeArgs[i] = arg;
                }
                i++;
            }
            // Overloads are picked by exact argument types; a double passed to any method other
            // than Get or GetKey finds no int overload and the call fails.
            methodInfo = httpCookieCollection.GetType().GetMethod(binder.Name, invokeBindingFlags, null, invokeArgTypes, null);
            if (methodInfo != null)
            {
                result = methodInfo.Invoke(httpCookieCollection, invokeArgs);
                return true;
            }
            // An unmatched name or signature returns false, so the binder reports it as a missing
            // method.
            result = null;
            return false;
        }
    }

    /// <summary>
    /// This class provides capabilities for managing session specific data.
    ///
    /// When running on the web server, an instance of this class is automatically
    /// initialized and made available for use by all documents and report
    /// behaviors via the @WIN variable, i.e. 'int A5_LOGIN(String Username)
    /// { return(@WIN.Login(Username)); }'. Variables stored though this
    /// dynamic object or in the Variables property are exclusive to the
    /// session, do not need to be local to transactions or procedures,
    /// and are persistent across USE/RETURN calls.
    ///
    /// Below are the member properties and functions available.
    ///
    /// <strong>void Abandon()</strong>
    /// Removes everything saved in the session state and drops the cookie
    /// used for session identification. 
    ///
    /// <strong>void Add(string Name, object Value)</strong>
    /// Adds a new item to the session-state collection.
    /// 
    /// <strong>void Clear()</strong>
    /// Removes all values from the session-state collection. This method
    /// provides the same functionality as the <see cref="RemoveAll"/> method.
    /// 
    /// <strong>void Remove(string Name)</strong>
    /// Removes the item with the specified key from the session-state
    /// collection. You must provide a key parameter because the collection
    /// is a key/value pair collection.
    ///
    /// <strong>void RemoveAll()</strong>
    /// Removes all values and objects from the session-state collection.
    ///
    /// <strong>void RemoveAt(int32 Index)</strong>
    /// Removes an item at a specified index from the session-state collection. 
    ///
    /// <strong>int Count { get; }</strong>
    /// Gets the number of items in the session-state collection.
    /// 
    /// <strong>A5INETVariablesProxy Variables { get; }</strong>
    /// Gets a proxy object that encapsulates the session-state collection.
    /// This proxy exposes the same members and functions as the application
    /// context, but is a by-reference call to the session-state context and not
    /// a by-value copy like the normal @WIN object members. The session-state
    /// collection supports key and index-based collection property code, i.e
    /// @WIN.Variables[key] = value, value = @WIN.Variables[key] and
    /// @WIN.Variables[index] = value, value = @WIN.Variables[index].
    /// 
    /// <strong>string SessionId { get; }</strong>
    /// Gets the session identifier for the current session.
    /// 
    /// <strong>http://go.microsoft.com/fwlink/?LinkId=232477</strong>
    /// <strong>HttpCookieMode CookieMode { get; set; }</strong>
    /// Gets or sets a value that indicates whether the session is using
    /// cookies or using a modified URL to track the session.
    /// 
    /// <strong>int Timeout { get; set; }</strong>
    /// Gets and sets the time-out period assigned to the current session.
    /// 
    /// <strong>CallResult CallResult { get; }</strong>
    /// Gets a copy of the last methods call result.
    ///
    /// <strong>DateTime Timestamp { get; }</strong>
    /// Gets the time of the current session. 
    ///
    /// <strong>Boolean DeleteSessionFile(String Key)</strong>
    /// This function will remove the associated session file,
    /// previously saved by calling .SaveFileToSessionFile, .SaveDataAsFile or
    /// .SaveSessionFileToFile.
    /// 
    /// <strong>Boolean FlushSessionFileWrites(int32 TimeOutInMilliseconds)</strong>
    /// Sometimes the asynchronous nature of session file writes
    /// (.SaveDataAsFile, .SaveFileToSessionFile and .SaveSessionFileToFile)
    /// can create run time issues. This separation of non-dependent actions
    /// allows the action to proceed in the background and enables the caller
    /// to use the method again without waiting for it to finish. Checking the
    /// Boolean result will identify if the save finished within the specified
    /// timeout. If not, a result of False will be returned. The timeout can be
    /// used to specify an upper boundary. Calling the function with -1 will
    /// cause it to wait forever and return True when all operations have
    /// finished. 
    /// 
    /// <strong>Boolean GetData(String Key, out Object Value)</strong>
    /// Gets the session state value associated with
    /// the specified key. The Key parameter is a case-insensitive String.
    /// Value is an (output) Object and is set to null if the value was not
    /// found. Retrieving the Value object by name from the session-state
    /// collection is handled by .GetData(). To retrieve Untyped objects, cast
    /// them to the appropriate type using untyped-to-type conversion.
    /// To avoid quirks in some programming languages, make sure that the
    /// cast operations are explicitly listed in your programming code.
    /// 
    /// <strong>Boolean GetDataFromFile(String Key, Byte[] Value, Boolean Remove = False)</strong>
    /// Gets the data associated with the specified
    /// key. The Key parameter is a case-insensitive String. Value is modified
    /// to the bytes of the data saved in a previous call to
    /// .SaveDataAsFile/.SaveFileToSessionFile. Setting the Remove parameter to
    /// True will cause the data file to be permanently removed after it is
    /// first accessed. 
    /// 
    /// <strong>Boolean SaveData(String Key, Object Value)</strong>
    /// Sets a session-state item value for the specified key. The Key parameter is a
    /// case-insensitive String. Value is an untyped object. Saving an Untyped
    /// object to the session-state collection uses the .SaveData(). To store
    /// an object of a specific type, use typed-to-untyped conversion before
    /// calling .SaveData(), because a cast is not performed implicitly.
    /// 
    /// <strong>Boolean SaveDataAsFile(String Key, Byte[] Value, Boolean RemoveAfterFirstRetrieval = True)</strong>
    /// Saves a session-state item file for the specified
    /// key. The Key parameter is a case-insensitive String. Value is a Byte
    /// array of a text or document file. File saves associated with a key are
    /// handled by .SaveDataAsFile(). Setting the RemoveAfterFirstRetrieval
    /// parameter to False will cause the data file to remain after it is first
    /// accessed getting a session file.
    /// 
    /// <strong>Boolean SaveDataAsFile(String Key, String Value, Boolean RemoveAfterFirstRetrieval = True)</strong>
    /// Saves a session-state item file for the specified
    /// key. The Key parameter is a case-insensitive String. Value is a text or
    /// document file in String format. File saves associated with a key are
    /// handled by .SaveDataAsFile(). Setting the RemoveAfterFirstRetrieval
    /// parameter to False will cause the data file to remain after it is first
    /// accessed getting a session file.
    /// 
    /// <strong>Boolean SaveFileToSessionFile(String SourceFile, String Key, Boolean RemoveAfterFirstRetrieval = True)</strong>
    /// Saves a session-state item file for the specified
    /// key. The SourceFile parameter is the path to a file on your web server.
    /// The Key parameter is a case-insensitive String. File saves
    /// associated with a key are handled by .SaveFileToSessionFile(). Setting
    /// the RemoveAfterFirstRetrieval parameter to False will cause the data
    /// file to remain after it is first accessed getting a session file.
    /// 
    /// <strong>Boolean SaveSessionFileToFile(String Key, String DestinationFile)</strong>
    /// This function will save a
    /// previously uploaded file to your local disk. Note: The DestinationFile
    /// must include the relative or fully qualified local path and file name
    /// to be saved.
    /// </summary>
    public abstract class A5WebSessionContext : DynamicObject, IDisposable
    {
        /// <summary>
        /// The tracked <see cref="DataContainer"/> for session file storage.
        /// </summary>
        protected DataContainer m_SessionFileDataStorage;

        /// <summary>
        /// The last call result "CallResult" value
        /// </summary>
        protected CallResult m_CallResult = new CallResult();

        /// <summary>
        /// The session identifier.
        /// </summary>
        protected string m_Identifier = string.Empty;

        /// <summary>
        /// The timestamp
        /// </summary>
        protected DateTime m_Timestamp = DateTime.Now;

        /// <summary>
        /// The SQL Alpha DAO password
        /// </summary>
        protected string m_SQLPassword = "<Null>";

        /// <summary>
        /// The SQL Alpha DAO username
        /// </summary>
        protected string m_SQLUsername = "<Null>";

        /// <summary>
        /// Connectionstring to the storage service.
        /// </summary>
        protected string m_StorageConnectionString = string.Empty;

        /// <summary>
        /// Passphrase for the DataContainer that protects the stored data.
        /// </summary>
        protected string m_StoragePassphrase = string.Empty;

        /// <summary>
        /// Gets or sets the CookieMode.
        /// </summary>
        public abstract HttpCookieMode CookieMode { get; set; }

        /// <summary>
        /// Gets or sets the session item count.
        /// </summary>
        /// <value>The count.</value>
        public abstract int Count { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session is cookieless.
        /// </summary>
        /// <value><c>true</c> if this session is cookieless; otherwise, <c>false</c>.</value>
        public abstract bool IsCookieless { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session is a new session.
        /// </summary>
        /// <value><c>true</c> if this session is a new session; otherwise, <c>false</c>.</value>
        public abstract bool IsNewSession { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session is read only.
        /// </summary>
        /// <value><c>true</c> if this session is read only; otherwise, <c>false</c>.</value>
        public abstract bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session is synchronized.
        /// </summary>
        /// <value><c>true</c> if this session is synchronized; otherwise, <c>false</c>.</value>
        public abstract bool IsSynchronized { get; set; }

        /// <summary>
        /// Gets or sets session variable keys.
        /// </summary>
        /// <value>The keys.</value>
        public abstract System.Collections.Specialized.NameObjectCollectionBase.KeysCollection Keys { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        public abstract SessionStateMode Mode { get; set; }

        /// <summary>
        /// Gets and sets the time-out period assigned to the current session.
        /// </summary>
        public abstract int Timeout { get; set; }

        /// <summary>
        /// Gets a dynamic object that encloses session variables.
        /// </summary>
        public abstract A5INETVariablesProxy Variables { get; }

        /// <summary>
        /// Abandons the session.
        /// </summary>
        public abstract void Abandon();

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Value">The value.</param>
        public abstract void Add(string Name, object Value);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Subclasses decide what to release; the storage container opened lazily below is held in
        /// m_SessionFileDataStorage.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Gets the last call result.
        /// </summary>
        /// <value>The call result.</value>
        public WelsaRex.CallResult CallResult { get { return m_CallResult; } }

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public string SessionId { get { ClearErrors(); return m_Identifier; } }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get { ClearErrors(); return m_Timestamp; } }

        /// <summary>
        /// Gets a unique data key.
        /// </summary>
        /// <value>The unique data key.</value>
        public string UniqueDataKey { get { ClearErrors(); return "DTA" + Guid.NewGuid().ToString().Replace("-", "").Replace("{", "").Replace("}", ""); } }

        /// <summary>
        /// Deletes the session file implementation.
        /// </summary>
        /// <returns><c>true</c> if [is session file deleted implementation] [the specified key]; otherwise, <c>false</c>.</returns>
        public abstract bool DeleteSessionFileImpl(string Key);

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="Value">The value.</param>
        /// <returns><c>true</c> if [is data received] [the specified key]; otherwise, <c>false</c>.</returns>
        public abstract bool GetData(string Key, out object Value);

        /// <summary>
        /// Gets the bytes of a previously stored data file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <returns><c>true</c> if [is data received] [the specified key]; otherwise, <c>false</c>.</returns>
        public abstract bool GetDataFromFileImpl(ref byte[] Value, string Key, bool Remove = false);

        /// <summary>
        /// Removes the specified session data by name.
        /// </summary>
        /// <param name="Name">The name.</param>
        public abstract void Remove(string Name);

        /// <summary>
        /// Removes all session values.
        /// </summary>
        public abstract void RemoveAll();

        /// <summary>
        /// Removes the session item at the specified index.
        /// </summary>
        /// <param name="Index">The index.</param>
        public abstract void RemoveAt(int Index);

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Reset is an alias for Clear, so subclasses only need to implement Clear.
            Clear();
        }

        /// <summary>
        /// Saves the specified key and value to the session.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="Value">The value.</param>
        /// <returns><c>true</c> if [is data saved] [the specified key and value]; otherwise, <c>false</c>.</returns>
        public abstract bool SaveData(string Key, object Value);

        /// <summary>
        /// Saves a session file.
        /// </summary>
        /// <param name="FileName">The key.</param>
        /// <param name="Value">The value.</param>
        /// <param name="RemoveAfterFirstRetrieval">if set to <c>true</c> [remove after first retrieval].</param>
        /// <returns><c>true</c> if [is data saved as file] [the specified file name]; otherwise, <c>false</c>.</returns>
        public abstract bool SaveDataAsFileImpl(string FileName, byte[] Value, bool RemoveAfterFirstRetrieval = true);

        /// <summary>
        /// Saves a session file from file.
        /// </summary>
        /// <param name="SourceFile">The source file.</param>
        /// <param name="Key">The key.</param>
        /// <returns><c>true</c> if [is data saved as file] [the specified source file]; otherwise, <c>false</c>.</returns>
        public abstract bool SaveFileToSessionFileImpl(string SourceFile, string Key, bool RemoveAfterFirstRetrieval = true);

        /// <summary>
        /// Saves a session file to a file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="DestinationFile">The destination file.</param>
        /// <returns><c>true</c> if [is data saved to file] [the specified key]; otherwise, <c>false</c>.</returns>
        public abstract bool SaveSessionFileToFileImpl(string Key, string DestinationFile);

        /// <summary>
        /// Clears the errors.
        /// </summary>
        protected void ClearErrors()
        {
            // A fresh CallResult is taken as success by the checks below; each public method calls
            // this first so older errors don't leak into the next result.
            m_CallResult = new CallResult();
        }

        /// <summary>
        /// A5WebSessionContext object initialization.
        /// </summary>
        /// <param name="StorageConnectionString">The session file storage connection string.</param>
        /// <param name="StoragePassphrase">The session file storage passphrase.</param>
        protected A5WebSessionContext(string StorageConnectionString = null, string StoragePassphrase = null)
        {
            // Either value may be null; a null or empty connection string makes every session-file
            // method use the *Impl overrides instead of the container.
            this.m_StorageConnectionString = StorageConnectionString;
            this.m_StoragePassphrase = StoragePassphrase;
        }

        /// <summary>
        /// Adds the identifier to session file key.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <returns>System.String.</returns>
        protected string AddIdentifierToSessionFileKey(string Key)
        {
            // Keys are scoped under the session id, e.g. id "abc" and key "docs\a.pdf" give
            // "abc/docs/a.pdf", and "/x" gives "abc/x". Reading SessionId also resets CallResult.
            string sessionFileStorageKey = SessionId;
            // The check runs before backslashes are replaced, so a key starting with "\" gets an
            // extra slash: "\x" becomes "abc//x".
            if (!Key.StartsWith("/")) sessionFileStorageKey += "/";
            sessionFileStorageKey += Key.Replace("\\", "/");
            return sessionFileStorageKey;
        }

        /// <summary>
        /// Flushes the session file writes.
        /// </summary>
        /// <param name="TimeOutInMilliseconds">The time out in milliseconds.</param>
        /// <returns>Boolean value to indicate if the operation has completed within the timeout period.</returns>
        public bool FlushSessionFileWrites(int TimeOutInMilliseconds)
        {
            // With no container yet opened there are no pending writes, so the result is true at
            // once. A timeout of -1 waits until all writes finish.
            ClearErrors();
            if(m_SessionFileDataStorage != null)
            {
                if(!m_SessionFileDataStorage.WaitForAllSetItemCallsToFinish(TimeOutInMilliseconds))
                {
                    // The container's result is copied only on timeout or failure, so the method
                    // returns false with that error.
                    m_CallResult = m_SessionFileDataStorage.CallResult;
                }
            }
            return m_CallResult.Success;
        }

        /// <summary>
        /// Deletes a session file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <returns></returns>
        public bool DeleteSessionFile(string Key)
        {
            ClearErrors();
            // Container mode is chosen only by the connection string; the *Impl fallback is used
            // only when none is set.
            if (!string.IsNullOrEmpty(m_StorageConnectionString))
            {
                // The container is opened once, on first use, and then reused by every
                // session-file method of this instance.
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = DataContainer.Open(ref m_SessionFileDataStorage, m_StorageConnectionString, m_StoragePassphrase);
                }
                // Covers Open reporting success without producing a container, so the call below
                // never gets a null container.
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = new CallResult(new Exception("Unexpected error opening session file storage."));
                }
                if (m_CallResult.Success)
                {
                    if (!m_SessionFileDataStorage.DeleteItem(AddIdentifierToSessionFileKey(Key)))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                }
                // In container mode the result comes only from CallResult; DeleteSessionFileImpl
                // is not called.
                return m_CallResult.Success;
            }
            return DeleteSessionFileImpl(Key);
        }

        /// <summary>
        /// Gets the bytes of a previously stored data file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <returns><c>true</c> if [is data received</returns>
        public bool GetDataFromFile(string Key, ref byte[] Value, bool Remove = false)
        {
            // Both overloads share one body; the key-first form only reorders arguments to match
            // the script-facing signature.
            ClearErrors();
            return GetDataFromFile(ref Value, Key, Remove);
        }

        /// <summary>
        /// Gets data from a session data file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <returns><c>true</c> if [is data received] [the specified key]; otherwise, <c>false</c>.</returns>
        public bool GetDataFromFile(ref byte[] Value, string Key, bool Remove = false)
        {
            ClearErrors();
            if (!string.IsNullOrEmpty(m_StorageConnectionString))
            {
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = DataContainer.Open(ref m_SessionFileDataStorage, m_StorageConnectionString, m_StoragePassphrase);
                }
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = new CallResult(new Exception("Unexpected error opening session file storage."));
                }
                if (m_CallResult.Success)
                {
                    string contentType = string.Empty;
                    // The content type is read but not returned. With Remove, the item is deleted
                    // once it has been read.
                    if (!m_SessionFileDataStorage.GetItem(ref Value, ref contentType, AddIdentifierToSessionFileKey(Key)))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                    else if (Remove && !m_SessionFileDataStorage.DeleteItem(AddIdentifierToSessionFileKey(Key)))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                }
                return m_CallResult.Success;
            }
            return GetDataFromFileImpl(ref Value, Key, Remove);
        }

        /// <summary>
        /// Saves the specified key and value to a file.
        /// </summary>
        /// <param name="FileName">The key.</param>
        /// <param name="Value">The value.</param>
        /// <returns><c>true</c> if [is data saved] [the specified key and value]; otherwise, <c>false</c>.</returns>
        public bool SaveDataAsFile(string FileName, string Value, bool RemoveAfterFirstRetrieval = true)
        {
            ClearErrors();
            // Text is stored as UTF-8 bytes; a null Value throws here before any storage call.
            return SaveDataAsFile(FileName, System.Text.Encoding.UTF8.GetBytes(Value), RemoveAfterFirstRetrieval);
        }

        /// <summary>
        /// Saves the specified key and value to a session file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="Value">The value.</param>
        /// <returns><c>true</c> if [is data saved] [the specified key and value]; otherwise, <c>false</c>.</returns>
        public bool SaveDataAsFile(string Key, byte[] Value, bool RemoveAfterFirstRetrieval = true)
        {
            ClearErrors();
            if (!string.IsNullOrEmpty(m_StorageConnectionString))
            {
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = DataContainer.Open(ref m_SessionFileDataStorage, m_StorageConnectionString, m_StoragePassphrase);
                }
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = new CallResult(new Exception("Unexpected error opening session file storage."));
                }
                if (m_CallResult.Success)
                {
                    // The write is queued with SetItemAsync, so true means queued, not stored;
                    // call FlushSessionFileWrites before depending on the data.
                    // RemoveAfterFirstRetrieval only reaches SaveDataAsFileImpl.
                    if (!m_SessionFileDataStorage.SetItemAsync(Value, "application/octet-stream", AddIdentifierToSessionFileKey(Key), true))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                }
                return m_CallResult.Success;
            }
            return SaveDataAsFileImpl(Key, Value, RemoveAfterFirstRetrieval);
        }

        /// <summary>
        /// Saves the file to session file.
        /// </summary>
        /// <param name="SourceFile">The source file.</param>
        /// <param name="Key">The key.</param>
        /// <returns><c>true</c> if [is data saved as file] [the specified source file]; otherwise, <c>false</c>.</returns>
        public bool SaveFileToSessionFile(string SourceFile, string Key, bool RemoveAfterFirstRetrieval = true)
        {
            ClearErrors();
            if (!string.IsNullOrEmpty(m_StorageConnectionString))
            {
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = DataContainer.Open(ref m_SessionFileDataStorage, m_StorageConnectionString, m_StoragePassphrase);
                }
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = new CallResult(new Exception("Unexpected error opening session file storage."));
                }
                if (m_CallResult.Success)
                {
                    // This is also queued asynchronously, and RemoveAfterFirstRetrieval is
                    // likewise ignored in container mode.
                    if (!m_SessionFileDataStorage.SetItemFromFileAsync(SourceFile, "application/octet-stream", AddIdentifierToSessionFileKey(Key), true))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                }
                return m_CallResult.Success;
            }
            return SaveFileToSessionFileImpl(SourceFile, Key, RemoveAfterFirstRetrieval);
        }

        /// <summary>
        /// Saves the session file to file.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="DestinationFile">The destination file.</param>
        /// <returns><c>true</c> if [is data saved to file] [the specified key]; otherwise, <c>false</c>.</returns>
        public bool SaveSessionFileToFile(string Key, string DestinationFile)
        {
            ClearErrors();
            if (!string.IsNullOrEmpty(m_StorageConnectionString))
            {
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = DataContainer.Open(ref m_SessionFileDataStorage, m_StorageConnectionString, m_StoragePassphrase);
                }
                if (m_SessionFileDataStorage == null)
                {
                    m_CallResult = new CallResult(new Exception("Unexpected error opening session file storage."));
                }
                if (m_CallResult.Success)
                {
                    if (!m_SessionFileDataStorage.SaveItemToFile(AddIdentifierToSessionFileKey(Key), DestinationFile))
                    {
                        m_CallResult = m_SessionFileDataStorage.CallResult;
                    }
                }
                return m_CallResult.Success;
            }
            return SaveSessionFileToFileImpl(Key, DestinationFile);
        }

        /// <summary>
        /// Formats the URL path under which session file data can be loaded.
        /// </summary>
        /// <param name="FileName">Name of the file.</param>
        /// <returns>System.String.</returns>
        public string FormatFileDataURL(string FileName)
        {
            ClearErrors();
            // Produces a relative path, e.g. "report.pdf" -> "A5SessionFile/report.pdf"; the name
            // isn't escaped or combined with the session id.
            return "A5SessionFile/" + FileName;
        }

        /// <summary>
        /// Get A5 SQL WebDAO Credentials
        /// </summary>
        /// <param name="Username">Returns Username to run SQL commands</param>
        /// <param name="Password">Returns Password to run SQL commands</param>
        /// <returns>TRUE if credentials have been set</returns>
        public virtual bool GetSQLCredentials(out string Username, out string Password)
        {
            ClearErrors();
            // Before any SetSQLCredentials call these return the "<Null>" text, not null, and the
            // method still returns true.
            Password = m_SQLPassword;
            Username = m_SQLUsername;
            return true;
        }

        /// <summary>
        /// Set A5 SQL WebDAO Credentials
        /// </summary>
        /// <param name="Username">Username to run SQL commands</param>
        /// <param name="Password">Password to run SQL commands</param>
        /// <returns>TRUE if credentials are changed</returns>
        public virtual bool SetSQLCredentials(string Username, string Password)
        {
            ClearErrors();
            m_SQLPassword = Password;
            m_SQLUsername = Username;
            return true;
        }

        /// <summary>
        /// Updates the sequence.
        /// </summary>
        public bool UpdateSequence()
        {
            // Both sequence methods go through the subclass's Variables proxy.
            return Variables.UpdateSequence();
        }

        /// <summary>
        /// Gets the Alpha system sequence.
        /// </summary>
        /// <returns></returns>
        public string GetSequence()
        {
            return Variables.GetSequence();
        }
    }
}
