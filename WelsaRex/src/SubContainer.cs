/*
 * Scopes a DataContainer to one path prefix, so that work can be split by prefix. Every relative
 * path given to it becomes Prefix + "/" + path before it reaches the container. The static Open
 * methods open the underlying DataContainer and wrap it. The methods that read, write, save or
 * delete one item all follow one pattern. Each resets CallResult, references the item through the
 * container and calls the DataItem. On failure it copies the item's or container's CallResult,
 * turns any thrown exception into an unexpected-error result, and returns CallResult.Success.
 * Listings strip the prefix again, so the names they return can be passed back to these methods or
 * to another SubContainer with a different prefix.
 */
using System;
using System.IO;

namespace WelsaRex
{
    /// <summary>
    /// A logical group of data in a container.  Used to "divide and conquer" for multithreaded work 
    /// in a given container.  For example, a reference to a "folder" within Azure, or a prefix within S3.
    /// </summary>
    public class SubContainer
    {
        /// <summary>
        /// Shared by every operation. After a failed container call, the container's CallResult is
        /// copied into this object's.
        /// </summary>
        protected DataContainer m_Container;
        /// <summary>
        /// Operations that reset call this first, so the Success they return reflects only that
        /// call and not an earlier failure.
        /// </summary>
        protected void ClearErrors()
        {
            m_CallResult = new CallResult();
        }

        #region Properties

        public CallResult CallResult
        {
            get {return m_CallResult;}
            protected set { m_CallResult = value;}
        }
        protected CallResult m_CallResult = new CallResult();

        public string   Prefix { get { return m_Prefix; } }  
        protected string m_Prefix = string.Empty;

        public DataContainer Container { get { return m_Container; } } 

        /// <summary>
        /// Example: Prefix "data" and TargetPath "a.txt" give "data/a.txt", and an empty Prefix
        /// gives "/a.txt". ReferenceItem builds the same string inline.
        /// </summary>
        public string FullPath (string TargetPath)
        {
            return Prefix + "/" + TargetPath; 
        }

        #endregion
        #region Lifecycle

        /// <summary>
        /// Takes the opened container and the prefix as given. A prefix that ends in a slash yields
        /// a double slash in every path, because one is always added.
        /// </summary>
        internal SubContainer (DataContainer Container, string Prefix)
        {
            m_Container = Container;
            m_Prefix  = Prefix;
        }
        
        /// <summary>
        /// Same as the overload below, but with no name cache. Passphrase is passed through and
        /// defaults to an empty string rather than null.
        /// </summary>
        static public CallResult Open(
                   out SubContainer Container, 
                   string           ConnectionStringIn,
                   string           Prefix,  
                   string           Passphrase = "")
        {
            return Open(out Container, null, ConnectionStringIn, Prefix, Passphrase);
        }

        /// <summary>
        /// Open a given container.  Must be done before any other work
        /// can be done with this object.
        /// </summary>
        static public CallResult Open
        (
             out   SubContainer SubContainerResult,
             NameCache Cache,
             string   ConnectionString,
             string Prefix,  
             string PassPhrase = null
        )
        {
            // The out value stays null whenever the container fails to open, so callers must check
            // the returned result before using it.
            SubContainerResult = null;

            DataContainer Container = null;
            CallResult DCResult =  DataContainer.Open(out Container,  Cache, ConnectionString, PassPhrase);
            if (DCResult.Success)
            {
                SubContainerResult = new SubContainer(Container, Prefix);
            }
            // The container's own result is returned. The new SubContainer starts with a fresh,
            // successful CallResult.
            return DCResult; 
        }

        #endregion

        #region Content manipulation methods

        /// <summary>
        /// Remove all items whose path begins with Prefix
        /// </summary>
        /// <returns></returns>
        public bool Purge()
        {
            ClearErrors();

            // Get the full list of items
            string ResultString = String.Empty;
            // Lists directly on the container rather than through this class's ListItems. The
            // names therefore keep their full prefix and can be handed to the container's
            // DeleteItem unchanged.
            if (!m_Container.ListItems(out ResultString, Prefix + "/"))
            {
                CallResult = m_Container.CallResult;
                return false;
            }

            // Convert the list string to an array
            String[] Delimiters = {"\r\n"};  
            string[] ItemList = ResultString.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);
            foreach (string CurrentItem in ItemList)
            {
                // Deletion stops at the first failure and carries the container's error, leaving
                // earlier items already removed. An empty listing returns true.
                if (!m_Container.DeleteItem(CurrentItem))
                {
                    CallResult = m_Container.CallResult;
                    return false;
                }
            }

            return true;
        }

        public bool CopyItemTo(SubContainer TargetContainer, string ItemName)
        {
            // The same relative name is used under both prefixes. The result is returned but this
            // CallResult is not updated; the container's holds the error.
            return m_Container.CopyItemTo(FullPath(ItemName), TargetContainer.m_Container, TargetContainer.FullPath(ItemName));
        }

