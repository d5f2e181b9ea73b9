/*
 * Stores items in an S3 bucket through the AWS SDK, using a bucket and an optional folder taken
 * from the Container setting. The client is built from the connection properties on first use and
 * then cached, and the transfer utility wraps that same client. Item keys are the folder prefix
 * plus the item name. ListItems asks S3 for that prefix, pages through the results and strips the
 * prefix again, while Verify lists one key to test access. Both clear the previous result first
 * and leave any failure in CallResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

namespace WelsaRex
{
    /// <summary>
    /// An S3 bucket. Container is "bucket" or "bucket/folder"; a folder part is put in front of every key.
    /// Region defaults to us-east-1; an optional ServiceURL setting points the client at another S3 service.
    /// </summary>
    internal class AmazonS3Container : DataContainer
    {
        /// <summary>
        /// Built on the first read of AmazonClient and kept from then on, so the connection
        /// settings are read only once.
        /// </summary>
        protected AmazonS3Client m_Client;
        protected TransferUtility m_TransferClient;

        internal AmazonS3Container(String ConnectionStringIn, Dictionary<String, String> ConnectionPropertiesIn) : base(ConnectionStringIn, ConnectionPropertiesIn)
        {
        }

        internal AmazonS3Client AmazonClient
        {
            get
            {
                if (m_Client == null)
                {
                    AmazonS3Config Config = new AmazonS3Config();
                    Config.Timeout = TimeoutTimeSpan;
                    // With ServiceURL set, requests go to that endpoint with path-style addressing
                    // and are signed for Region, or us-east-1 when Region is empty. Without it,
                    // Region picks a standard AWS endpoint.
                    if (!String.IsNullOrEmpty(Property("ServiceURL")))
                    {
                        Config.ServiceURL = Property("ServiceURL");
                        Config.ForcePathStyle = true;
                        Config.AuthenticationRegion = String.IsNullOrEmpty(Property("Region")) ? RegionEndpoint.USEast1.SystemName : Property("Region");
                    }
                    else
                    {
                        Config.RegionEndpoint = String.IsNullOrEmpty(Property("Region")) ? RegionEndpoint.USEast1 : RegionEndpoint.GetBySystemName(Property("Region"));
                    }
                    m_Client = new AmazonS3Client(Property("AccessKey"), Property("SecretKey"), Config);
                }
                return m_Client;
            }
        }

        internal TransferUtility TransferClient
        {
            get
            {
                if (m_TransferClient == null) m_TransferClient = new TransferUtility(AmazonClient);
                return m_TransferClient;
            }
        }

        internal string BucketName
        {
            get
            {
                // Everything before the first slash: "bucket/a/b" gives "bucket", and a Container
                // with no slash is the bucket itself.
                int Slash = Name.IndexOf('/');
                return Slash < 0 ? Name : Name.Substring(0, Slash);
            }
        }

        /// <summary>
        /// The folder part of Container, with a trailing slash, or empty.
        /// </summary>
        protected string Folder
        {
            get
            {
                // Trimming slashes makes "bucket//a/b/" and "bucket/a/b" both give "a/b/", while
                // "bucket/" gives an empty folder, so keys get no prefix.
                int Slash = Name.IndexOf('/');
                string FolderPart = Slash < 0 ? "" : Name.Substring(Slash + 1).Trim('/');
                return FolderPart.Length == 0 ? "" : FolderPart + "/";
            }
        }

        internal string FormatKey(string ItemName)
        {
            // With Container "bucket/a/b", item "x.txt" becomes key "a/b/x.txt".
            return Folder + ItemName;
        }

        internal bool CredentialsMatch(AmazonS3Container Other)
        {
            // Property returns an empty string for a missing setting, so a setting that is absent
            // counts as equal to an empty one. Timeout is not compared.
            return Other != null && Other.Property("AccessKey") == Property("AccessKey") && Other.Property("SecretKey") == Property("SecretKey")
                && Other.Property("Region") == Property("Region") && Other.Property("ServiceURL") == Property("ServiceURL");
        }

        public override String StorageType { get { return "AmazonS3"; } }

        public override bool ReferenceItem(out DataItem Item, String TargetPath)
        {
            ClearErrors();
            Item = new AmazonS3Item(TargetPath, this);
            return true;
        }

        public override bool ListItems(out String ListResult, String Prefix)
        {
            ListResult = "";
            try
            {
                ClearErrors();
                StringBuilder Builder = new StringBuilder(4096);
                // Only the folder prefix is sent to S3; Prefix is applied afterwards,
                // case-insensitively, to the name left after the folder.
                ListObjectsRequest Request = new ListObjectsRequest { BucketName = BucketName, Prefix = Folder };
                ListObjectsResponse Response;
                do
                {
                    // Marker is set to the last key seen, so each request fetches the next page
                    // until IsTruncated is false. An empty bucket takes one request and gives an
                    // empty list.
                    Response = AmazonClient.ListObjects(Request);
                    foreach (S3Object Item in Response.S3Objects)
                    {
                        // Every returned key starts with Folder because the request asked for that
                        // prefix, so cutting off Folder.Length characters leaves the item name.
                        string EndName = Item.Key.Substring(Folder.Length);
                        if (String.IsNullOrEmpty(Prefix) || EndName.StartsWith(Prefix, true, CultureInfo.InvariantCulture))
                            Builder.Append(EndName).Append("\r\n");
                        Request.Marker = Item.Key;
                    }
                } while (Response.IsTruncated);
                ListResult = Builder.ToString();
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            return CallResult.Success;
        }

        /// <summary>
        /// Lists one key to prove the account and bucket; a missing bucket is an error only when it must
        /// exist, and is otherwise created so that items can be stored.
        /// </summary>
        internal override bool Verify(Boolean ContainerMustExist)
        {
            try
            {
                ClearErrors();
                try
                {
                    AmazonClient.ListObjects(new ListObjectsRequest { BucketName = BucketName, MaxKeys = 1 });
                }
                catch (AmazonS3Exception Err)
                {
                    // Any S3 error other than NoSuchBucket (compared case-insensitively) is
                    // rethrown to the outer catch and recorded, as is a failing PutBucket.
                    if (String.Compare(Err.ErrorCode, "NoSuchBucket", true) != 0) throw;
                    if (ContainerMustExist)
                        CallResult = new CallResult(BelraRioErrorCode.NotFound, "Bucket " + BucketName + " does not exist", 0, Err.Message);
                    else
                        AmazonClient.PutBucket(new PutBucketRequest { BucketName = BucketName });
                }
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            return CallResult.Success;
        }
    }
}
