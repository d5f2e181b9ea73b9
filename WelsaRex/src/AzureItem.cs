// This class processes data items stored in Azure Blob Storage.
// These can also be streamed for performance. 
// Files can also be uploaded and downloaded to/from disk. 

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;

namespace WelsaRex
{

    /// <summary>
    /// Blob-backed data item. Reads and writes go through the container's request options with no
    /// library retries, so a timeout or transient fault surfaces as a failed call and is recorded
    /// in CallResult rather than retried.
    /// </summary>
    internal class AzureItem : DataItem
    {
        // Block size constant
        const int BlockSize = 256 * 1024; //256k

        // Saved own container reference
        private AzureContainer m_LocalContainer;

        // Microsoft cloud blob reference object
        protected ICloudBlob m_BlobReference = null;
        protected AzureContainer LocalContainer { get { return m_LocalContainer; } }
        /// <summary>
        /// A new options object is built on every access, so a changed Timeout property in the
        /// container takes effect on the next request.
        /// </summary>
        protected BlobRequestOptions BlobRequestGetOptions
        {
            get
            {
                return new BlobRequestOptions()
                {
                    ServerTimeout = LocalContainer.Timeout,
                    RetryPolicy = new NoRetry() // Do not use Microsoft retry
                };
            }
        }
        protected BlobRequestOptions BlobRequestSetOptions
        {
            get
            {
                return new BlobRequestOptions()
                {
                    ServerTimeout = LocalContainer.Timeout,
                    RetryPolicy = new NoRetry() // Do not use Microsoft retry
                };
            }
        }
        /// <summary>
        /// Resolved lazily from the server on first use and then cached for the life of this item,
        /// so properties read later reflect the state at that fetch unless FetchAttributes is
        /// called again.
        /// </summary>
        protected ICloudBlob BlobReference
        {
            get
            {
                // Optimize
                if (m_BlobReference == null)
                {
                    //Create the blob reference
                    m_BlobReference = LocalContainer.Container.GetBlobReferenceFromServer(Name);
                    // A failure fetching attributes is swallowed so that the reference is still
                    // cached; property reads may then return default values.
                    if (m_BlobReference != null)
                    {
                        // Get attributes - we have fail silently here
                        try { m_BlobReference.FetchAttributes(); }
                        catch (Exception) { }
                    }
                }

                // Return the reference
                return m_BlobReference;
            }
        }

        internal AzureItem(string NameIn, AzureContainer ContainerIn) : base(NameIn, ContainerIn)
        {
            // Save the container too
            this.m_LocalContainer = ContainerIn;
        }

        public override string ContentType
        {
            get
            {
                return BlobReference.Properties.ContentType;
            }
        }

        public override Int64 Size
        {
            get
            {
                return BlobReference.Properties.Length;
            }
        }

        public override DateTime ModifiedTime
        {
            get
            {
                // LastModified is nullable; this throws if the service has not supplied it.
                return BlobReference.Properties.LastModified.Value.ToUniversalTime().DateTime;
            }
        }

