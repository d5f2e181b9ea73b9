using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using WelsaRex;

namespace DrasaFen
{
    /// <summary>
    /// Maintains a Dictionary of data read from files on disk.
    /// Files are disposed of to keep total memory usage under the value of MaximumRAM.
    /// </summary>
    public class A5FileCache<ValueType> : IDisposable
    { 
        /// <summary>
        /// 1048576 is one megabyte (used in conjunction with MaximumRAM)
        /// </summary>
        protected const int m_MaximumRAMUnit = 1048576;

        /// <summary>
        /// Maximum RAM in megabytes used before purging items from cache.
        /// Values below 1 mean there is no limit.
        /// </summary>
        protected double m_MaximumRAM = -1;

        /// <summary>
        /// The number of bytes currently stored in RAM
        /// </summary>
        protected double m_CurrentRAM;

        /// <summary>
        /// Cache contents
        /// </summary>
        protected Dictionary<string, A5FileCacheItem<ValueType>> m_MemoryCache = new Dictionary<string, A5FileCacheItem<ValueType>>(100);

        /// <summary>
        /// Cache flagged as true when the object is disposed.
        /// </summary>
        protected bool m_Disposed = false;

        /// <summary>
        /// Total amount in bytes of memory used by this cache currently
        /// </summary>
        protected double m_MemoryUsed = 0;

        /// <summary>
        /// The transformer receives the raw file bytes and the file name, and its output replaces
        /// the stored value; without a transformer the item keeps default(ValueType).
        /// </summary>
        public delegate void FileTransformation(byte[] SourceData, out ValueType TransformedData, string Filename);
        
        /// <summary>
        /// Transformation of data before saved in cache or fetched from disk is accessed.
        /// For example caching datatables, gzipping strings, encrypting, traing.
        /// </summary>
        protected FileTransformation m_Transformation;
        
        //
        // Constructors
        //
        public A5FileCache(FileTransformation Transformer, int MaximumRAMInMB = -1)
        {
            // MaximumRAMInMB below 1 means no limit, so the default of -1 leaves the cache
            // unbounded.
            m_MaximumRAM = MaximumRAMInMB;
            m_Transformation = Transformer;
        }
        
        //
        // Garbage Collection Functions
        //
        /// <summary>
        /// How to cleanup our memory
        /// </summary>
        ~A5FileCache()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Call this to elliminate all references to this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected VERSION to elliminate all references to objects from the cache.
        /// </summary>
        /// <param name="Disposing">True if we are ready to dispose of the field variables. False asynchronous call.</param>
        protected virtual void Dispose(bool Disposing)
        {
            // Execute only once
            if (!this.m_Disposed)
            {
                // Dropping the dictionary means any later Add, Fetch or Clear on this instance
                // throws, which the public methods turn into a failed CallResult.
                this.m_MemoryCache = null;
                this.m_Transformation = null;
                this.m_Disposed = true;
            }
        }

        //
        // Helper Functions
        //
        /// <summary>
        /// Clean up memory when using too much.
        /// 
        /// Used to kick files out of memory when too much are loaded.
        /// Called from synchronous and asynchronous routines.
        /// </summary>
        protected void CleanUpMemory()
        {
            double MaxMem, CurMem, ItemSz;
            IOrderedEnumerable<A5FileCacheItem<ValueType>> SortedList;

            try
            {
                // Eviction keeps the most recently accessed items whose running total stays under
                // the limit; with a 2 MB limit (2097152 bytes) and items of 1500000, 500000 and
                // 400000 bytes from newest to oldest, the first two are kept and the third is
                // removed.
                lock (this)
                {
                    // How much can we use?
                    MaxMem = m_MaximumRAM * m_MaximumRAMUnit;

                    // Any limit specified?
                    if (m_MaximumRAM < 1)
                        return;

                    // Are we using too much memory
                    if (m_MemoryUsed < MaxMem)
                        return;

                    // Return an object with newest items first
                    SortedList = from item in m_MemoryCache.Values orderby item.LastAccess descending select item;

                    // Iterate through cache items
                    CurMem = 0;
                    // Removing from the dictionary while enumerating this query would normally
                    // invalidate the enumerator; the resulting exception is swallowed below, so a
                    // pass can stop after the first removal with m_MemoryUsed left unchanged.
                    foreach (A5FileCacheItem<ValueType> Item in SortedList)
                    {
                        // Size of this item
                        ItemSz = Item.MemorySize;

                        // An item that does not fit is removed even if a smaller, older item after
                        // it still fits, so the kept set is not always the largest possible.
                        if (CurMem + ItemSz < MaxMem)
                            // Keep item, count size
                            CurMem = CurMem + ItemSz;

                        else
                            // Remove item
                            m_MemoryCache.Remove(Item.Filename);
                    }

                    // Save memory usage
                    m_MemoryUsed = CurMem;
                }

                // Need to clean up now
                System.GC.Collect();
            }
            catch(Exception)
            {
                // Doing garbage collection so we can ignore errors
            }
        }

