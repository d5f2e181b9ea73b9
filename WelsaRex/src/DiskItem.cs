using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace WelsaRex
{
    /// <summary>
    /// Represents a file in a directory on a disk
    /// </summary>
    class DiskItem : DataItem
    {
        /// <summary>
        /// Disk container in which this file resides
        /// </summary>
        protected DiskContainer m_LocalContainer;

        /// <summary>
        /// The local container in which this file resides
        /// </summary>
        protected DiskContainer LocalContainer { get { return (m_LocalContainer); } }

        /// <summary>
        /// Media type reading - defined in urlmon.dll
        /// </summary>
        /// <param name="pBC"></param>
        /// <param name="pwzUrl"></param>
        /// <param name="pBuffer"></param>
        /// <param name="cbSize"></param>
        /// <param name="pwzMimeProposed"></param>
        /// <param name="dwMimeFlags"></param>
        /// <param name="ppwzMimeOut"></param>
        /// <param name="dwReserved"></param>
        /// <returns>HResult</returns>
        [DllImport("urlmon.dll", CharSet = CharSet.Auto)]
        private extern static UInt32 FindMimeFromData(UInt32 pBC, [MarshalAs(UnmanagedType.LPStr)] string pwzUrl, [MarshalAs(UnmanagedType.LPArray)] byte[] pBuffer, UInt32 cbSize, [MarshalAs(UnmanagedType.LPStr)] string pwzMimeProposed, UInt32 dwMimeFlags, out IntPtr ppwzMimeOut, UInt32 dwReserved);

        /// <summary>
        /// Initializes a new storage Item described by its name in a directory in a container.
        /// </summary>
        /// <param name="Name">Name of the item/file in the parent container</param>
        /// <param name="ContainerIn">DiskContainer in which this file resides</param>
        internal DiskItem(string Name, DiskContainer ContainerIn) : base(Name, ContainerIn)
        {
            // Kept as a DiskContainer so the disk-specific members of the container can be reached
            // without casting.
            m_LocalContainer = ContainerIn;
        }

        /// <summary>
        /// Returns the complete file name, translating / to \ as needed
        /// </summary>
        /// <returns>Complete file name</returns>
        internal string CompleteFileName
        {
            get
            {
                string FileItemName;
                string ReturnValue;

                // Item names may use forward slashes. For example, "bills/2/a.txt" in container
                // C:\Store becomes C:\Store\bills\2\a.txt.
                FileItemName = Name.Replace(@"/", @"\");

                // Path.Combine returns FileItemName alone when it is rooted, so a rooted name
                // escapes the container folder.
                ReturnValue = System.IO.Path.Combine(LocalContainer.Name, FileItemName);

                return ReturnValue;
            }
        }

        /// <summary>
        /// Returns an absolute path to this item in the form of the file:// scheme
        /// </summary>
        public override string AbsolutePath
        {
            get
            {
                return (@"file://" + CompleteFileName);
            }
        }

        /// <summary>
        /// Ensures that any required directories on a native file system exist 
        /// </summary>
        /// <example>
        /// <code>
        /// MyDiskConnection.EnsureDirectoryExists();
        /// </code>
        /// </example>
        protected void EnsureDirectoryExists(string TargetName = null)
        {
            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    // With no target given, the folder that holds this item's own file is created.
                    string LocalTargetName = string.IsNullOrEmpty(TargetName) ? Path.GetDirectoryName(CompleteFileName) : TargetName;

                    // CreateDirectory also creates any missing parent folders.
                    if (!Directory.Exists(LocalTargetName))
                        Directory.CreateDirectory(LocalTargetName);
                }
            }
            catch (Exception ex)
            {
                // Failures are recorded in CallResult rather than thrown. Callers must check
                // CallResult.
                CallResult = new CallResult(ex);
            }
            finally
            {
                // Disposing ends the impersonation. Errors from it are swallowed so they cannot
                // replace the CallResult of the operation.
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
        }

        /// <summary>
        /// Fetch content type - inferred from the leading bytes of the file.
        /// Fetch slows access time.
        /// </summary>
        /// <param name="FileName">File Name</param>
        /// <returns>Type of the file</returns>
        protected string InferContentTypeFromFileName(string FileName)
        {
            // This value is returned when the file cannot be read or the type cannot be found.
            string ReturnValue = "unknown/unknown";

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    // Determine the content type from the content of the file
                    // Check for valid filespec

                    string ItemExtension = System.IO.Path.GetExtension(FileName).ToLower();

                    if (!System.IO.File.Exists(FileName))
                        throw new System.IO.FileNotFoundException(FileName + " not found");

                    // The buffer is always 256 bytes and is passed whole. For a shorter file, the
                    // unread tail stays zero.
                    byte[] HeadStream = new byte[256];

                    using (FileStream InFileStream = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // Only the first 256 bytes are read, to limit the cost of each
                        // content-type lookup.
                        if (InFileStream.Length >= 256)
                            InFileStream.Read(HeadStream, 0, 256);
                        else
                            InFileStream.Read(HeadStream, 0, (int)InFileStream.Length);
                    }

                    try
                    {
                        IntPtr p;

                        // On success, p holds a pointer to a Unicode string allocated by the
                        // call. It is copied into a managed string and then freed.
                        FindMimeFromData(0, null, HeadStream, 256, null, 0, out p, 0);
                        ReturnValue = Marshal.PtrToStringUni(p);
                        Marshal.FreeCoTaskMem(p);
                    }
                    catch (Exception)
                    {
                        ;    // Keep the content type found so far
                    }
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (ReturnValue);
        }

        ///<summary>Content type the underlying file system believes it to be 
        ///</summary>
        public override string ContentType
        {
            // Every read of this property opens the file and probes its first bytes under
            // impersonation.
            get { return (InferContentTypeFromFileName(CompleteFileName)); }
        }

        /// <summary>
        /// Current size of the underlying file
        /// </summary>
        public override long Size
        {
            get
            {
                // Throws when the file is missing, whereas ModifiedTime returns DateTime.MinValue
                // in that case.
                return (new FileInfo(CompleteFileName).Length);
            }
        }
        /// <summary>
        /// Last time the file was modified in UTC/GMT time, if it exists, or DateTime.MinValue
        /// </summary>
        public override DateTime ModifiedTime
        {
            get
            {
                if (!System.IO.File.Exists(CompleteFileName))
                    return (DateTime.MinValue);

                return (File.GetLastWriteTimeUtc(CompleteFileName));
            }
        }
        /// <summary>
        /// Does the underlying file exist
        /// </summary>
        public override bool Exists
        {
            get { return (System.IO.File.Exists(CompleteFileName)); }
        }

        /// <summary>
        /// Copy this item to another cloud file
        /// </summary>
        /// <param name="TargetContainer">Target container</param>
        /// <param name="ItemName">Storage Item to write to</param>
        /// <returns>Success state</returns>
        public override bool CopyTo(DataContainer TargetContainer, string ItemName)
        {
            DataItem CloudItem = null;

            // When the target cannot supply the item, the method returns false without setting
            // CallResult here.
            if (!TargetContainer.ReferenceItem(out CloudItem, ItemName))
                return (false);

            // A disk-to-disk copy is a plain file copy that overwrites the target. Other targets
            // take the content through SetFromFile, using this file's inferred content type.
            if (CloudItem is DiskItem)
            {
                try
                {
                    string TargetName = (CloudItem as DiskItem).CompleteFileName;
                    string TargetDirectory = System.IO.Path.GetDirectoryName(TargetName);

                    // Missing parent folders of the target are created first, so File.Copy does
                    // not fail on a new subfolder.
                    if (!System.IO.Directory.Exists(TargetDirectory))
                        System.IO.Directory.CreateDirectory(TargetDirectory);

                    // This copy runs without taking the storage connection of either container.
                    System.IO.File.Copy(this.CompleteFileName, TargetName, true);
                }
                catch (Exception ex)
                {
                    m_CallResult = new CallResult(ex);
                    return (false);
                }
            }
            else if (!CloudItem.SetFromFile(CompleteFileName, ContentType))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Delete the underlying file
        /// </summary>
        /// <returns>true if the operation succeeded</returns>
        public override bool Delete()
        {
            SecurityImpersonation ClosingImpersonation = null;

            // Earlier errors are cleared so the return value reflects only this call.
            ClearErrors();

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                // A missing file is not an error, so Delete returns true in that case.
                if (CallResult.Success)
                    if (File.Exists(CompleteFileName))
                        File.Delete(CompleteFileName);
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }
        /// <summary>
        /// Fetch the content of the file into a byte array
        /// </summary>
        /// <param name="Data">Byte array returned</param>
        /// <param name="ContentTypeResult">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        public override bool Get(ref byte[] Data, ref string ContentTypeResult)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                    using (System.IO.Stream ExistingFileStream = System.IO.File.OpenRead(CompleteFileName))
                        try
                        {
                            using (System.IO.BinaryReader BStream = new System.IO.BinaryReader(ExistingFileStream))
                            {
                                // The length is captured before reading so that both events report
                                // the same value.
                                long DataLength = ExistingFileStream.Length;

                                // Raise the DataStart event

                                FireStartEvent("Get", DataLength);

                                // The cast to int limits this method to files smaller than 2 GB.
                                Data = BStream.ReadBytes((int)ExistingFileStream.Length);
                                BStream.Close();
                                ExistingFileStream.Close();

                                ContentTypeResult = ContentType;

                                FireCompleteEvent("Get", DataLength);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rethrown so that the outer catch records the failure in CallResult.
                            throw (ex);
                        }
                        finally
                        {
                            ExistingFileStream.Close();
                        }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Fetch the content of this file as a string
        /// </summary>
        /// <param name="Data">String returned. Will be UTF-8 encoded</param>
        /// <param name="ContentTypeResult">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        public override bool Get(ref string Data, ref string ContentTypeResult)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                    using (System.IO.Stream ExistingFileStream = System.IO.File.OpenRead(CompleteFileName))
                        try
                        {
                            // With detectEncoding set to true, a byte order mark in the file
                            // overrides UTF-8.
                            using (System.IO.StreamReader BStream = new System.IO.StreamReader(ExistingFileStream, UTF8Encoding.UTF8, true))
                            {
                                long DataLength = ExistingFileStream.Length;

                                // Raise the DataStart event

                                FireStartEvent("Get", DataLength);

                                Data = BStream.ReadToEnd();
                                BStream.Close();
                                ExistingFileStream.Close();

                                ContentTypeResult = ContentType;

                                FireCompleteEvent("Get", DataLength);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw (ex);
                        }
                        finally
                        {
                            ExistingFileStream.Close();
                        }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write the contents of this file to a stream
        /// </summary>
        /// <param name="Data">System.IO.Stream in which to write the data</param>
        /// <param name="LengthReturned">Length of the data returned</param>
        /// <param name="ContentTypeResult">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        public override bool WriteToStream(System.IO.Stream Data, ref double LengthReturned, ref string ContentTypeResult)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    // The file is opened once only to measure its length, then reopened for the
                    // copy. The file can change in between.
                    System.IO.Stream RetrieveStream = System.IO.File.OpenRead(CompleteFileName);

                    long DataLength = RetrieveStream.Length;
                    RetrieveStream.Close();

                    FireStartEvent("Get", DataLength);

                    // This reports the length measured at the first open, not the number of bytes
                    // actually copied.
                    LengthReturned = DataLength;
                    ContentTypeResult = ContentType;

                    RetrieveStream = System.IO.File.OpenRead(CompleteFileName);

                    try
                    {
                        // Copying starts at the current position of Data and leaves that stream
                        // open.
                        RetrieveStream.CopyTo(Data);
                    }
                    finally
                    {
                        RetrieveStream.Close();
                    }

                    FireCompleteEvent("Get", DataLength);
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write the contents of this file to another file
        /// </summary>
        /// <param name="TargetPath">Full path name of the file to which to write</param>
        /// <returns>true if the operation succeeded</returns>
        public override bool  SaveToFile(string TargetPath)
        {
 	        ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                // If this fails, its CallResult is overwritten further down, and File.Create then
                // throws into the outer catch.
                EnsureDirectoryExists(System.IO.Path.GetDirectoryName(TargetPath));

                // The target is created, or truncated, before the storage connection is taken, so
                // it is written under the caller's own identity.
                using (System.IO.Stream OpenTargetFile = System.IO.File.Create(TargetPath))
                {
                    try
                    {
                        CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                        if (CallResult.Success)

                            using (System.IO.Stream ExistingFileStream = System.IO.File.OpenRead(CompleteFileName))
                                try
                                {
                                    long DataLength = ExistingFileStream.Length;

                                    // Raise the DataStart event

                                    FireStartEvent("Get", DataLength);

                                    ExistingFileStream.CopyTo(OpenTargetFile);

                                    // Raise the DataComplete event

                                    FireCompleteEvent("Get", DataLength);
                                }
                                catch (Exception ex)
                                {
                                    throw (ex);
                                }
                                finally
                                {
                                    ExistingFileStream.Close();
                                }
                    }
                    catch (Exception ex)
                    {
                        throw (ex);
                    }
                    finally
                    {
                        OpenTargetFile.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write a string to this file
        /// </summary>
        /// <param name="Source">String source of the data - always UTF-8 encoded</param>
        /// <param name="ContentTypeIn">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        /// 
        public override bool Set(string Source, string ContentTypeIn)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    // Raise the DataStart event

                    FireStartEvent("Set", Source.Length);

                    // The folder is created under the container's identity, because impersonation
                    // is already active here.
                    EnsureDirectoryExists();

                    // WriteAllText writes UTF-8 without a byte order mark, replacing any existing
                    // file.
                    System.IO.File.WriteAllText(CompleteFileName, Source);

                    FireCompleteEvent("Set", Source.Length);
                }

            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write an array of bytes to this file
        /// </summary>
        /// <param name="Source">Byte array source of the data</param>
        /// <param name="ContentTypeIn">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        /// 
        public override bool Set(byte[] Source, string ContentTypeIn)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    // For a byte array, the reported length is the exact byte count.
                    FireStartEvent("Set", Source.Length);

                    EnsureDirectoryExists();

                    System.IO.File.WriteAllBytes(CompleteFileName, Source);

                    // Raise the DataComplete event

                    FireCompleteEvent("Set", Source.Length);
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write a Stream to this file
        /// </summary>
        /// <param name="Source">Stream to read content from</param>
        /// <param name="ContentTypeIn">Content type expected</param>
        /// <returns>true if the operation succeeded</returns>
        /// 
        public override bool Set(System.IO.Stream Source, string ContentTypeIn)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    EnsureDirectoryExists();

                    using (System.IO.Stream OpenTargetFile = System.IO.File.Create(CompleteFileName))
                    {
                        try
                        {
                            // Raise the DataStart event

                            // A stream that cannot seek has no length; its total is given as -1.
                            FireStartEvent("Set", Source.CanSeek ? Source.Length : -1);

                            // Copying starts at the current position of Source, not at its
                            // beginning.
                            Source.CopyTo(OpenTargetFile);

                            OpenTargetFile.Close();

                            // Raise the DataComplete event

                            FireCompleteEvent("Set", Source.CanSeek ? Source.Length : -1);
                        }
                        catch (Exception)
                        {
                            try
                            {
                                OpenTargetFile.Close();
                            }
                            catch (Exception)
                            {
                                ;       // Ignore secondary close error
                            }

                            // The partial file is removed so that a failed write leaves no
                            // truncated content behind.
                            try
                            {
                                System.IO.File.Delete(CompleteFileName);
                            }
                            catch (Exception)
                            {
                                ;       // Ignore primary error
                            }

                            // A bare throw keeps the original exception and stack for the outer
                            // catch.
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }

        /// <summary>
        /// Write a file to this file
        /// </summary>
        /// <param name="SourcePath">Path of the file to use in writing</param>
        /// <param name="ContentTypeIn">Content type expected</param>
        /// <param name="Offset">Starting offset in the source file</param>
        /// <param name="LengthRequested">Amount of data to read from source if greater than 0, otherwise entire file</param>
        /// <returns>true if the operation succeeded</returns>

        public override bool SetFromFile(string SourcePath, string ContentTypeIn, long Offset = 0, long LengthRequested = -1)
        {
            ClearErrors();

            SecurityImpersonation ClosingImpersonation = null;

            try
            {
                CallResult = LocalContainer.GetStorageConnection(out ClosingImpersonation);

                if (CallResult.Success)
                {
                    EnsureDirectoryExists();

                    // The target is created while the container identity is in effect.
                    using (System.IO.Stream OpenTargetFile = System.IO.File.Create(CompleteFileName))
                    {
                        try
                        {
                           // Impersonation is reverted before the source is opened, so the source
                           // is read under the caller's own identity.
                           ClosingImpersonation.RevertImpersonation();

                            // FileShare.ReadWrite lets the source be read while another process
                            // still has it open for writing.
                            using (System.IO.Stream ExistingFileStream = System.IO.File.Open(SourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            {
                                try
                                {
                                    // Raise the DataStart event

                                    FireStartEvent("Set", ExistingFileStream.Length);

                                    // The chunked path runs only when a range is requested;
                                    // otherwise the whole file is streamed.
                                    if (LengthRequested > 0 || Offset > 0)
                                    {
                                        const int BUFFER_SIZE = 4096;
                                        // With an offset but no length, the budget is the whole
                                        // file, and the loop stops at end of stream. For example,
                                        // offset 100 in a 1000-byte file copies 900 bytes.
                                        long RemainingBytes = LengthRequested > 0 ? LengthRequested : ExistingFileStream.Length;

                                        if (Offset > 0)
                                            ExistingFileStream.Seek(Offset, SeekOrigin.Begin);

                                        byte[] streamBuffer = new byte[BUFFER_SIZE];

                                        while (RemainingBytes > 0)
                                        {
                                            int bytesRead = ExistingFileStream.Read(streamBuffer, 0, streamBuffer.Length);

                                            if (bytesRead <= 0)
                                                // Reached end of stream.
                                                break;

                                            // The last chunk is trimmed to the budget. For
                                            // example, a request for 5000 bytes writes 4096 bytes
                                            // and then 904 bytes.
                                            int LengthToWrite = bytesRead < RemainingBytes ? bytesRead : (int) RemainingBytes;

                                            OpenTargetFile.Write(streamBuffer, 0, LengthToWrite);

                                            RemainingBytes -= LengthToWrite;
                                        }
                                    }
                                    else
                                        // Transfer it all
                                        ExistingFileStream.CopyTo(OpenTargetFile);

                                    // Raise the DataComplete event

                                    FireCompleteEvent("Set", ExistingFileStream.Length);
                                }
                                catch (Exception ex)
                                {
                                    throw (ex);
                                }
                                finally
                                {
                                    ExistingFileStream.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw (ex);
                        }
                        finally
                        {
                            // The target stream is closed here even after a failure; the partly
                            // written target file is not deleted.
                            OpenTargetFile.Close();             // needed to ensure postconditions - stream should be closed
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CallResult = new CallResult(ex);
            }
            finally
            {
                if (ClosingImpersonation != null)
                {
                    try
                    {
                        ClosingImpersonation.Dispose();
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            return (CallResult.Success);
        }
    }
}
