// This class is used to implement the Microsoft Azure storage option for this library. 

using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace WelsaRex
{
    // This class does all the work for Azure Blob Storage
    internal class AzureContainer : DataContainer
    {
        // Azure account for this container instance
        protected CloudStorageAccount m_Account;
        /// <summary>
        /// Client and container are created once on first use and cached.
        /// </summary>
        protected CloudBlobClient m_Client;
        protected CloudBlobContainer m_Container;

        /// <summary>
        /// Built once from the connection properties. The emulator flag, compared
        /// case-insensitively with "true", overrides every other setting; otherwise the protocol
        /// defaults to https and empty account or key parts are left out.
        /// </summary>
        internal CloudStorageAccount Account
        {
            get
            {
                // Create the account
                if (m_Account == null)
                {
                    String Account;
                    String AccessKey;
                    String UseDevelopmentStorage;
                    String Protocol;
                    String Combined;

                    // Fetch parameters from the config
                    ConnectionProperties.TryGetValue("Account", out Account);
                    ConnectionProperties.TryGetValue("AccessKey", out AccessKey);
                    ConnectionProperties.TryGetValue("UseDevelopmentStorage", out UseDevelopmentStorage);
                    ConnectionProperties.TryGetValue("Protocol", out Protocol);

                    // Check mode
                    if (String.Compare(UseDevelopmentStorage, "true", true) == 0)
                    {
                        // The trailing separator is removed below before parsing.
                        Combined = "UseDevelopmentStorage=true;";
                    }
                    else
                    {
                        // Create with all
                        Combined = "DefaultEndpointsProtocol=" + (String.IsNullOrEmpty(Protocol) ? "https" : Protocol) + ";" +
                            (String.IsNullOrEmpty(Account) ? "" : "AccountName=" + Account + ";") +
                            (String.IsNullOrEmpty(AccessKey) ? "" : "AccountKey=" + AccessKey + ";");
                    }
                    // Line end
                    if (Combined.EndsWith(";")) Combined = Combined.Substring(0, Combined.Length - 1);

                    // Parse adaptive
                    m_Account = CloudStorageAccount.Parse(Combined);
                }
                return m_Account;
            }
        }

        // Returns the endpoint
        internal String BlobEndPoint
        {
            get
            {
                return this.Account.BlobEndpoint.AbsoluteUri;
            }
        }

        internal CloudBlobClient Client
        {
            get
            {
                // Create once when needed
                if (this.m_Client == null)
                {
                    this.m_Client = this.Account.CreateCloudBlobClient();
                }
                return this.m_Client;
            }
        }

        /// <summary>
        /// Every access issues CreateIfNotExists, so each use costs a round trip and creates the
        /// container if it is absent.
        /// </summary>
        internal CloudBlobContainer Container
        {
            get
            {
                // If empty
                if (m_Container == null)
                {
                    // Reference
                    m_Container = Client.GetContainerReference(this.Name);
                }

                // Default
                m_Container.CreateIfNotExists();

                // Return
                return m_Container;
            }
        }

        /// <summary>
        /// The connection's timeout (DataContainer.TimeoutTimeSpan).
        /// </summary>
        internal TimeSpan Timeout
        {
            get { return TimeoutTimeSpan; }
        }

        // Creator
        internal AzureContainer(String ConnectionStringIn, Dictionary<String, String> ConnectionPropertiesIn) : base(ConnectionStringIn, ConnectionPropertiesIn)
        {
        }

        // Container path
        public override String StorageType
        {
            // A loopback host means the storage emulator.
            get
            {
                // Test local
                if (this.Account.BlobEndpoint.Host == "127.0.0.1" || this.Account.BlobEndpoint.Host == "localhost")
                    return "AzureTest";
                else
                    return "Azure";
            }
        }

        // This function checks for the existence of the target, and returns it in the Target parameter.
        public override bool ReferenceItem(out DataItem Item, String TargetPath)
        {
            Item = null;
            try
            {
                ClearErrors();
                // Only builds the item; nothing is checked against the server here, so success
                // does not mean the blob exists.
                Item = new AzureItem(TargetPath, this);
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }
            return this.CallResult.Success;
        }

        public override bool ListItems(out String ListResult, String Prefix)
        {
            ListResult = "";
            try
            {
                ClearErrors();
                Boolean DoPrefix = !String.IsNullOrEmpty(Prefix);

                // List items
                BlobRequestOptions Options = new BlobRequestOptions();
                Options.ServerTimeout = this.Timeout;
                // Flat listing, so names in virtual folders come back with their full path.
                var Blobs = Container.ListBlobs(Prefix, true, BlobListingDetails.None, Options);
                StringBuilder Builder = new StringBuilder(4096);
                foreach (var Item in Blobs)
                {
                    // The blob's own name, e.g. "a/b.txt"; the URI path also holds the account name
                    // on the development storage, so it is not cut from there.
                    String EndName = ((ICloudBlob)Item).Name;
                    // This repeats the server-side prefix filter but ignores case.
                    if (!DoPrefix || EndName.StartsWith(Prefix, true, CultureInfo.InvariantCulture))
                        Builder.Append(EndName).Append("\r\n");
                }
                ListResult = Builder.ToString();
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }

        /// <summary>
        /// Sets no-retry and the timeout on the shared client, then lists containers to prove the
        /// account works. When ContainerMustExist, a container that is not found gives 2099.
        /// </summary>
        internal override bool Verify(Boolean ContainerMustExist)
        {
            try
            {
                // Normal case? Test the client - this validates the account, and can be used if needed. 
                ClearErrors();

                // Options
                BlobRequestOptions Options = new BlobRequestOptions();
                Options.ServerTimeout = this.Timeout;

                // Client timeouts and retry
                this.Client.DefaultRequestOptions.ServerTimeout = this.Timeout;
                this.Client.RetryPolicy = new Microsoft.WindowsAzure.Storage.RetryPolicies.NoRetry();

                // List the containers with this name
                var containers = Client.ListContainers(Name);
                Boolean Found = false;
                foreach (CloudBlobContainer container in containers)
                {
                    if (container.Name == Name)
                    {
                        Found = true;
                        break;
                    }
                }

                // To let store work
                if (ContainerMustExist && !Found)
                {
                    this.CallResult = new CallResult(BelraRioErrorCode.NotFound);
                }
            }
            catch (Exception Ex) { this.CallResult = new CallResult(Ex); }

            return this.CallResult.Success;
        }
    }
}