        /// <summary>
        /// For objects that don't need cache behavior they can be removed.
        /// </summary>
        protected void FlushItem(A5FileCacheItem<ValueType> Item)
        {
            // m_MemoryUsed is not reduced here, so the tracked total can stay above the real size
            // until the next full eviction pass recounts it.
            if(m_MemoryCache.ContainsKey(Item.Filename))
                m_MemoryCache.Remove(Item.Filename);
        }

        /// <summary>
        /// Is the data already in memory given a timestamp and filename.
        /// </summary>
        protected bool ItemIsInMemory(string Key, DateTime TimeStamp)
        {
            if (!m_MemoryCache.ContainsKey(Key))
                return false;

            // An entry older than the requested time stamp is treated as stale and dropped, so the
            // caller reloads it from disk; DateTime.MinValue never counts as newer, so it always
            // accepts what is cached.
            if (m_MemoryCache[Key].CreateTime < TimeStamp)
            {
                FlushItem(m_MemoryCache[Key]);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load a file into memory.
        /// </summary>
        protected bool LoadItemFromFile(string FileName, DateTime TimeStamp)
        {
            byte[] SourceData;
            ValueType TransformedData;
            A5FileCacheItem<ValueType> Item;

            // A key that is not an existing file returns false here, which lets Add fall through
            // and create an in-memory-only entry.
            if(!File.Exists(FileName))
                return false;

            // Wrap our data
            Item = new A5FileCacheItem<ValueType>(FileName);

            // Read the source data
            SourceData = System.IO.File.ReadAllBytes(FileName);

            // Transform the data
            if (m_Transformation != null)
            {
                // The transformer runs outside any cache state change, so if it throws, nothing is
                // added and the exception reaches the caller's catch.
                m_Transformation(SourceData, out TransformedData, FileName);
                Item.Update(TransformedData);
            }

            // Add to cache
            m_MemoryCache.Add(Item.Filename, Item);
            // Size is measured after the transform, so the accounted bytes are those of the
            // transformed value, not of the file on disk.
            m_MemoryUsed = m_MemoryUsed + Item.MemorySize;

            return true;
        }

        /// <summary>
        /// Load a file into memory, but only if it isn't already there.
        /// </summary>
        protected bool Load(string Filename, DateTime TimeStamp)
        {
            // Cached entries whose CreateTime is not older than TimeStamp are reused without
            // touching the disk.
            if (ItemIsInMemory(Filename, TimeStamp))
                return true;

            return LoadItemFromFile(Filename, TimeStamp);
        }

        /// <summary>
        /// Gets or sets the maximum RAM limit for the cache.
        /// </summary>
        public double MaximumRAM
        {
            // Changing the limit evicts immediately, so lowering it can drop items right away.
            set
            {
                m_MaximumRAM = value;
                CleanUpMemory();
            }

            get
            {
                return m_MaximumRAM;
            }
        }

        /// <summary>
        /// Adds an item into cache, or updates the value of the item already there.
        /// </summary>
        public CallResult Add(string Key, ValueType Value)
        {
            // DateTime.MinValue makes any existing entry count as current, so an existing file is
            // only read if it is not cached yet.
            return Add(Key, Value, DateTime.MinValue);
        }
        public CallResult Add(string Key, ValueType Value, DateTime CreateTime)
        {
            CallResult CallStatus = new CallResult();
            A5FileCacheItem<ValueType> Item = null;

            try
            {
                // Locking on this serializes Add, Fetch, Clear and eviction, but outside code that
                // locks the same instance also blocks them.
                lock (this)
                {
                    // Make sure in cache
                    Load(Key, CreateTime);

                    // Add if in cache
                    Item = null;
                    if (m_MemoryCache.ContainsKey(Key))
                    {
                        // When the key was already cached, m_MemoryUsed is not adjusted for a
                        // change in size from the new value.
                        Item = (A5FileCacheItem<ValueType>)m_MemoryCache[Key];
                        Item.Update(Value);
                    }
                    else
                    {
                        Item = new A5FileCacheItem<ValueType>(Key, Value);
                        m_MemoryCache.Add(Key, Item);
                        m_MemoryUsed = m_MemoryUsed + Item.MemorySize;
                    }

                    CallStatus.ReturnDataValue = Item.Filename;
                }
            }
            catch(Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }

            // Now make sure we aren't using too much memory
            if (CallStatus.Success)
                CleanUpMemory();

            return CallStatus;
        }

        /// <summary>
        /// Clears the cache out. 
        /// All data in cache are discarded.
        /// </summary>
        public CallResult Clear()
        {
            CallResult CallStatus = new CallResult();

            try
            {
                lock (this)
                {
                    m_MemoryCache.Clear();
                    m_MemoryUsed = 0;
                }
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }

            return CallStatus;
        }

        /// <summary>
        /// Fetches a data value.  
        /// 
        /// If the value is in memory, returns that.  
        /// 
        /// Otherwise loads the item (and transforms it) as needed.  
        /// 
        /// Returns a "Not found" result if the item could not be loaded.
        /// </summary>
        public CallResult Fetch(string Key)
        {
            // Normal call on a file will use the file time
            DateTime TimeStamp = DateTime.MinValue;

            // Get time from file stamp
            try
            {
                // Local files use their UTC last-write time, so a file rewritten after it was
                // cached is reloaded; if the time cannot be read, MinValue makes any cached copy
                // acceptable.
                TimeStamp = System.IO.File.GetLastWriteTimeUtc(Key);
            }
            catch
            { }

            // Check data intergrity
            return Fetch(Key, TimeStamp);
        }

        /// <summary>
        /// Specify when the cache item was created for prevention of 
        /// stale data, etc. if times differ between servers and data
        /// sources where time is not directly modifible.
        /// </summary>
        public CallResult Fetch(string Key, DateTime CreateTime)
        {
            CallResult CallStatus = new CallResult();

            try
            {
                lock (this)
                {
                    // Make sure it's in the cache
                    if (Load(Key, CreateTime))
                    {
                        // Return result
                        CallStatus.ReturnDataValue = m_MemoryCache[Key].Value;
                    }
                    else
                    {
                        // 2099 is the code callers receive when the key is neither cached nor an
                        // existing file.
                        CallStatus = new CallResult((int)BelraRioErrorCode.NotFound, "Not found");
                    }
                }
            }
            catch (Exception Ex)
            {
                CallStatus = new CallResult(Ex);
            }

            // Now make sure we aren't using too much memory
            if (CallStatus.Success)
                CleanUpMemory();

            return CallStatus;
        }
    }

    /// <summary>
    /// Simple class to keep things safe, and time stamped when inside our FileCache. 
    /// 
    /// This class will store ValueType data into the cache and is
    /// used as a wrapper for the data.
    /// 
    /// The instance will track when the time was created, and last accessed.
    /// 
    /// In addition an associated file can be stored so multiple files of a similar type can be
    /// stored in the same cache.
    /// </summary>
    public class A5FileCacheItem<ValueType> : IComparable
    {
        protected string m_FileName = string.Empty;

        protected ValueType m_FileData = default(ValueType);

        /// <summary>
        /// CreateTime is fixed when the item is built and is not changed by Update, so it records
        /// when the value was loaded, not when it was last replaced.
        /// </summary>
        protected DateTime m_CreateTime = DateTime.UtcNow;

        protected DateTime m_LastAccess = DateTime.UtcNow;

        public A5FileCacheItem(string Filename)
        {
            m_FileName = Filename;
        }

        public A5FileCacheItem(string Filename, ValueType Value)
        {
            m_FileName = Filename;
            m_FileData = Value;
        }

        /// <summary>
        /// Access the stored file name
        /// </summary>
        public string Filename
        {
            get
            {
                return m_FileName;
            }
        }

        /// <summary>
        /// This provides access to the underlying object data
        /// </summary>
        public ValueType Value
        {
            get
            {
                UpdateAccess();
                return m_FileData;
            }
        }

        /// <summary>
        /// When the file was last accessed.
        /// </summary>
        public DateTime LastAccess
        {
            get
            {
                return m_LastAccess;
            }
        }

        /// <summary>
        /// When this object was created.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return m_CreateTime;
            }
        }

