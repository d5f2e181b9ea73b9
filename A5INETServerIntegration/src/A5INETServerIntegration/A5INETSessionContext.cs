/*
 * Keeps the state of one web session. Named variables live in an XBasicObject created from the
 * supplied XBasicSession. File-backed data lives in a private folder named after a newly generated
 * identifier. Dynamic member calls from scripts go through the Try* overrides: these handle a
 * fixed set of method names and the two legacy folder properties here, and pass every other name
 * to that object. The Get, Save and file methods clear errors first and, on failure, store the
 * exception in m_CallResult and return false instead of throwing. Reset swaps in a fresh variable
 * holder and empties the folder; Dispose releases both and must be the last call.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using A5DotNetReentry;
using WelsaRex;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Dynamic;
using System.Reflection;

namespace A5INETServerIntegration
{
    public class A5INETSessionContext : IA5WebSessionContext
    {
        /// <summary>
        /// Guards Dispose so that releasing the object and deleting the folder happen at most once,
        /// whether Dispose or the finalizer gets there first.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Set only by Abandon, together with a zero timeout.
        /// </summary>
        protected bool m_AbandonPending;
        protected bool m_IsNewSession;
        protected IA5ServerContext m_ServerContext;
        /// <summary>
        /// Kept after construction because Reset creates each replacement variable holder from it.
        /// </summary>
        protected XBasicSession m_XBasicSession;
        /// <summary>
        /// Holds all session variables; member, index and key operations read and write it.
        /// </summary>
        protected XBasicObject m_XBasicObject;
        protected HttpCookieMode m_CookieMode = HttpCookieMode.UseCookies;
        /// <summary>
        /// The initializer is always overwritten by the constructor's parameter, which defaults to
        /// false.
        /// </summary>
        protected bool m_EnableSessionFolderProperty = true;
        protected string m_SessionFolder = String.Empty;
        /// <summary>
        /// Default lifetime, kept whenever the constructor's value falls outside the range the
        /// Timeout setter accepts.
        /// </summary>
        protected int m_Timeout = 20;

        internal A5INETSessionContext(XBasicSession XBSession, int SessionLifetime, string SessionFolder, bool EnableLegacySessionFolderProperty = false, bool Cookieless = false)
        {
            m_EnableSessionFolderProperty = EnableLegacySessionFolderProperty;
            // Must be assigned before the folder path is built below, since the identifier names
            // the session subfolder.
            m_Identifier = NewIdentifier;
            m_IsNewSession = true;
            m_SessionFolder = SessionFolder;
            m_XBasicSession = XBSession;
            m_XBasicObject = m_XBasicSession.CreateInstance("P");
            // Goes through the Timeout setter, so a value such as 0 or -5 is ignored and the
            // default of 20 stays.
            Timeout = SessionLifetime;

            if (Cookieless)
            {
                m_CookieMode = HttpCookieMode.UseUri;
            }

            // A null or empty folder falls back to the system temp path.
            if (String.IsNullOrEmpty(m_SessionFolder))
            {
                m_SessionFolder = Path.GetTempPath();
            }

            // Each session gets its own subfolder named after the identifier, with or without a
            // trailing separator on the folder given.
            m_SessionFolder = m_SessionFolder.TrimEnd('\\', '/') + "\\" + m_Identifier + "\\";

            // With "C:\Data\" and identifier X, the path becomes "C:\Data\X\". Creation errors are
            // swallowed; the folder then does not exist and later file calls fail into
            // m_CallResult.
            try
            {
                Directory.CreateDirectory(m_SessionFolder);
            }
            catch
            {
            }
        }

        ~A5INETSessionContext()
        {
            // The finalizer path skips the managed object but still tries to remove the session
            // folder.
            Dispose(false);
        }

        public override void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                // The XBasicObject is disposed only on an explicit Dispose, not from the
                // finalizer.
                if (Disposing)
                {
                    if (m_XBasicObject != null)
                    {
                        m_XBasicObject.Dispose();
                    }
                }

                // The folder is deleted recursively on both paths. Failures such as a file still
                // in use are ignored and leave the folder behind.
                try
                {
                    if (System.IO.Directory.Exists(m_SessionFolder))
                    {
                        System.IO.Directory.Delete(m_SessionFolder, true);
                    }
                }
                catch
                {
                }

                // After this, data calls fail into m_CallResult, and Reset throws, because both
                // references are null.
                m_ServerContext = null;
                m_XBasicObject = null;
                m_XBasicSession = null;
                m_Disposed = true;
            }
        }

        /// <summary>
        /// Discards all variables and session files but keeps the folder itself, so paths built
        /// from m_SessionFolder stay valid.
        /// </summary>
        public void Reset()
        {
            // The old holder is disposed before its replacement is created, so both never coexist.
            if (m_XBasicObject != null)
            {
                m_XBasicObject.Dispose();
                m_XBasicObject = null;
            }

            m_XBasicObject = m_XBasicSession.CreateInstance("P");

            try
            {
                // If the folder is missing, GetFiles throws and the outer catch skips the cleanup
                // entirely.
                DirectoryInfo info = new DirectoryInfo(m_SessionFolder);

                foreach (FileInfo file in info.GetFiles())
                {
                    // Discard errors. We just try deleting all files from the session folder
                    try { file.Delete(); } catch { }
                }

                foreach (DirectoryInfo directory in info.GetDirectories())
                {
                    // Discard errors. We just try deleting all subdirectories from the session folder
                    try { directory.Delete(true); } catch { }
                }
            }
            catch
            {
            };

            // Marks the reset as session activity.
            UpdateTimestamp();
        }

        //
        // #################################################################
        //  Base Property Accessors
        // #################################################################
        //
        public override HttpCookieMode CookieMode { get { return m_CookieMode; } set { throw new XBasicReturnCodeException(1115); } }
        /// <summary>
        /// Builds the whole key list through Keys on every call. Every setter here throws return
        /// code 1115 because these values are read-only.
        /// </summary>
        public override int Count { get { return Keys.Count; } set { throw new XBasicReturnCodeException(1115); } }
        /// <summary>
        /// True for any mode other than UseCookies; the constructor and SetCookieless only ever
        /// choose UseCookies or UseUri.
        /// </summary>
        public override bool IsCookieless { get { return CookieMode != HttpCookieMode.UseCookies; } set { throw new XBasicReturnCodeException(1115); } }
        public override bool IsNewSession { get { return m_IsNewSession; } set { throw new XBasicReturnCodeException(1115); } }
        public override bool IsReadOnly { get { return false; } set { throw new XBasicReturnCodeException(1115); } }
        public override bool IsSynchronized { get { return false; } set { throw new XBasicReturnCodeException(1115); } }
        /// <summary>
        /// Builds a fresh NameValueCollection with null values just to expose the names. Its
        /// default comparer ignores case, so names differing only by case appear once.
        /// </summary>
        public override NameObjectCollectionBase.KeysCollection Keys { get { NameValueCollection Keys = new NameValueCollection(); foreach (string Key in m_XBasicObject.GetDynamicMemberNames()) { Keys.Add(Key, null); } return (Keys.Keys); } set { throw new XBasicReturnCodeException(1115); } }
        /// <summary>
        /// Always reports in-process mode, whatever the host does.
        /// </summary>
        public override SessionStateMode Mode { get { return SessionStateMode.InProc; } set { throw new XBasicReturnCodeException(1115); } }
        /// <summary>
        /// Values outside 1 to 525600 are silently ignored, so 0 or 600000 leaves the current
        /// timeout; only Abandon can force 0.
        /// </summary>
        public override int Timeout { get { return m_Timeout; } set { if (value <= 525600 && value > 0) m_Timeout = value; } }
        /// <summary>
        /// Returns the live holder. Reset disposes and replaces it, so a reference taken earlier
        /// then points to a disposed object.
        /// </summary>
        public XBasicObject Variables { get { return m_XBasicObject; } set { throw new XBasicReturnCodeException(1115); } }

        /// <summary>
        /// Works only when the legacy flag is on, and even then assignment throws 1115. With the
        /// flag off, both get and set throw 30001.
        /// </summary>
        public string Session_Folder { get { if (m_EnableSessionFolderProperty) { return m_SessionFolder; } else throw new XBasicReturnCodeException(30001); } set { if (m_EnableSessionFolderProperty) { throw new XBasicReturnCodeException(1115); } else throw new XBasicReturnCodeException(30001); } }
        /// <summary>
        /// Same rule with code 30002; the URL is FormatFileDataURL with an empty key.
        /// </summary>
        public string Session_URL { get { if (m_EnableSessionFolderProperty) { return FormatFileDataURL(""); } else throw new XBasicReturnCodeException(30002); } set { if (m_EnableSessionFolderProperty) { throw new XBasicReturnCodeException(1115); } else throw new XBasicReturnCodeException(30002); } }

        //
        // #################################################################
        //  Get/Set/Remove Data
        // #################################################################
        //
        public override bool GetData(string Key, out object Value)
        {
            ClearErrors();

            // Value is set to null first, so a failed lookup yields null alongside false.
            Value = null;

            try
            {
                Value = m_XBasicObject.GetMember(Key);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool SaveData(string Key, object Value)
        {
            ClearErrors();

            try
            {
                m_XBasicObject.SetMember(Key, Value);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool SaveDataAsFile(string Key, byte[] Value, bool RemoveAfterFirstRetrieval = true)
        {
            ClearErrors();

            try
            {
                // GetSessionFilePath throws for a key that resolves outside the folder; the catch
                // turns that into false.
                string FilePath = GetSessionFilePath(Key);
                // An existing file for the same key is overwritten.
                System.IO.File.WriteAllBytes(FilePath, Value);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool SaveFileToSessionFile(string SourceFile, string Key, bool RemoveAfterFirstRetrieval = true)
        {
            ClearErrors();

            try
            {
                string FilePath = GetSessionFilePath(Key);
                // Overwrites any existing session file; a missing source file gives false.
                System.IO.File.Copy(SourceFile, FilePath, true);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool SaveSessionFileToFile(string Key, string DestinationFile)
        {
            ClearErrors();

            try
            {
                string FilePath = GetSessionFilePath(Key);
                // Overwrites the destination if it exists.
                System.IO.File.Copy(FilePath, DestinationFile, true);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool DeleteSessionFile(string Key)
        {
            ClearErrors();

            try
            {
                string FilePath = GetSessionFilePath(Key);

                // A file that is already missing counts as success.
                if (System.IO.File.Exists(FilePath))
                {
                    System.IO.File.Delete(FilePath);
                }
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        public override bool GetDataFromFile(ref byte[] Value, string Key, bool Remove = false)
        {
            ClearErrors();

            try
            {
                string FilePath = GetSessionFilePath(Key);
                // If reading fails, Value keeps whatever the caller passed in.
                Value = System.IO.File.ReadAllBytes(FilePath);

                // If the delete fails after a successful read, Value is already filled but the
                // method still returns false.
                if (Remove)
                {
                    System.IO.File.Delete(FilePath);
                }
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
                return (false);
            }

            return (true);
        }

        //
        // #################################################################
        //  Base Method Accessors
        // #################################################################
        //
        public override void Abandon()
        {
            // Writes the field directly, because the Timeout setter rejects 0.
            m_AbandonPending = true;
            m_Timeout = 0;
        }
        public override void Add(String Name, Object Value)
        {
            // Ignores SaveData's result, so a failure is visible only through m_CallResult.
            SaveData(Name, Value);
        }
        public override void Clear()
        {
            // Goes through Reset, so it also empties the session folder and refreshes the
            // timestamp.
            Reset();
        }
        public override void Remove(string Name)
        {
            // Errors are recorded in m_CallResult, but the caller gets no return value.
            ClearErrors();

            try
            {
                m_XBasicObject.DeleteMember(Name);
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }
        }
        public override void RemoveAll()
        {
            // Same as Clear: it also removes file-backed data.
            Reset();
        }
        public override void RemoveAt(int Index)
        {
            // Removal by index is not supported; callers must remove by name.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lists variable names only; files in the session folder are not included.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return (m_XBasicObject.GetDynamicMemberNames());
        }

        //
        // #################################################################
        //  Override Dynamic Object Accessors
        // #################################################################
        //
        public override bool TryInvokeMember(InvokeMemberBinder Binder, object[] Arguments, out object Result)
        {
            ClearErrors();
            Result = null;

            try
            {
                // Names are matched ignoring case, so "getdata" is handled here too.
                if (String.Compare(Binder.Name, "GetData", true) == 0)
                {
                    // The value lands in Arguments[1] through the out parameter, while Result
                    // carries the success flag.
                    Result = GetData((Arguments[0] as String), out Arguments[1]);
                }
                else if (String.Compare(Binder.Name, "SaveData", true) == 0)
                {
                    Result = SaveData((Arguments[0] as String), Arguments[1]);
                }
                else if (String.Compare(Binder.Name, "SaveDataAsFile", true) == 0)
                {
                    // The optional third argument goes through Convert.ToBoolean and defaults to
                    // true. Too few arguments throws IndexOutOfRangeException, caught below as
                    // false.
                    Result = SaveDataAsFile((Arguments[0] as String), (Arguments[1] as byte[]), (Arguments.Length > 2) ? Convert.ToBoolean(Arguments[2]) : true);
                }
                else if (String.Compare(Binder.Name, "FormatFileDataURL", true) == 0)
                {
                    Result = FormatFileDataURL(Arguments[0] as String);
                }
                else if (String.Compare(Binder.Name, "SaveFileToSessionFile", true) == 0)
                {
                    Result = SaveFileToSessionFile((Arguments[0] as String), (Arguments[1] as String), (Arguments.Length > 2) ? Convert.ToBoolean(Arguments[2]) : true);
                }
                else if (String.Compare(Binder.Name, "SaveSessionFileToFile", true) == 0)
                {
                    Result = SaveSessionFileToFile((Arguments[0] as String), (Arguments[1] as String));
                }
                else if (String.Compare(Binder.Name, "GetDataFromFile", true) == 0)
                {
                    byte[] ValueMarshal = null;
                    // The argument order differs from the others: buffer first, key second;
                    // removal defaults to false.
                    Result = GetDataFromFile(ref ValueMarshal, (Arguments[1] as String), (Arguments.Length > 2) ? Convert.ToBoolean(Arguments[2]) : false);
                    // A ref cannot bind to an element of object[] as byte[], so the buffer goes
                    // through a local and is copied back.
                    Arguments[0] = ValueMarshal;
                }
                else if (String.Compare(Binder.Name, "DeleteSessionFile", true) == 0)
                {
                    Result = DeleteSessionFile((Arguments[0] as String));
                }
                else
                {
                    // Any other name goes to the variable holder, and its own success flag is
                    // returned.
                    return (m_XBasicObject.TryInvokeMember(Binder, Arguments, out Result));
                }

                return (true);
            }
            catch (Exception E)
            {
                // The failure is recorded and the call reports false to the binder.
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TrySetMember(SetMemberBinder Binder, object Value)
        {
            ClearErrors();

            try
            {
                // The comparison ignores case, so "Session_URL" matches the "Session_Url" branch
                // too.
                if (String.Compare(Binder.Name, "Session_Folder", true) == 0)
                {
                    if (m_EnableSessionFolderProperty)
                    {
                        // Returning false refuses the assignment while the flag is on; with the
                        // flag off, return code 30001 is thrown.
                        return (false);
                    }
                    else
                        throw new XBasicReturnCodeException(30001);
                }
                else if (String.Compare(Binder.Name, "Session_Url", true) == 0)
                {
                    if (m_EnableSessionFolderProperty)
                    {
                        return (false);
                    }
                    else
                        throw new XBasicReturnCodeException(30002);
                }
                else
                {
                    return (m_XBasicObject.TrySetMember(Binder, Value));
                }
            }
            catch (XBasicReturnCodeException)
            {
                // Return-code exceptions are rethrown so they reach the script; other exceptions
                // go into m_CallResult.
                throw;
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TryGetMember(GetMemberBinder Binder, out object Result)
        {
            ClearErrors();
            Result = null;

            try
            {
                if (String.Compare(Binder.Name, "Session_Folder", true) == 0)
                {
                    if (m_EnableSessionFolderProperty)
                    {
                        // Matches the Session_Folder property: readable only with the legacy flag
                        // on.
                        Result = m_SessionFolder;
                        return (true);
                    }
                    else
                        throw new XBasicReturnCodeException(30001);
                }
                else if (String.Compare(Binder.Name, "Session_Url", true) == 0)
                {
                    if (m_EnableSessionFolderProperty)
                    {
                        Result = FormatFileDataURL("");
                        return (true);
                    }
                    else
                        throw new XBasicReturnCodeException(30002);
                }
                else
                {
                    return (m_XBasicObject.TryGetMember(Binder, out Result));
                }
            }
            catch (XBasicReturnCodeException)
            {
                throw;
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TryDeleteMember(DeleteMemberBinder Binder)
        {
            ClearErrors();

            try
            {
                // Member deletion is left entirely to the holder; errors are recorded like the
                // rest.
                return (m_XBasicObject.TryDeleteMember(Binder));
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TryGetIndex(GetIndexBinder Binder, object[] Indexes, out object Result)
        {
            ClearErrors();
            Result = null;

            try
            {
                // Index reads, and the writes and deletes below, are passed unchanged to the
                // holder and report its result.
                return (m_XBasicObject.TryGetIndex(Binder, Indexes, out Result));
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TrySetIndex(SetIndexBinder Binder, object[] Indexes, object Value)
        {
            ClearErrors();

            try
            {
                return (m_XBasicObject.TrySetIndex(Binder, Indexes, Value));
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        public override bool TryDeleteIndex(DeleteIndexBinder Binder, object[] Indexes)
        {
            ClearErrors();

            try
            {
                return (m_XBasicObject.TryDeleteIndex(Binder, Indexes));
            }
            catch (Exception E)
            {
                m_CallResult = new CallResult(E);
            }

            return (false);
        }

        //
        // #################################################################
        //  Internal Accessors
        // #################################################################
        //
        private string NewIdentifier
        {
            get
            {
                // The default GUID format has hyphen-separated groups, so
                // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" becomes
                // "3f2504e04f8911d39a0c0305e82c3301", 32 hex digits.
                return (Guid.NewGuid().ToString().Replace("-", "").Replace("{", "").Replace("}", ""));
            }
        }
        private string GetSessionFilePath(string Key)
        {
            // The base path is made absolute with a trailing separator, so a folder ending "\ab"
            // cannot prefix-match a path under "\abc\".
            string BaseFolder = System.IO.Path.GetFullPath(m_SessionFolder);
            if (!BaseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                BaseFolder += System.IO.Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves "..". With base C:\T\X\ and key "..\y.bin", the result is
            // C:\T\y.bin and fails the check. A rooted key replaces the base in Combine and fails
            // the same way.
            string FilePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(BaseFolder, Key));
            if (!FilePath.StartsWith(BaseFolder, StringComparison.OrdinalIgnoreCase))
            {
                // The callers catch this and report false with the exception in m_CallResult.
                throw new UnauthorizedAccessException("Access to the path '" + Key + "' is denied.");
            }
            return (FilePath);
        }
        internal void SetCookieless(bool Cookieless)
        {
            // Lets the host switch between UseUri and UseCookies, which IsCookieless then
            // reflects.
            if (Cookieless) m_CookieMode = HttpCookieMode.UseUri; else m_CookieMode = HttpCookieMode.UseCookies;
        }
        internal void SetNewSession(bool IsNewSession)
        {
            // Lets the host change what IsNewSession reports; the constructor starts it as true.
            m_IsNewSession = IsNewSession;
        }
        internal void UpdateTimestamp()
        {
            // Uses local time; Reset also calls this.
            m_Timestamp = DateTime.Now;
        }
    }
}