        public bool CopyContentsTo (SubContainer TargetContainer)
        {
            ClearErrors();
            string[] Items;
            // Uses the array overload, whose names are relative to this prefix, so CopyItemTo can
            // rebuild the full path under each of the two prefixes. A listing failure returns
            // false with the container's error already in CallResult.
            if (!ListItems(out Items))
            {
                return false;
            }
            foreach (string CurrentItem in Items)
            {
                // Every item is tried; a failed copy is kept as the result.
                if (!CopyItemTo (TargetContainer, CurrentItem))
                {
                    CallResult = m_Container.CallResult;
                }
            }
            // Returns false when any copy failed, and CallResult then holds the error of the last
            // failed copy.
            return CallResult.Success;
        }

        public bool CopyNewContentsTo (SubContainer TargetContainer)
        {
            ClearErrors();
            string[] Items;
            if (!ListItems(out Items))
            {
                return false;
            }
            foreach (string Item in Items)
            {
                bool NewItem = true;
                // ItemExists returns false both for a missing item and for a failed reference, and
                // either way the item is copied. A failed reference sets the target's CallResult,
                // not this one.
                if (TargetContainer.ItemExists(Item))
                {
                    // The lookups below return DateTime.MinValue or -1 when an item cannot be
                    // referenced, instead of failing. Example: a 100-byte source against a
                    // 120-byte target, modified at the same time or later, is skipped. The same
                    // target at 100 bytes, or one older than the source, is copied again.
                    DateTime SourceModifiedTime = ItemModifiedTime(Item);
                    DateTime TargetModifiedTime = TargetContainer.ItemModifiedTime(Item);
                    long     SourceSize = ItemSize(Item);
                    long     TargetSize = TargetContainer.ItemSize(Item);

                    // Logic: if the item is newer at source or has not shrunk then it will be
                    // overwritten.  Otherwise there is no need to copy.
                    if (TargetModifiedTime >= SourceModifiedTime && TargetSize > SourceSize)
                    {
                        NewItem = false;
                    }
                }
                if (NewItem)
                {
                    // As in CopyContentsTo, a failed copy is kept as the result.
                    if (!CopyItemTo(TargetContainer, Item))
                    {
                        CallResult = m_Container.CallResult;
                    }
                }
            }
            return CallResult.Success;
        }