        /// <summary>
        /// Easily track the size of the file item in cache when in memory.
        /// 
        /// Used by the cache for determining how much should be stored in memory.
        /// </summary>
        public double MemorySize
        {
            get
            {
                double ItemSz = 0;

                if (m_FileData != null)
                {
                    // Strings count one unit per character and byte arrays one per byte; other
                    // types use their StructLayout size, so a 10-character name with a
                    // 200-character string gives 210.
                    if (typeof(ValueType) == typeof(string))
                        ItemSz = (m_FileData as string).Length;
                    else if (typeof(ValueType) == typeof(byte[]))
                        ItemSz = (m_FileData as byte[]).Length;
                    else
                        ItemSz = typeof(ValueType).StructLayoutAttribute.Size;
                }

                return m_FileName.Length + ItemSz;
            }
        }

        /// <summary>
        /// Allow the cache to be sorted
        /// </summary>
        int IComparable.CompareTo(object Other)
        {
            // Items compare by file name only, so two items for the same name are equal whatever
            // their data or times.
            return String.Compare(m_FileName, (Other as A5FileCacheItem<ValueType>).m_FileName);
        }

        /// <summary>
        /// Allow the object to be updated while preserving its hash and file status, and keep responsibilities separated
        /// </summary>
        public void Update(ValueType Value)
        {
            // Update also refreshes LastAccess, so replacing a value protects it from the next
            // eviction pass.
            m_FileData = Value;
            m_LastAccess = DateTime.UtcNow;
        }

        /// <summary>
        /// Handle letting us know when this object was last used
        /// </summary>
        public void UpdateAccess()
        {
            m_LastAccess = DateTime.UtcNow;
        }
    }
}
