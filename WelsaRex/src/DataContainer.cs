using System;
using System.Collections.Generic;
using System.IO;

namespace WelsaRex
{
    /// <summary>
    /// Raised by a DataItem while it transfers data: the task, its percentage, and the bytes done of the total.
    /// </summary>
    public delegate void ProgressEvent(DataItem Item, string Task, int Percentage, long TaskCompleted, long TaskTotal);

    /// <summary>
    /// The base class for storage containers (a folder on disk, an S3 bucket or an Azure blob container),
    /// opened from a connection string whose Provider names the kind.
    /// </summary>
    public abstract class DataContainer
    {
        protected string m_ConnectionString = string.Empty;
        protected Dictionary<string, string> m_ConnectionProperties;
        protected CallResult m_CallResult = new CallResult();

        internal DataContainer(String ConnectionStringIn, Dictionary<String, String> ConnectionPropertiesIn)
        {
            m_ConnectionString = ConnectionStringIn;
            m_ConnectionProperties = new Dictionary<string, string>(ConnectionPropertiesIn, StringComparer.OrdinalIgnoreCase);
        }

        internal Dictionary<string, string> ConnectionProperties { get { return m_ConnectionProperties; } }

        /// <summary>
        /// The Container value of the connection string.
        /// </summary>
        public string Name
        {
            get { return Property("Container"); }
        }

        /// <summary>
        /// A connection property, or an empty string when the connection string has none.
        /// </summary>
        protected string Property(string Key)
        {
            string Value;
            ConnectionProperties.TryGetValue(Key, out Value);
            return Value ?? string.Empty;
        }

        public CallResult CallResult
        {
            get { return m_CallResult; }
            protected set { m_CallResult = value; }
        }

        protected void ClearErrors()
        {
            m_CallResult = new CallResult();
        }

        public abstract String StorageType { get; }
        public abstract bool ReferenceItem(out DataItem Item, String TargetPath);

        /// <summary>
        /// Lists the names of the items that begin with Prefix, one a line, each line ending in CRLF.
        /// </summary>
        public abstract bool ListItems(out String ListResult, String Prefix);
        internal abstract bool Verify(Boolean ContainerMustExist);

        public static CallResult Open(out DataContainer Container, string ConnectionString, string Passphrase = "")
        {
            return Open(out Container, null, ConnectionString, Passphrase);
        }

        /// <summary>
        /// Opens the container that a connection string names. A string that begins with
        /// NameCache.NamedConnectionPrefix is looked up in the cache by the name that follows; a
        /// passphrase means the string is 3DES-encrypted (base 64) with it.
        /// </summary>
        public static CallResult Open(out DataContainer Container, NameCache Cache, string ConnectionString, string Passphrase = null)
        {
            Container = null;
            try
            {
                if (Cache != null && ConnectionString.StartsWith(NameCache.NamedConnectionPrefix))
                {
                    if (!Cache.Find(ConnectionString.Substring(NameCache.NamedConnectionPrefix.Length), out ConnectionString))
                        return Cache.CallResult;
                }
                if (!string.IsNullOrEmpty(Passphrase))
                    Util.TripleDESDecrypt(out ConnectionString, ConnectionString, Passphrase);

                Dictionary<string, string> Properties = ConnectionStringParser.Parse(ConnectionString);
                string Provider;
                Properties.TryGetValue("Provider", out Provider);
                switch ((Provider ?? "").ToLowerInvariant())
                {
                    case "disk": Container = new DiskContainer(ConnectionString, Properties); break;
                    case "amazons3": Container = new AmazonS3Container(ConnectionString, Properties); break;
                    case "azure": Container = new AzureContainer(ConnectionString, Properties); break;
                    default: return new CallResult(BelraRioErrorCode.NotFound, "Unknown storage provider '" + Provider + "'");
                }
            }
            catch (Exception Ex) { return new CallResult(Ex); }
            return Container.CallResult;
        }

        /// <summary>
        /// Opens the container and checks that its account works (and, if asked, that it exists).
        /// </summary>
        public static CallResult Verify(string ConnectionString, Boolean ContainerMustExist, string Passphrase)
        {
            DataContainer Container;
            CallResult Result = Open(out Container, ConnectionString, Passphrase);
            if (!Result.Success) return Result;
            Container.Verify(ContainerMustExist);
            return Container.CallResult;
        }

        public bool SetItem(byte[] Source, string ContentType, string TargetPath)
        {
            return WithItem(TargetPath, Item => Item.Set(Source, ContentType));
        }

        public bool SetItem(string Source, string ContentType, string TargetPath)
        {
            return WithItem(TargetPath, Item => Item.Set(Source, ContentType));
        }

        public bool DeleteItem(string TargetPath)
        {
            return WithItem(TargetPath, Item => Item.Delete());
        }

        public bool CopyItemTo(string SourcePath, DataContainer TargetContainer, string TargetPath)
        {
            return WithItem(SourcePath, Item => Item.CopyTo(TargetContainer, TargetPath));
        }

        /// <summary>
        /// References the item and runs one call on it, keeping the item's result on failure.
        /// </summary>
        protected bool WithItem(string TargetPath, Func<DataItem, bool> Call)
        {
            try
            {
                ClearErrors();
                DataItem Item;
                if (ReferenceItem(out Item, TargetPath) && !Call(Item))
                {
                    CallResult = Item.CallResult;
                }
            }
            catch (Exception Ex) { CallResult = new CallResult(Ex); }
            return CallResult.Success;
        }

        /// <summary>
        /// Read from the properties on each access, in milliseconds with a 10000 default.
        /// Unparsable text gives zero, because TryParse writes its out value even on failure.
        /// </summary>
        internal TimeSpan TimeoutTimeSpan
        {
            get
            {
                Double Timeout = 10000;
                String TimeoutText = Property("Timeout");
                if (!string.IsNullOrEmpty(TimeoutText)) Double.TryParse(TimeoutText, out Timeout);
                return TimeSpan.FromMilliseconds(Timeout);
            }
        }
    }
}
