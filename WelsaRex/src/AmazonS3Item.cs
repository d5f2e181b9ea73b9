using System;
using System.Collections.Generic;
using System.IO;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

namespace WelsaRex
{
    /// <summary>
    /// Item cclass that corresponds to WelsaRex.AmazonS3Container's underlying, internal storage mechanism and provides access to information that applies only to this type of data
    /// </summary>
    internal class AmazonS3Item : DataItem
    {
        /// <summary>
        /// This holds the same container as the base class, kept under its S3 type so S3-specific
        /// members can be reached without casting.
        /// </summary>
        private AmazonS3Container m_LocalContainer;

        /// <summary>
        /// Another semantically-named proxy for Container that returns the locally-valid type
        /// </summary>
        private AmazonS3Container LocalContainer
        {
            get
            {
                return this.m_LocalContainer;
            }
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="NameIn">Name of item</param>
        /// <param name="ContainerIn">Container that stores the item</param>
        internal AmazonS3Item(string NameIn, AmazonS3Container ContainerIn)
            : base(NameIn, ContainerIn)
        {
            this.m_LocalContainer = ContainerIn;
        }

        /// <summary>
        /// Item's ContentType as stored in its metadata
        /// </summary>
        public override string ContentType
        {
            get
            {
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectMetadataRequest S3GetRequest = new GetObjectMetadataRequest();
                GetObjectMetadataResponse Result = null;

                S3GetRequest.BucketName = this.LocalContainer.BucketName;
                S3GetRequest.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObjectMetadata(S3GetRequest);

                // The Content-Type header that the Set calls write. Each of these properties makes
                // its own metadata request, so reading several of them costs one round trip each.
                return Result.Headers.ContentType;
            }
        }
        
        /// <summary>
        /// Item's size
        /// </summary>
        public override long Size
        {
            get
            {
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectMetadataRequest S3GetRequest = new GetObjectMetadataRequest();
                GetObjectMetadataResponse Result = null;

                S3GetRequest.BucketName = this.LocalContainer.BucketName;
                S3GetRequest.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObjectMetadata(S3GetRequest);

                return Result.ContentLength;
            }
        }

        /// <summary>
        /// Item's last modified time
        /// </summary>
        public override DateTime ModifiedTime
        {
            get
            {
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectMetadataRequest S3GetRequest = new GetObjectMetadataRequest();
                GetObjectMetadataResponse Result = null;

                S3GetRequest.BucketName = this.LocalContainer.BucketName;
                S3GetRequest.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObjectMetadata(S3GetRequest);

                // The time is returned in UTC whatever kind the response carries.
                return Result.LastModified.ToUniversalTime();
            }
        }

        /// <summary>
        /// Item's retrievable URI path
        /// </summary>
        public override string AbsolutePath
        {
            get
            {
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectMetadataRequest S3GetRequest = new GetObjectMetadataRequest();
                GetObjectMetadataResponse Result = null;

                S3GetRequest.BucketName = this.LocalContainer.BucketName;
                S3GetRequest.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObjectMetadata(S3GetRequest);

                // A website redirect set on the object takes precedence over the built URL.
                if (!String.IsNullOrEmpty(Result.WebsiteRedirectLocation))
                    return Result.WebsiteRedirectLocation.ToString();

                // The URL is built from the bucket name and the item's key in virtual-hosted style.
                return "https://" + this.LocalContainer.BucketName + ".s3.amazonaws.com/" + this.LocalContainer.FormatKey(this.Name);
            }
        }

        /// <summary>
        /// Whether the item currently exists
        /// </summary>
        public override bool Exists
        {
            // Absence is recognised only through the NoSuchKey or NotFound error codes. Any other
            // S3 error is rethrown rather than reported as false.
            get
            {
                try
                {
                    DateTime ThisTime = this.ModifiedTime;

                    // If the stored time is DateTime.MinValue, the item counts as not existing.
                    if (ThisTime != DateTime.MinValue)
                        return true;
                }
                catch (AmazonS3Exception S3Err)
                {
                    if (String.Compare(S3Err.ErrorCode, "NoSuchKey", true) == 0 || String.Compare(S3Err.ErrorCode, "NotFound", true) == 0)
                        return false;

                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Copy to another container - managed copy for AmazonS3Item to AmazonS3Item in same account, faster method for AmazonS3Item to DiskItem or other container
        /// </summary>
        /// <param name="TargetContainer">Container intended to receive a copy of the item</param>
        /// <param name="ItemName">Name of item in the receiving container</param>
        /// <returns>Success</returns>
        public override bool CopyTo(DataContainer TargetContainer, String ItemName)
        {
            DataItem TargetItem = null;
            // If the target container cannot provide an item under ItemName, nothing is copied and
            // the result is false.
            if (!TargetContainer.ReferenceItem(out TargetItem, ItemName))
            {
                return false;
            }
            var SameContainerDataItem = TargetItem as AmazonS3Item;
            var DiskTargetItem = TargetItem as DiskItem;
            // Server-side copy is used only when the target is also an S3 item and both
            // containers' credentials match. Otherwise the data is downloaded and re-uploaded.
            if (SameContainerDataItem != null && this.LocalContainer.CredentialsMatch(TargetContainer as AmazonS3Container))
            {
                //
                // S3 objects in same bucket can be copied with S3 copy
                //
                try
                {
                    ClearErrors();
                    AmazonS3Client Client = this.LocalContainer.AmazonClient;
                    CopyObjectRequest S3CopyReq = new CopyObjectRequest();
                    CopyObjectResponse Result;

                    S3CopyReq.Timeout = this.LocalContainer.TimeoutTimeSpan;
                    S3CopyReq.SourceBucket = this.LocalContainer.BucketName;
                    S3CopyReq.SourceKey = this.LocalContainer.FormatKey(this.Name);
                    S3CopyReq.DestinationBucket = (TargetContainer as AmazonS3Container).BucketName;
                    S3CopyReq.DestinationKey = (TargetContainer as AmazonS3Container).FormatKey(TargetItem.Name);
                    // COPY keeps the source object's metadata, including its content type, on the
                    // new object.
                    S3CopyReq.MetadataDirective = S3MetadataDirective.COPY;
                    Result = Client.CopyObject(S3CopyReq);

                    return true;
                }
                catch (Exception Err)
                {
                    this.CallResult = new CallResult(Err);
                }
            }
            else if (DiskTargetItem != null)
            {
                //
                // Copy to disk is supported by download to path
                //
                return this.SaveToFile(DiskTargetItem.CompleteFileName);
            }
            else
            {
                //
                // Other types go through a temporary file
                //
                String TempOut = System.IO.Path.GetTempFileName();

                try
                {
                    if (this.SaveToFile(TempOut))
                    {
                        // The target gets the content type read from this item's metadata, which
                        // costs an extra metadata request.
                        if (TargetItem.SetFromFile(TempOut, this.ContentType))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.CallResult = new CallResult(ex);
                }
                finally
                {
                    if (File.Exists(TempOut))
                    {
                        File.Delete(TempOut);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes item from storage if exists
        /// </summary>
        /// <returns>Success</returns>
        public override bool Delete()
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                DeleteObjectRequest S3DeleteReq = new DeleteObjectRequest();

                S3DeleteReq.BucketName = this.LocalContainer.BucketName;
                S3DeleteReq.Key = this.LocalContainer.FormatKey(this.Name);

                Client.DeleteObject(S3DeleteReq);
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            // Success comes from CallResult, which is cleared at the start and replaced only on an
            // exception.
            return this.CallResult.Success;
        }

        /// <summary>
        /// Returns item's data as Byte[]
        /// </summary>
        /// <param name="Data">Returns item's data</param>
        /// <param name="ContentTypeResult">Returns item's ContentType value</param>
        /// <returns>In Data</returns>
        public override bool Get(ref Byte[] Data, ref string ContentTypeResult)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectRequest S3GetReq = new GetObjectRequest();
                GetObjectResponse Result = null;

                S3GetReq.BucketName = this.LocalContainer.BucketName;
                S3GetReq.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObject(S3GetReq);

                ContentTypeResult = Result.Headers.ContentType;

                try
                {
                    using (System.IO.BinaryReader S3Output = new BinaryReader(Result.ResponseStream))
                    {
                        // The read is sized by the response's ContentLength, which is cast to int.
                        int Length = (int)Result.ContentLength;

                        Data = S3Output.ReadBytes(Length);
                    }
                }
                catch (Exception Err)
                {
                    throw Err;
                }
                finally
                {
                    // The response stream is closed whether or not the read succeeds.
                    Result.ResponseStream.Close();
                }
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }
        
        /// <summary>
        /// Returns item's data as String
        /// </summary>
        /// <param name="Data">Returns item's data</param>
        /// <param name="ContentTypeResult">Returns item's ContentType value</param>
        /// <returns>In Data</returns>
        public override bool Get(ref String Data, ref string ContentTypeResult)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectRequest S3GetReq = new GetObjectRequest();
                GetObjectResponse Result = null;

                S3GetReq.BucketName = this.LocalContainer.BucketName;
                S3GetReq.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObject(S3GetReq);

                ContentTypeResult = Result.Headers.ContentType;

                System.IO.StreamReader tempReader = new System.IO.StreamReader(Result.ResponseStream);
                Data = tempReader.ReadToEnd();
                Result.ResponseStream.Close();        
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Writes items to the output stream
        /// </summary>
        /// <param name="Data">Stream that will be loaded with retrieved item data</param>
        /// <param name="LengthReturned">Length of data written</param>
        /// <param name="ContentTypeResult">Returns item's ContentType value</param>
        /// <returns>Success</returns>
        public override bool WriteToStream(Stream Data, ref double LengthReturned, ref string ContentTypeResult)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectRequest S3GetReq = new GetObjectRequest();
                GetObjectResponse Result = null;

                S3GetReq.BucketName = this.LocalContainer.BucketName;
                S3GetReq.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObject(S3GetReq);

                ContentTypeResult = Result.Headers.ContentType;
                // The length reported is the one from the response header and is set before the
                // body is copied.
                LengthReturned = Result.ContentLength;

                Stream OutputStream = Result.ResponseStream;
                // The body is copied from the stream's current position. The target stream is
                // neither rewound nor closed; the response stream is closed after the copy.
                OutputStream.CopyTo(Data);
                OutputStream.Close();
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Downloads S3 item to local file
        /// </summary>
        /// <param name="TargetPath">Full path to download file</param>
        /// <returns>Success</returns>
        public override bool SaveToFile(String TargetPath)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                GetObjectRequest S3GetReq = new GetObjectRequest();
                GetObjectResponse Result = null;

                S3GetReq.BucketName = this.LocalContainer.BucketName;
                S3GetReq.Key = this.LocalContainer.FormatKey(this.Name);

                Result = Client.GetObject(S3GetReq);

                // The target file is created or overwritten with the whole object body.
                Result.WriteResponseStreamToFile(TargetPath);
                Result.ResponseStream.Close();
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Adds or Updates an item in the S3 bucket from a String
        /// </summary>
        /// <param name="Source">Sets the byte array from a String</param>
        /// <param name="ContentTypeIn">The contentType of the data</param>
        /// <returns>Success</returns>
        public override bool Set(String Source, String ContentTypeIn)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                PutObjectRequest S3PutReq = new PutObjectRequest();

                S3PutReq.BucketName = this.LocalContainer.BucketName;
                S3PutReq.Key = this.LocalContainer.FormatKey(this.Name);
                S3PutReq.ContentBody = Source;
                S3PutReq.ContentType = ContentTypeIn;
                S3PutReq.Timeout = this.LocalContainer.TimeoutTimeSpan;
                S3PutReq.ReadWriteTimeout = this.LocalContainer.TimeoutTimeSpan;

                S3PutReq.StreamTransferProgress += delegate(Object o, Amazon.Runtime.StreamTransferProgressArgs e)
                {
                    FireProgressEvent("Set", e.TransferredBytes, e.TotalBytes);
                };

                // Source.Length is the number of characters, which may differ from the number of
                // bytes uploaded once the text is encoded.
                FireStartEvent("Set", Source.Length);                
                Client.PutObject(S3PutReq);
                FireCompleteEvent("Set", Source.Length);                
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Adds or updates an item in the S3 bucket from a Byte array
        /// </summary>
        /// <param name="Source">Sets the byte array from data as Byte[]</param>
        /// <param name="ContentTypeIn">The contentType of the data</param>
        /// <returns>Success</returns>
        public override bool Set(Byte[] Source, String ContentTypeIn)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                PutObjectRequest S3PutReq = new PutObjectRequest();

                S3PutReq.BucketName = this.LocalContainer.BucketName;
                S3PutReq.Key = this.LocalContainer.FormatKey(this.Name);
                S3PutReq.ContentType = ContentTypeIn;
                S3PutReq.Timeout = this.LocalContainer.TimeoutTimeSpan;
                S3PutReq.ReadWriteTimeout = this.LocalContainer.TimeoutTimeSpan;

                using (MemoryStream M1 = new MemoryStream())
                {
                    // The bytes are copied into a stream and rewound to position 0 so the upload
                    // reads them from the start.
                    M1.Write(Source, 0, Source.Length);
                    M1.Position = 0;

                    S3PutReq.InputStream = M1;

                    S3PutReq.StreamTransferProgress += delegate(Object o, Amazon.Runtime.StreamTransferProgressArgs e)
                    {
                        FireProgressEvent("Set", e.TransferredBytes, e.TotalBytes);
                    };

                    FireStartEvent("Set", Source.Length);
                    S3PutReq.ContentType = ContentTypeIn;
                    Client.PutObject(S3PutReq);
                    FireCompleteEvent("Set", Source.Length);
                }
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Adds or updates a complete item in the S3 bucket from a Stream (e.g. from a web form posted file)
        /// </summary>
        /// <param name="Source">Sets the bucket stream from a stream containing data (e.g. from HttpPostedFileBase.InputStream)</param>
        /// <param name="ContentTypeIn">The contentType of the data</param>
        /// <returns>Success</returns>
        public override bool Set(Stream Source, String ContentTypeIn)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                PutObjectRequest S3PutReq = new PutObjectRequest();

                S3PutReq.BucketName = this.LocalContainer.BucketName;
                S3PutReq.Key = this.LocalContainer.FormatKey(this.Name);
                S3PutReq.InputStream = Source;              
                S3PutReq.Timeout = this.LocalContainer.TimeoutTimeSpan;
                S3PutReq.ReadWriteTimeout = this.LocalContainer.TimeoutTimeSpan;

                S3PutReq.StreamTransferProgress += delegate(Object o, Amazon.Runtime.StreamTransferProgressArgs e)
                {
                    FireProgressEvent("Set", e.TransferredBytes, e.TotalBytes);
                };

                // Source.Length requires a seekable stream. The upload reads from the stream's
                // current position.
                long Length = Source.Length;

                FireStartEvent("Set", Length);
                S3PutReq.ContentType = ContentTypeIn;
                Client.PutObject(S3PutReq);
                FireCompleteEvent("Set", Length);
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Uploads file to S3 container as item - serial method that should be used for small files or to resume paused uploads. Size may be limited because this does not handle multi-part uploading
        /// </summary>
        /// <param name="SourcePath">Local file system path of source file</param>
        /// <param name="ContentTypeIn">ContentType to set on uploaded data, optional, but should be supplied if known - some clients refuse to upload data without it.  Not strictly necessary to set if initial transfer is not via MIME</param>
        /// <param name="Offset">Offset in stream to begin reading</param>
        /// <param name="LengthRequested">Length in bytes to read, or set to -1 to read until end of file</param>
        /// <returns>Success</returns>
        public bool SetFromFileSerial(string SourcePath, String ContentTypeIn, Int64 Offset = 0, Int64 LengthRequested = -1)
        {
            try
            {
                ClearErrors();
                AmazonS3Client Client = this.LocalContainer.AmazonClient;
                PutObjectRequest S3PutReq = new PutObjectRequest();


                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (Stream S2 = new System.IO.FileStream(SourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    // A negative offset is treated as 0.
                    Offset = Math.Max(Offset, 0);
                    // With LengthRequested at -1, the length is the file length minus Offset. For
                    // example, a 10,000-byte file read from Offset 4,000 sends 6,000 bytes.
                    long SourceLength = (LengthRequested > 0 ? LengthRequested : S2.Length) - Offset;

                    if (Offset > 0)
                        S2.Seek(Offset, System.IO.SeekOrigin.Begin);

                    // The content type is stored both as user metadata and, as in the other Set
                    // overloads, as the ContentType header.
                    S3PutReq.ContentType = ContentTypeIn;
                    S3PutReq.Metadata.Add("Content-Type", ContentTypeIn);
                    S3PutReq.Metadata.Add("Content-Length", SourceLength.ToString());
                    S3PutReq.BucketName = this.LocalContainer.BucketName;
                    S3PutReq.Key = this.LocalContainer.FormatKey(this.Name);
                    S3PutReq.InputStream = S2;
                    S3PutReq.Timeout = this.LocalContainer.TimeoutTimeSpan;
                    S3PutReq.ReadWriteTimeout = this.LocalContainer.TimeoutTimeSpan;

                    S3PutReq.StreamTransferProgress += delegate(Object o, Amazon.Runtime.StreamTransferProgressArgs e)
                    {
                        FireProgressEvent("Set", e.TransferredBytes, e.TotalBytes);
                    };

                    FireStartEvent("Set", SourceLength);
                    Client.PutObject(S3PutReq);
                    FireCompleteEvent("Set", SourceLength);
                }
            }
            catch (Exception Err)
            {
                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Uploads file to S3 container as item - transfer utility method should be used for large files but does not allow partial reads from input file, so must start at byte 0 and have full source length
        /// </summary>
        /// <param name="SourcePath">Local file system path of source file</param>
        /// <param name="ContentTypeIn">ContentType to set on uploaded data, optional, but should be supplied if known - some clients refuse to upload data without it.  Not strictly necessary to set if initial transfer is not via MIME</param>
        /// <returns>Success</returns>
        public bool SetFromFileTransferUtility(string SourcePath, String ContentTypeIn)
        {
            IAsyncResult AsyncResult = null;
            TransferUtility Client = null;

            Client = null;

            try
            {
                ClearErrors();

                AmazonS3Client S3Client = this.LocalContainer.AmazonClient;

                TransferUtilityUploadRequest TransferRequest = new TransferUtilityUploadRequest();
                long SourceLength = new FileInfo(SourcePath).Length;

                TransferRequest.Metadata.Add("Content-Type", ContentTypeIn);
                TransferRequest.Metadata.Add("Content-Length", SourceLength.ToString());
                TransferRequest.BucketName = this.LocalContainer.BucketName;
                TransferRequest.Key = this.LocalContainer.FormatKey(this.Name);
                TransferRequest.ContentType = ContentTypeIn;
                TransferRequest.FilePath = SourcePath;
                // The part size is the larger of one twentieth of the file and 5 MiB. A 100 MiB
                // file gives 5 MiB parts, and a 400 MiB file gives 20 MiB parts.
                TransferRequest.PartSize = Math.Max(SourceLength / 20, 5 * (long)Math.Pow(2, 20));

                TransferRequest.UploadProgressEvent += delegate(Object o, UploadProgressArgs e)
                {
                    FireProgressEvent("Set", e.TransferredBytes, e.TotalBytes);
                };

                FireStartEvent("Set", SourceLength);

                Client = this.LocalContainer.TransferClient;

                // The upload runs asynchronously, but this method blocks by polling every 20 ms
                // until it finishes. Progress reaches callers through UploadProgressEvent while it
                // waits.
                AsyncResult = Client.BeginUpload(TransferRequest, null, null);

                while (!AsyncResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(20);
                }

                Client.EndUpload(AsyncResult);
                // This is cleared after a successful EndUpload, so the catch block never ends the
                // same upload a second time.
                AsyncResult = null;

                FireCompleteEvent("Set", SourceLength);
            }
            catch (Exception Err)
            {
                // If a failure happens after BeginUpload, the pending upload is ended here before
                // the error is recorded. When the failure came from EndUpload itself, ending it
                // again throws the same error, which Err already holds.
                if (Client != null)
                {
                    if (AsyncResult != null)
                        try { Client.EndUpload(AsyncResult); } catch (Exception) { }
                }

                this.CallResult = new CallResult(Err);
            }
            return this.CallResult.Success;
        }

        /// <summary>
        /// Adds or updates an item in the S3 bucket from item with same name in a local file
        /// Starts at byte 0 and ends at file end indicates a single TransferUtility copy from filesystem to S3
        /// </summary>
        /// <param name="SourcePath">Full path to source file</param>
        /// <param name="ContentTypeIn">The contentType of the data</param>
        /// <param name="Offset">Byte offset to begin reading</param>
        /// <param name="LengthRequested">Bytes to read from file - optional, used for portioning multi-part transfers</param>
        /// <returns>Success</returns>
        public override bool SetFromFile(string SourcePath, String ContentTypeIn, Int64 Offset = 0, Int64 LengthRequested = -1)
        {
            this.ClearErrors();

            // 5 MiB, or 5 × 1,048,576 = 5,242,880 bytes. It is both the cutoff for a
            // single-request upload and the smallest part size used below.
            long LimitSerial = (long)5 * ((long)Math.Pow(2, 20));    // 5 MB is minimum part size
            long FileSize = new FileInfo(SourcePath).Length;

            // A LengthRequested of zero or less means "from Offset to the end of the file". For
            // example, a 10,000,000-byte file with Offset 4,000,000 gives 6,000,000.
            if (LengthRequested < 1)
            {
                LengthRequested = FileSize - Offset;
            }

            // A single PutObject is used only when the range is under 5 MiB and runs to the end of
            // the file. A short range that stops before the end goes to the multi-part path
            // instead.
            if (LengthRequested < LimitSerial && LengthRequested == (FileSize - Offset))
            {
                // When source length is under 5 MB, single part transfer is done by Amazon without problem
                return this.SetFromFileSerial(SourcePath, ContentTypeIn, Offset, LengthRequested);
            }
            else if (Offset == 0 && LengthRequested == FileSize)
            {
                return this.SetFromFileTransferUtility(SourcePath, ContentTypeIn);
            }
            else
            {
                AmazonS3Client Client = this.LocalContainer.AmazonClient;

                // List to store upload part responses.
                List<UploadPartResponse> UploadResponses = new List<UploadPartResponse>();

                // Setup information required to initiate the multipart upload.
                InitiateMultipartUploadRequest initiateRequest = new InitiateMultipartUploadRequest
                {
                    BucketName = this.LocalContainer.BucketName,
                    Key = this.LocalContainer.FormatKey(this.Name),
                    ContentType = ContentTypeIn
                };

                initiateRequest.Metadata.Add("Content-Type", ContentTypeIn);
                initiateRequest.Metadata.Add("Content-Length", LengthRequested.ToString());

                // Initiate the upload.
                InitiateMultipartUploadResponse initResponse = Client.InitiateMultipartUpload(initiateRequest);
                // There are about 20 parts, but no part is under 5 MiB. A 200 MiB range gives 10
                // MiB parts, or 20 parts. A 40 MiB range gives 2 MiB, which is raised to 5 MiB, so
                // there are 8 parts and the last one holds 5 MiB.
                long PartSize = LengthRequested / 20;

                PartSize = Math.Max(PartSize, LimitSerial);

                // Progress is aggregated against the full file size, not only the requested range.
                PartialProgressAggregator Aggregator = new PartialProgressAggregator(FileSize);

                // List to store pending part uploads.
                List<IAsyncResult> IAsyncPartsList = new List<IAsyncResult>();

                try
                {
                    // Upload parts.
                    long CurrentOffset = Offset;
                    long LengthUploaded = 0;

                    // Every part is started before any is awaited, so the parts upload at the same
                    // time. Part numbers start at 1.
                    for (int Iter = 1; CurrentOffset < Offset + LengthRequested; Iter++)
                    {
                        UploadPartRequest uploadRequest = new UploadPartRequest
                        {
                            BucketName = this.LocalContainer.BucketName,
                            Key = this.LocalContainer.FormatKey(this.Name),
                            UploadId = initResponse.UploadId,
                            PartNumber = Iter,
                            PartSize = (LengthRequested - LengthUploaded) > PartSize ? PartSize : (LengthRequested - LengthUploaded),
                            FilePosition = CurrentOffset,
                            FilePath = SourcePath
                        };

                        // Each handler captures its own copy of the part number. Capturing Iter
                        // directly would make every handler see the loop variable's final value.
                        int PartNumber = Iter;

                        uploadRequest.StreamTransferProgress += delegate(Object o, Amazon.Runtime.StreamTransferProgressArgs e)
                        {
                            FirePartProgressEvent("Part", Aggregator, PartNumber, e.TransferredBytes);
                        };

                        IAsyncPartsList.Add(Client.BeginUploadPart(uploadRequest, null, null));

                        // Both counters advance by the full PartSize even after a short last part.
                        // That pushes CurrentOffset past the end and ends the loop.
                        CurrentOffset += PartSize;
                        LengthUploaded += PartSize;
                    }

                    // Parts are ended in the order they were started, so UploadResponses and the
                    // PartETags built from it are in ascending part-number order. The loop polls
                    // every 20 ms until each part finishes.
                    foreach (IAsyncResult Snippet in IAsyncPartsList)
                    {
                        while (!Snippet.IsCompleted)
                            System.Threading.Thread.Sleep(20);

                        UploadResponses.Add(Client.EndUploadPart(Snippet));
                    }

                    // Setup to complete the upload.
                    CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest
                    {
                        BucketName = this.LocalContainer.BucketName,
                        Key = this.LocalContainer.FormatKey(this.Name),
                        UploadId = initResponse.UploadId
                    };

                    // Every part's number and ETag must be listed for the upload to be completed.
                    foreach (UploadPartResponse Part in UploadResponses)
                    {
                        // Add the information about the parts previously uploaded
                        completeRequest.PartETags.Add(new PartETag(Part.PartNumber, Part.ETag));
                    }

                    // Complete the upload.
                    CompleteMultipartUploadResponse completeUploadResponse = Client.CompleteMultipartUpload(completeRequest);
                }
                catch (Exception Err)
                {
                    // Define and send a request to Abort a Multipart Upload.
                    AbortMultipartUploadRequest abortMPURequest = new AbortMultipartUploadRequest
                    {
                        BucketName = this.LocalContainer.BucketName,
                        Key = this.LocalContainer.FormatKey(this.Name),
                        UploadId = initResponse.UploadId
                    };

                    // Aborting releases the parts already stored under this UploadId so they do
                    // not linger unfinished.
                    Client.AbortMultipartUpload(abortMPURequest);

                    this.CallResult = new CallResult(Err);
                }
                return this.CallResult.Success;
            }
        }
    }
}
