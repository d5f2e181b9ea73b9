/*
 * Implements a string-keyed cache of values that also gives each entry a Guid for lookup, with
 * optional persistence as binary-serialized files in a working folder. Every entry lives in two
 * dictionaries, one by key and one by Guid, and is written twice on disk: once under its Guid and,
 * when the key is at most 127 characters, once under its key. Lookups can pass a timestamp; an
 * entry created before that time is dropped from memory and its key file is removed. After each
 * successful Add or Fetch, CleanUpMemory evicts the least recently read entries from memory once
 * the estimated size passes the configured number of megabytes. Files stay on disk after eviction
 * so a later lookup can reload them. Disposing the cache deletes the whole working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using WelsaRex;

namespace DrasaFen
{
    /// <summary>
    /// Marked serializable so BinaryFormatter writes all fields, timestamps and Guid included, and
    /// an item read back from a file keeps its original identity and creation time.
    /// </summary>
    [Serializable]
    public class DataCacheItem<ValueType> : IComparable
    {
        protected ValueType m_Value;
        protected string m_Key = string.Empty;

        /// <summary>
        /// Set once when the object is built; Update leaves it alone, so staleness checks always
        /// measure from the first creation.
        /// </summary>
        protected DateTime m_CreateTime = System.DateTime.Now;

        /// <summary>
        /// Drives eviction order in CleanUpMemory; it is refreshed by Value, Update and
        /// UpdateAccess.
        /// </summary>
        protected DateTime m_LastAccess = System.DateTime.Now;

        protected Guid m_Guid = Guid.Empty;

        public DataCacheItem(string Key, ValueType Value)
        {
            m_Key = Key;
            m_Value = Value;
            m_Guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Keeps the caller's Guid instead of creating a new one.
        /// </summary>
        public DataCacheItem(string Key, ValueType Value, Guid Id)
        {
            m_Key = Key;
            m_Value = Value;
            m_Guid = Id;
        }

        public string Key { get { return m_Key; } }
        /// <summary>
        /// Reading Value counts as a use: it refreshes LastAccess, so fetched items are the last to
        /// be evicted.
        /// </summary>
        public ValueType Value { get { UpdateAccess(); return m_Value; } }
        public Guid Guid { get { return m_Guid; } }

        public DateTime LastAccess { get { return m_LastAccess; } }
        public DateTime CreateTime { get { return m_CreateTime; } }

        /// <summary>
        /// Orders items by key using the culture-sensitive string.Compare.
        /// </summary>
        int IComparable.CompareTo(object Other)
        {
            return string.Compare(m_Key, (Other as DataCacheItem<ValueType>).m_Key);
        }

        /// <summary>
        /// An estimate rather than real memory use. For example, key "abc" with string value
        /// "hello" gives 3 + 5 = 8, and a byte array counts its length. Any other type adds only
        /// its declared StructLayout size, which is 0 unless the type sets one.
        /// </summary>
        public double MemorySize
        {
            get
            {
                double Size = 0.0;
                if (typeof(ValueType) == typeof(string))
                {
                    Size = (m_Value as string).Length;
                }
                else if (typeof(ValueType) == typeof(byte[]))
                {
                    Size = (m_Value as byte[]).Length;
                }
                else
                {
                    Size = typeof(ValueType).StructLayoutAttribute.Size;
                }
                return m_Key.Length + Size;
            }
        }

        // only the types a cache item is made of may be read back from a cache file
        private sealed class CacheItemBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Types are matched by full name only, ignoring the assembly name given in the stream.
            /// </summary>
            private static readonly Type[] m_AllowedTypes = new Type[]
            {
                typeof(DataCacheItem<ValueType>), typeof(ValueType), typeof(string), typeof(byte[]), typeof(Guid), typeof(DateTime)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type Allowed in m_AllowedTypes)
                {
                    if (string.Equals(Allowed.FullName, typeName, StringComparison.Ordinal))
                    {
                        return Allowed;
                    }
                }
                // The exception is caught in Load, so a file holding any other type reads back as
                // null.
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in cache file: " + typeName);
            }
        }

        /// <summary>
        /// Returns null on any failure, including a missing file, corrupt data or a type rejected
        /// by the binder.
        /// </summary>
        public static DataCacheItem<ValueType> Load(string FileName)
        {
            DataCacheItem<ValueType> Item = null;
            try
            {
                System.IO.Stream Stream = System.IO.File.OpenRead(FileName);
                //
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Deserializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                Deserializer.Binder = new CacheItemBinder();
                Item = (DataCacheItem<ValueType>)Deserializer.Deserialize(Stream);
                Stream.Close();
            }
            catch (Exception) { }
            return Item;
        }

        /// <summary>
        /// Creates the parent directory when needed, which is how key-derived subfolders appear,
        /// and overwrites any existing file; returns false instead of throwing.
        /// </summary>
        public bool Save(string FileName)
        {
            try
            {
                string DirName = Path.GetDirectoryName(FileName);
                if (!Directory.Exists(DirName))
                {
                    Directory.CreateDirectory(DirName);
                }
                Stream Stream = File.Create(FileName);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Serializer = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                Serializer.Serialize(Stream, this);
                Stream.Close();
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Replaces the value but keeps Key, Guid and CreateTime.
        /// </summary>
        public void Update(ValueType Value)
        {
            m_Value = Value;
            m_LastAccess = System.DateTime.Now;
        }

        public void UpdateAccess()
        {
            m_LastAccess = System.DateTime.Now;
        }
    }

    public class DataCache<ValueType> : IDisposable
    {
        /// <summary>
        /// Keys longer than this never get a key-named file; such entries persist only under their
        /// Guid and cannot be reloaded by key.
        /// </summary>
        protected const int m_MaximumPersistableKeyLength = 127;
        /// <summary>
        /// MaximumRAM is given in megabytes and multiplied by this before comparing with
        /// m_MemoryUsed.
        /// </summary>
        protected const int m_MaximumRAMUnit = 1024 * 1024; // megabyte
        
        protected bool m_Disposed = false;

        // this is no memory limit, cache at will, just monitor memory used
        protected double m_MaximumRAM = -1.0;
        /// <summary>
        /// Running sum of MemorySize for the items in memory; every add, update and removal adjusts
        /// it, and CleanUpMemory rebuilds it.
        /// </summary>
        protected double m_MemoryUsed = 0.0;

        protected string m_WorkingFolder = string.Empty;
        protected string m_CacheFileExtension = ".cache";

        protected bool m_Enabled = true;

        /// <summary>
        /// Both dictionaries hold the same item objects, so every insertion or removal must touch
        /// both to keep them in step.
        /// </summary>
        protected Dictionary<string, DataCacheItem<ValueType>> 
            m_MemoryCache = new Dictionary<string, DataCacheItem<ValueType>>(100);

        protected Dictionary<Guid, DataCacheItem<ValueType>>
            m_GuidCache = new Dictionary<Guid, DataCacheItem<ValueType>>(100);

        /// <summary>
        /// Strips a rooted key's root so the file stays under the working folder. For example, on
        /// Windows "C:\data\x" becomes "&lt;working folder&gt;\data\x.cache". Separators left in a
        /// key become subfolders.
        /// </summary>
        protected string FormatItemFileName(string Key)
        {
            string sPathRoot = null;
            if (Path.IsPathRooted(Key))
            {
                sPathRoot = Path.GetPathRoot(Key);
                Key = Key.Substring(sPathRoot.Length);
            }
            string sFileName = Path.Combine(m_WorkingFolder, Key + m_CacheFileExtension);
            return sFileName;
        }

        /// <summary>
        /// Uses the Guid's hex digits without dashes as the file name, so every entry, whatever its
        /// key length, gets a file name of fixed length.
        /// </summary>
        protected string FormatItemFileName(Guid Guid)
        {
            string sFileName = FormatItemFileName(Guid.ToString().Replace("{", "").Replace("{", "").Replace("-",""));
            return sFileName;
        }


        /// <summary>
        /// Does nothing when the limit is under 1 MB (the -1 default included) or usage is below
        /// the limit. Otherwise it walks items from newest to oldest access and keeps each one that
        /// fits. For example, with a 1 MB limit (1048576) and sizes 600000, 500000 and 300000, it
        /// keeps 600000, evicts 500000 and keeps 300000, for a total of 900000. Evicted items leave
        /// memory only; their files remain.
        /// </summary>
        protected void CleanUpMemory()
        {
            try
            {
                lock (this)
                {
                    double MaxRAM = m_MaximumRAM * m_MaximumRAMUnit;

                    if (m_MaximumRAM < 1.0)
                    {
                        return;
                    }
                    if (m_MemoryUsed < MaxRAM)
                    {
                        return;
                    }

                    // The sort buffers all values before yielding the first item, so removing
                    // entries from m_MemoryCache inside the loop does not disturb the enumeration.
                    var ItemsInMemory = m_MemoryCache.Values.OrderByDescending((DataCacheItem<ValueType> item) => item.LastAccess);
                    double NewUsed = 0.0;
                    foreach (DataCacheItem<ValueType> item in ItemsInMemory)
                    {
                        double ItemSize = item.MemorySize;
                        if (NewUsed + ItemSize < MaxRAM)
                        {
                            NewUsed += ItemSize;
                        }
                        else
                        {
                            m_MemoryCache.Remove(item.Key);
                            m_GuidCache.Remove(item.Guid);
                        }
                    }
                    m_MemoryUsed = NewUsed;
                }
                // Called after the lock is released, so other callers are not held up during the
                // collection.
                System.GC.Collect();
            }
            catch (Exception) {  }
        }

        /// <summary>
        /// Removes the item from both dictionaries and deletes its key-named file; the Guid-named
        /// file is left in place, so FetchByGuid can still read it.
        /// </summary>
        protected void FlushItem(DataCacheItem<ValueType> Item)
        {
            if (m_MemoryCache.ContainsKey(Item.Key))
            {
                m_MemoryCache.Remove(Item.Key);
            }
            if (m_GuidCache.ContainsKey(Item.Guid))
            {
                m_GuidCache.Remove(Item.Guid);
            }
            m_MemoryUsed -= Item.MemorySize;
            if (Item.Key.Length <= m_MaximumPersistableKeyLength)
            {
               string FileName = FormatItemFileName(Item.Key);
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
            }
        }

        /// <summary>
        /// An entry created before TimeStamp counts as stale and is flushed; passing
        /// DateTime.MinValue never flushes, because no entry is older than it.
        /// </summary>
        protected bool ItemIsInMemory(string Key, DateTime TimeStamp)
        {
            if (!m_MemoryCache.ContainsKey(Key))
            {
                return false;
            }
            if (m_MemoryCache[Key].CreateTime < TimeStamp)
            {
                FlushItem(m_MemoryCache[Key]);
                return false;
            }

            return true;
        }

        protected bool LoadItemFromFile(string FileName, DateTime TimeStamp)
        {
            if (!File.Exists(FileName))
            {
                return false;
            }

            DataCacheItem<ValueType> Item = DataCacheItem<ValueType>.Load(FileName);
            if (Item == null)
            {
                return false;
            }

            // DateTime.MinValue means the caller set no freshness bound, so the file is accepted
            // as it is.
            if (TimeStamp != DateTime.MinValue)
            {
                if (Item.CreateTime < TimeStamp)
                {
                    FlushItem(Item);
                    return false;
                }
            }

            // Called only after the key was found missing from memory, so the Add does not meet an
            // existing key.
            m_MemoryCache.Add(Item.Key, Item);
            m_GuidCache.Add(Item.Guid, Item);
            m_MemoryUsed += Item.MemorySize;

            return true;
        }

        /// <summary>
        /// Checks in this order: memory, then whether a working folder is configured, then whether
        /// the key can have a file, then the key-named file itself.
        /// </summary>
        protected bool Load(string Key, DateTime TimeStamp)
        {
            if (ItemIsInMemory(Key, TimeStamp)) {
                return true;
            }

            if (string.IsNullOrEmpty(m_WorkingFolder))
            {
                return false;
            }

            if (Key.Length > m_MaximumPersistableKeyLength)
            {
                return false;
            }

            string FileName = FormatItemFileName(Key);
            return LoadItemFromFile(FileName, TimeStamp);
        }

        /// <summary>
        /// Setting a new limit evicts right away instead of waiting for the next Add or Fetch.
        /// </summary>
        public double MaximumRAM { get { return m_MaximumRAM; } set { m_MaximumRAM = value; this.CleanUpMemory(); } }
        public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// The working folder is used only when the cache starts enabled; enabling it later gives a
        /// memory-only cache. The extension gains a leading dot when it lacks one, so "dat" and
        /// ".dat" both give ".dat".
        /// </summary>
        public DataCache(int MaximumRAMInMB = 20, string WorkingFolder = null, string CacheFileExtension = null, bool Enabled = true)
        {
            m_MaximumRAM = MaximumRAMInMB;
            if (Enabled && !string.IsNullOrEmpty(WorkingFolder))
            {
                m_WorkingFolder = WorkingFolder;
                try
                {
                    if (!System.IO.Directory.Exists(WorkingFolder))
                    {
                        System.IO.Directory.CreateDirectory(WorkingFolder);
                    }
                }
                catch (Exception e)
                {
                    // Wraps the file-system error so the caller sees which folder failed.
                    throw new Exception(string.Format("Unable to create cache working folder '{0}'.", WorkingFolder), e);
                }
            }
            if (!string.IsNullOrEmpty(CacheFileExtension))
            {
                m_CacheFileExtension = (CacheFileExtension.StartsWith(".") ? "" : ".") + CacheFileExtension;
            }
        }

        ~DataCache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the working folder and every cache file in it, so cached data never outlives the
        /// object; only IOException is swallowed.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                if (!string.IsNullOrEmpty(m_WorkingFolder) && Directory.Exists(m_WorkingFolder))
                {
                    try
                    {
                        Directory.Delete(m_WorkingFolder, true);
                    }
                    catch (IOException) { }
                }

                m_Disposed = true;
            }
        }

        /// <summary>
        /// A disabled cache reports success without storing anything.
        /// </summary>
        public CallResult Add(string Key, ValueType Value)
        {
            if (!this.Enabled)
            {
                return new CallResult(0, null, 0, null, 0, null);
            }
            return Add(Key, Value,DateTime.MinValue);
        }

        /// <summary>
        /// CreateTime is only a freshness bound for the existing entry. An older entry is flushed
        /// first, and the stored item always gets the current time as its CreateTime.
        /// </summary>
        public CallResult Add(string Key, ValueType Value, DateTime CreateTime)
        {
            CallResult Result = new CallResult(0, null, 0, null, 0, null);
            try
            {
                if (!this.Enabled)
                {
                    return Result;
                }
                lock (this)
                {
                    // Loading first brings back an entry from its key file, so an update reuses
                    // that entry's Guid instead of creating a new one; the return value is not
                    // needed.
                    Load(Key, CreateTime);

                    DataCacheItem<ValueType> Item = null;
                    if (m_MemoryCache.ContainsKey(Key))
                    {
                        Item = m_MemoryCache[Key];
                        // The old size is subtracted before the update and the new size added
                        // after it, so a value that grows or shrinks keeps the total correct.
                        m_MemoryUsed -= Item.MemorySize;
                        Item.Update(Value);
                        m_MemoryUsed += Item.MemorySize;
                    }
                    else
                    {
                        Item = new DataCacheItem<ValueType>(Key, Value);
                        m_MemoryCache.Add(Key, Item);
                        m_GuidCache.Add(Item.Guid, Item);
                        m_MemoryUsed += Item.MemorySize;
                    }

                    if (Result.Success)
                    {
                        Result.ReturnDataValue = Item.Guid;
                        if (!string.IsNullOrEmpty(m_WorkingFolder))
                        {
                            // The Guid-named file is written for every entry and the key-named
                            // file only for short keys; a failed write is ignored and does not
                            // change the result.
                            Item.Save(FormatItemFileName(Item.Guid));
                            if (Key.Length <= m_MaximumPersistableKeyLength)
                            {
                                Item.Save(FormatItemFileName(Key));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Result = new CallResult(e);
            }

            // Cleanup takes the lock again itself, so it runs after this method's lock is
            // released.
            if (Result.Success)
            {
                this.CleanUpMemory();
            }
            return Result;
        }

        /// <summary>
        /// Deletes and recreates the working folder, which removes every Guid-named and key-named
        /// file along with the in-memory entries.
        /// </summary>
        public CallResult Clear()
        {
            CallResult Result = new CallResult(0, null, 0, null, 0, null);
            try
            {
                lock (this)
                {
                    m_MemoryCache.Clear();
                    m_GuidCache.Clear();
                    m_MemoryUsed = 0.0;
                    if (!string.IsNullOrEmpty(m_WorkingFolder))
                    {
                        Directory.Delete(m_WorkingFolder, true);
                        Directory.CreateDirectory(m_WorkingFolder);
                    }
                }
            }
            catch (Exception e)
            {
                Result = new CallResult(e);
            }
            return Result;
        }

        public CallResult Fetch(string Key)
        {
            return Fetch(Key, DateTime.MinValue);
        }

        /// <summary>
        /// Same freshness rule as Add: an entry created before CreateTime is flushed and reported
        /// as not found.
        /// </summary>
        public CallResult Fetch(string Key, DateTime CreateTime)
        {
            CallResult Result = new CallResult(0, null, 0, null, 0, null);
            try
            {
                lock (this)
                {
                    if (Load(Key, CreateTime))
                    {
                        Result.ReturnDataValue = m_MemoryCache[Key].Value;
                    }
                    else
                    {
                        Result = new CallResult((int)BelraRioErrorCode.NotFound, "Not found");
                    }
                }
            }
            catch (Exception e)
            {
                Result = new CallResult(e);
            }
            if (Result.Success)
            {
                this.CleanUpMemory();
            }
            return Result;
        }

        public CallResult FetchByGuid(string KeyIn)
        {
            // Guid.Parse runs outside any try block, so a malformed string throws to the caller
            // instead of returning an error result.
            Guid Key = Guid.Parse(KeyIn);
            return FetchByGuid(Key);
        }

        /// <summary>
        /// Looks in memory first, then in the Guid-named file. A file item that meets an in-memory
        /// item with the same key is kept only when it was created later. The returned value is
        /// always the file's, even when the cached item is kept.
        /// </summary>
        public CallResult FetchByGuid(Guid Key)
        {
            CallResult Result = new CallResult(0, null, 0, null, 0, null);
            bool bNeedCache = true;
            try
            {
                lock (this)
                {
                    if (m_GuidCache.ContainsKey(Key))
                    {
                        Result.ReturnDataValue = m_GuidCache[Key].Value;
                    }
                    else if (!string.IsNullOrEmpty(m_WorkingFolder))
                    {
                        string FileName = FormatItemFileName(Key);
                        DataCacheItem<ValueType> Item = null;
                        if (File.Exists(FileName))
                        {
                            Item = DataCacheItem<ValueType>.Load(FileName);
                        }

                        if (Item != null)
                        {
                            //
                            bool InCache = false;
                            Result.ReturnDataValue = Item.Value;
                            if (m_MemoryCache.ContainsKey(Item.Key))
                            {
                                // make sure cached version isn't 'newer'
                                DataCacheItem<ValueType> CichedItem = m_MemoryCache[Item.Key];
                                // On equal creation times the in-memory item stays.
                                if (CichedItem.CreateTime >= Item.CreateTime)
                                {
                                    InCache = true;
                                }
                                else
                                {
                                    // The older item gives way to the one read from the file.
                                    m_MemoryCache.Remove(CichedItem.Key);
                                    m_GuidCache.Remove(CichedItem.Guid);
                                    m_MemoryUsed -= CichedItem.MemorySize;
                                }
                            }
                            if (!InCache)
                            {
                                // The Guid was not in m_GuidCache (checked above), and any entry
                                // for the same key was just removed, so both Adds meet no
                                // duplicate.
                                m_MemoryCache.Add(Item.Key, Item);
                                m_GuidCache.Add(Item.Guid, Item);
                                m_MemoryUsed += Item.MemorySize;
                                bNeedCache = true;
                            }
                        }
                        else
                        {
                            Result = new CallResult((int)BelraRioErrorCode.NotFound, "Not found");
                        }
                    }
                    else
                    {
                        Result = new CallResult((int)BelraRioErrorCode.NotFound, "Not found");
                    }
                }
            }
            catch (Exception e)
            {
                Result = new CallResult(e);
            }
            if (Result.Success)
            {
                if (bNeedCache)
                {
                    this.CleanUpMemory();
                }
            }
            return Result;
        }

        /// <summary>
        /// Checks memory only; a key that exists only as a file is reported as not found.
        /// </summary>
        public CallResult GetGuidForKey(string Key)
        {
            CallResult CallResult = new CallResult(0, null, 0, null, 0, null);

            DataCacheItem<ValueType> Item = null;
            lock (this)
            {
                if (m_MemoryCache.ContainsKey(Key))
                {
                    Item = m_MemoryCache[Key];
                    CallResult.ReturnDataValue = Item.Guid;
                }
                else
                {
                    CallResult = new CallResult((int)BelraRioErrorCode.NotFound, "Not found");
                }
            }

            return CallResult;

        }
    }
}