        public bool DeleteItem(string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                // When ReferenceItem fails, it leaves the container's error in CallResult; the
                // other item methods below rely on the same.
                if (ReferenceItem (out Item, TargetPath))
                {
                    if (!Item.Delete())
                    {
                        CallResult = Item.CallResult;
                    }
                }
                
            }
            catch (Exception E )
            {
                // Exceptions from referencing or deleting become an unexpected-error result, with
                // the message chain and stack trace in NativeText. The other item methods below do
                // the same.
                CallResult = new CallResult(E);  
            }
            return CallResult.Success;
        }

        public bool GetItem (ref byte[] Data, ref string ContentType, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    // Data and ContentType are passed by reference to the item's Get.
                    if (!Item.Get (ref Data, ref ContentType))
                    {
                        CallResult  = Item.CallResult;
                    }
                }
                
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }
            return CallResult.Success;
        }

        public bool GetItem (ref string Data, ref string ContentType, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    if (!Item.Get (ref Data, ref ContentType))
                    {
                        CallResult    = Item.CallResult;
                    }
                }
                
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }
            return CallResult.Success;
        }

        public bool WriteItemToStream
        (
            Stream Data, 
            ref    double LengthReturned, 
            ref    string ContentType, 
            string TargetPath
        )
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    // The stream is written by the item and is not closed or disposed here.
                    // LengthReturned, a double, is passed by reference to the item.
                    if (!Item.WriteToStream(Data, ref LengthReturned, ref ContentType))
                    {
                        CallResult = Item.CallResult;
                    }
                }
                
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);  
            }
            return CallResult.Success;
        }
        
        /// <summary>
        /// Determine if a named item exists within this specific container.
        /// </summary>
        /// <param name="TargetPath"></param>
        /// <returns></returns>
        public bool ItemExists(string TargetPath)
        {
            DataItem TargetDataItem = null;
            // Exists is read only after referencing succeeds; otherwise the result is false and
            // CallResult holds the container's error. CallResult is not reset first, so after a
            // success it still shows any earlier error.
            return ReferenceItem (out TargetDataItem, TargetPath) && TargetDataItem.Exists;
        }

        /// <summary>
        /// ItemModifiedTime isn't an error result because it returns a valid date, but in this case DateTime.MinValue, 
        /// seems appropriate for our needs at this time.  
        /// </summary>
        /// <param name="TargetPath"></param>
        /// <returns></returns>
        public DateTime ItemModifiedTime(string TargetPath)
        {
            DataItem TargetDataItem = null;
            DateTime ModifiedTime = DateTime.MinValue;
            // Calls the container directly with the full path. A failed reference therefore leaves
            // this object's CallResult untouched and shows only as DateTime.MinValue.
            if (m_Container.ReferenceItem (out TargetDataItem, FullPath(TargetPath)))
            {
                ModifiedTime = TargetDataItem.ModifiedTime;
            }
            return ModifiedTime;
        }

        /// <summary>
        /// ItemSize isn't an error result because it returns a valid size, but will return -1 to indicate
        /// the size couldn't be obtained.  Given the nature of fetching size, it should arguably never
        /// return -1, but at this time, this was intended to be a convenience method.
        /// </summary>
        /// <param name="TargetPath"></param>
        /// <returns></returns>

        public long ItemSize(string TargetPath)
        {
            DataItem TargetDataItem = null;
            long Size = -1;
            // As in ItemModifiedTime, a failure changes no CallResult here and shows only as the
            // -1 size.
            if (m_Container.ReferenceItem (out TargetDataItem, FullPath(TargetPath)))
            {
                Size = TargetDataItem.Size;
            }

            return Size;
        }

        internal bool ListItems(out String[] List, String UserPrefix=null)
        {
            List = null;
            ClearErrors();
            string ResultString = String.Empty;

            // The string overload below already copies the container's error on failure, and the
            // next line assigns the same result again.
            if (!ListItems(out ResultString, UserPrefix))
            {

                CallResult = m_Container.CallResult;
                return false;
            }
            String[] Delimiters = {"\r\n"};  
            // Empty entries are removed, so the trailing CRLF and any blank lines give no names.
            // An empty listing yields an empty array.
            List = ResultString.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);

            return true;
        }

        public bool ListItems(out String ResultString, String UserPrefix=null)
        {
            // This overload neither resets CallResult nor catches exceptions.
            ResultString = "";
            string FullListString = String.Empty;
            // With no UserPrefix, the container is asked for Prefix + "/", so only items under
            // this prefix are listed. Example: Prefix "data" and UserPrefix "img" list "data/img",
            // and a returned "data/img/a.png" becomes "img/a.png".
            string FullPrefix = FullPath(String.IsNullOrEmpty(UserPrefix) ? "" : UserPrefix);

            if (!m_Container.ListItems(out FullListString, FullPrefix))
            {

                CallResult = m_Container.CallResult;
                return false;
            }

            String[] Delimiters = {"\r\n"};  
            string[] FullList = FullListString.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries);
            var ResultStringBuilder = new System.Text.StringBuilder(4096);
            foreach (string Current in FullList)
            {
                // Each listed name must be at least Prefix.Length + 1 characters long, or
                // Substring throws ArgumentOutOfRangeException. The first Prefix.Length + 1
                // characters are dropped without checking that they match.
                ResultStringBuilder.Append(Current.Substring(Prefix.Length + 1)).Append("\r\n");
            }
            // Every line, the last one too, ends with CRLF; the array overload removes the
            // empty last entry.
            ResultString = ResultStringBuilder.ToString();
            return true;
        }

        public bool ReferenceItem(out DataItem Item, string TargetPath)
        {
            // Does not reset CallResult, so on success any earlier error stays; this is why the
            // callers reset first.
            bool Referenced = m_Container.ReferenceItem(out Item, Prefix + "/" + TargetPath);
            if (!Referenced) CallResult = m_Container.CallResult;
            return Referenced;
        }

        public bool SaveItemToFile (string SourcePath, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                // SourcePath is relative to this prefix, while TargetPath is handed to the item's
                // SaveToFile unchanged.
                if (ReferenceItem (out Item, SourcePath))
                {
                    if (!Item.SaveToFile(TargetPath))
                    {
                        CallResult = Item.CallResult;
                    }
                }
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }
            return CallResult.Success;
        }

        public bool SetItem(byte[] Source, string ContentType, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    if (!Item.Set(Source, ContentType))
                    {
                        CallResult = Item.CallResult;
                    }
                }
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);  
            }
            return CallResult.Success;
        }

        public bool SetItem(string Source, string ContentType, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    if (!Item.Set(Source, ContentType))
                    {
                        CallResult = Item.CallResult;
                    }
                }
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }
            return CallResult.Success;
        }

        public bool SetItem(Stream Source, string ContentType, string TargetPath)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    if (!Item.Set(Source, ContentType))
                    {
                        CallResult = Item.CallResult;
                    }
                }
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }

            return CallResult.Success;
        }

        public bool SetItemFromFile(string Source, string ContentType, string TargetPath, long Offset = 0, long Length = -1)
        {
            try
            {
                ClearErrors();
                DataItem Item = null;
                if (ReferenceItem (out Item, TargetPath))
                {
                    // Source, Offset and Length are handed through unchanged and without the
                    // prefix. Only TargetPath is resolved inside this container.
                    if (!Item.SetFromFile (Source, ContentType, Offset, Length))
                    {
                        CallResult = Item.CallResult;
                    }
                }
            }
            catch (Exception E)
            {
                CallResult = new CallResult(E);
            }
            return CallResult.Success;
        }
        #endregion
    }
}