        /// <summary>
        /// Each call goes to the server. A 404 means the blob is absent and gives false; any other
        /// storage error is rethrown to the caller.
        /// </summary>
        public override bool Exists
        {
            get
            {
                // Refetch data
                try { BlobReference.FetchAttributes(); return true; }
                catch (StorageException Ex)
                {
                    // Only "not found" maps to false; timeouts and authorisation failures must not
                    // be reported as a missing blob.
                    if (Ex.RequestInformation.HttpStatusCode == 404) return false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Built by string concatenation, so it relies on BlobEndPoint ending in a slash, as
        /// AbsoluteUri does for an endpoint root.
        /// </summary>
        public override string AbsolutePath
        {
            get
            {
                // We should return the complete URI, from the Azure client
                return LocalContainer.BlobEndPoint + this.Container.Name + "/" + this.Name;
            }
        }

        /// <summary>
        /// Writes the content type to the service and then refreshes the cached attributes so later
        /// ContentType reads match.
        /// </summary>
        public void SetContentType(string ContentTypeIn)
        {
            // Set the property
            BlobReference.Properties.ContentType = ContentTypeIn;

            // Update the Azure content type with options
            BlobReference.SetProperties(null, BlobRequestSetOptions);

            // Update local
            BlobReference.FetchAttributes();
        }

        /// <summary>
        /// Disk targets receive the blob directly; any other target goes through a temp file, which
        /// is deleted in every case, including on failure.
        /// </summary>
        public override bool CopyTo(DataContainer TargetContainer, string ItemName)
        {
            DataItem TargetItem = null;

            // Find the remote type 
            if (!TargetContainer.ReferenceItem(out TargetItem, ItemName)) return false;

            // Local? 
            if (TargetItem is DiskItem)
            {
                // To save time - if it is disk, we can save directly. 
                return this.SaveToFile((TargetItem as DiskItem).CompleteFileName);
            }
            else
            {
                // Save to a temp file then to destination.
                string TargetTempFile = Path.GetTempFileName();
                // ContentType is read before the temp file is handed on, and the whole range
                // (offset 0, length -1) is copied.
                try
                {
                    // Save to the local file
                    if (this.SaveToFile(TargetTempFile))
                        if (TargetItem.SetFromFile(TargetTempFile, this.ContentType, 0, -1))
                            return true;
                }
                catch (Exception Ex) { this.CallResult = new CallResult(Ex); }
                finally { if (File.Exists(TargetTempFile)) File.Delete(TargetTempFile); }
                // Reached when either step reports failure; that step has already set CallResult.
                return false;
            }
        }

        /// <summary>
        /// Deleting a blob that is already gone counts as success: a 404 is not recorded as an
        /// error.
        /// </summary>
        public override bool Delete()
        {
            // Clear
            try
            {
                ClearErrors();
                this.BlobReference.DeleteIfExists(Microsoft.WindowsAzure.Storage.Blob.DeleteSnapshotsOption.None);
            }
            catch (StorageException Exx)
            {
                if (Exx.RequestInformation.HttpStatusCode != 404)
                    CallResult = new CallResult(Exx);
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            return CallResult.Success;
        }

        // Downloads to a stream.
        protected void DownloadToStream(ref String ContentTypeResult, Stream OutputStream)
        {
            try
            {
                // Safety
                byte[] Buffer = new byte[BlockSize];
                int Blocks = 0;
                // An int counter caps this loop's byte count at about 2 GB.
                int TotalDone = 0;
                long Total = 0;

                // Result stream download
                Stream BlobStream = this.BlobReference.OpenRead(null, this.BlobRequestGetOptions);
                Total = BlobStream.Length;

                // Start
                FireStartEvent("Get", Total);

                // Write to the stream
                while (TotalDone < Total)
                {
                    // Write the chunk
                    int Done = BlobStream.Read(Buffer, 0, BlockSize);
                    if (Done < 1) break;

                    // Set count
                    TotalDone += Done;

                    // Write to the stream
                    OutputStream.Write(Buffer, 0, Done);

                    // Notify
                    FireProgressEvent("Get", TotalDone, this.Size);

                    // Counts chunks only; nothing reads it after the loop.
                    Blocks++;
                }
                BlobStream.Close();

                // Content Type
                ContentTypeResult = this.ContentType;

                // Done
                FireCompleteEvent("Get", Total);
            }
            catch (Exception Ex) { throw Ex; }
        }


        /// <summary>
        /// Buffers the whole blob in memory and returns all that was downloaded.
        /// </summary>
        public override bool Get(ref byte[] Data, ref string ContentTypeResult)
        {
            try
            {
                // Clear
                ClearErrors();

                // Get total
                long Total = this.Size;

                // Start
                FireStartEvent("Get", Total);

                // Stream for copy
                Stream CopyStream = new MemoryStream();

                //Get
                BlobReference.DownloadToStream(CopyStream, null, BlobRequestGetOptions);

                // Must seek to start
                CopyStream.Seek(0, SeekOrigin.Begin);

                // Create a local stream
                BinaryReader Reader = new BinaryReader(CopyStream);

                // Read bytes
                Data = Reader.ReadBytes((int)CopyStream.Length);
                // Read after the download so it comes from the cached reference attributes.
                ContentTypeResult = this.ContentType;

                // Done
                FireCompleteEvent("Get", Total);
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }

            return CallResult.Success;
        }

        // Extracts the contents into a string
        public override bool Get(ref string Data, ref string ContentTypeResult)
        {
            try
            {
                // Clear
                ClearErrors();

                // Get total
                long Total = this.Size;

                // Start
                FireStartEvent("Get", Total);

                // Get in the original form
                Stream CopyStream = new MemoryStream();

                //Get
                BlobReference.DownloadToStream(CopyStream, null, BlobRequestGetOptions);
                CopyStream.Seek(0, SeekOrigin.Begin);

                // Read to the end
                StreamReader Reader = new StreamReader(CopyStream);
                // StreamReader defaults to UTF-8 and honours a byte-order mark if one is present.
                Data = Reader.ReadToEnd();
                ContentTypeResult = this.ContentType;

                // Total
                FireCompleteEvent("Get", Total);
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }

            return CallResult.Success;
        }

        // This function copies to an already resolved stream
        public override bool WriteToStream(Stream Data, ref Double LengthReturned, ref string ContentTypeResult)
        {
            try
            {
                // Clear
                ClearErrors();

                // Total
                Int64 Total = this.Size;

                // Start
                FireStartEvent("Get", Total);

                // Get and copy the result as is
                BlobReference.DownloadToStream(Data, null, BlobRequestGetOptions);

                // Content
                ContentTypeResult = this.ContentType;

                // Return
                LengthReturned = Total;

                // Done
                FireCompleteEvent("Get", Total);
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        // Saves the source to the target using streaming.
        public override bool SaveToFile(string TargetPath)
        {
            // Start and complete events fire here and again inside DownloadToStream, so listeners
            // see each pair twice for one save.
            try
            {
                // Clear
                ClearErrors();

                // Target
                using (Stream TargetStream = File.Create(TargetPath, BlockSize))
                {
                    // Total
                    long Total = this.Size;

                    // Start
                    FireStartEvent("Get", Total);

                    // Content
                    String ContentTypeResult = this.ContentType;

                    // Copy
                    this.DownloadToStream(ref ContentTypeResult, TargetStream);

                    // Done
                    FireCompleteEvent("Get", Total);
                }
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Total counts characters, not UTF-8 bytes, so progress totals differ from the uploaded
        /// size for non-ASCII text.
        /// </summary>
        public override bool Set(string Source, string ContentTypeIn)
        {
            try
            {
                // Clear
                ClearErrors();

                // Total
                Int64 Total = Source.Length;

                // Start
                FireStartEvent("Set", Total);

                // Copy from the text
                Byte[] Temp = System.Text.Encoding.UTF8.GetBytes(Source);

                // Put data in a stream
                MemoryStream TargetStream = new MemoryStream(Temp);
                // A fresh block-blob reference is used for the upload, while SetContentType below
                // works through the cached BlobReference, which is fetched from the server after
                // the upload has created the blob.
                CloudBlockBlob Blob = LocalContainer.Container.GetBlockBlobReference(this.Name);

                // Write the complete data quickly
                Blob.UploadFromStream(TargetStream);

                // Content type
                this.SetContentType(ContentTypeIn);

                // Done
                FireCompleteEvent("Set", Total);
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        /// <summary>
        /// Single-call upload of the whole array; the content type is set in a second request
        /// afterwards.
        /// </summary>
        public override bool Set(Byte[] Source, string ContentTypeIn)
        {
            try
            {
                // Clear
                ClearErrors();

                // Total
                Int64 Total = Source.Length;

                // Start
                FireStartEvent("Set", Total);

                // Put data in a stream
                MemoryStream TargetStream = new MemoryStream(Source);
                CloudBlockBlob Blob = LocalContainer.Container.GetBlockBlobReference(this.Name);

                // Write the complete data quickly
                Blob.UploadFromStream(TargetStream);

                // Content type
                this.SetContentType(ContentTypeIn);

                // Done
                FireCompleteEvent("Set", Total);
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        public override bool Set(Stream Source, string ContentTypeIn)
        {
            try
            {
                // Clear
                ClearErrors();
                this.UploadStream(Source, ContentTypeIn);
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        /// <summary>
        /// Opened with FileShare.ReadWrite so files still held open by other writers can be read.
        /// </summary>
        public override bool SetFromFile(String SourcePath, string ContentTypeIn, long Offset = 0, long LengthRequested = -1)
        {
            try
            {
                // Clear
                this.ClearErrors();
                using (FileStream Stream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Upload
                    this.UploadStream(Stream, ContentTypeIn, Offset, LengthRequested);
                }
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        // Blocks are restricted to 4MB max. Protocol limitation.
        protected void UploadStream(Stream Stream, string ContentTypeIn, long Offset = 0, long LengthRequested = -1)
        {
            try
            {
                // Safety
                Byte[] Buffer = new byte[BlockSize];
                String Blockid = string.Empty;
                List<string> Blocklist = new List<string>();
                int Blocks = 0;
                int TotalDone = 0;
                // A length of zero or less means "to the end of the stream", measured by
                // Stream.Length and not reduced by Offset.
                Int64 Total = LengthRequested > 0 ? LengthRequested : Stream.Length;
                Int64 Remaining = Total;

                // Start
                FireStartEvent("Set", Total);

                // Reference
                CloudBlockBlob Blob = LocalContainer.Container.GetBlockBlobReference(this.Name);

                // Adjust the stream - must have been validated at this point by the caller.
                if (Offset > 0) Stream.Seek(Offset, SeekOrigin.Begin);

                // Write the content
                while (Remaining > 0)
                {
                    // Read the chunk
                    Int32 Done = Stream.Read(Buffer, 0, BlockSize);
                    // A short source ends the loop; only the blocks read so far are committed.
                    if (Done < 1) break;

                    // Set count
                    TotalDone += Done;

                    // Create the item
                    Blockid = System.Convert.ToBase64String(System.BitConverter.GetBytes(Blocks));
                    Blocklist.Add(Blockid);

                    // Use a sub-stream
                    using (MemoryStream BlockStream = new MemoryStream())
                    {
                        // Array offset
                        long AvailableMax = Done > Remaining ? Remaining : Done;
                        BlockStream.Write(Buffer, 0, (int)AvailableMax);
                        BlockStream.Position = 0;

                        // Put the block
                        String ContentHash = String.Empty;
                        // An empty hash skips the per-block MD5 check.
                        Blob.PutBlock(Blockid, BlockStream, ContentHash, null, this.BlobRequestSetOptions);
                        Remaining -= AvailableMax;
                    }

                    // Notify
                    FireProgressEvent("Set", TotalDone, Total);
                    Blocks++;
                }
                // Closes the caller's stream, including one passed to Set(Stream).
                Stream.Close();

                // Write the blocks
                Blob.PutBlockList(Blocklist);

                // Update the content type, allow the tool to determine the content
                Blob.FetchAttributes();
                // Content type is applied after the commit, since the properties belong to the
                // committed blob.
                Blob.Properties.ContentType = ContentTypeIn;
                Blob.SetProperties();

                // Done
                Blob.FetchAttributes();
                FireCompleteEvent("Set", Total);
            }
            catch (Exception Ex) { throw Ex; }
        }
    }
}
