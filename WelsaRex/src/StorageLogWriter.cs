using System;
using System.IO;

namespace WelsaRex
{
    /// <summary>
    /// Provides the ability to accumulate diagnostic information during logging operations and
    /// resulting in a log to be saved to cloud storage.
    /// </summary>
    /// <remarks>
    /// A log consists of a text stream where logging information and context change into new
    /// levels of detail.  The information is saved to cloud storage when the log is closed.
    /// 
    /// API LOG level: Public
    /// </remarks>
    public class StorageLogWriter : A5LogWriter.LogWriter
    {
        
        /// <summary>
        /// This field points to the same StringWriter as m_Writer, typed so the buffered text can
        /// be read at save time.
        /// </summary>
        protected StringWriter  m_LogContents=null;
        protected Boolean m_Disposed=false;
        protected string m_ConnectionString=string.Empty;
        protected string m_ItemPath=string.Empty;
        protected string m_EncryptionKey=string.Empty;


        /// <summary>
        /// Creates a new log writer instance for saving a log file to cloud storage.
        /// </summary>
        /// <param name="ConnectionString">
        /// The connection string for specifying the account, key, and other properties necessary to
        /// access the cloud storage provider.</param>
        /// <param name="ItemPath">
        /// The path within cloud storage to write the log (can be the path to a container only which
        /// will result in the creation of a log file with a name based on the current date.</param>
        /// <param name="EncryptionKey">
        /// An optional encryption key which will be used to encrypt the log file before it is saved to
        /// cloud storage.  If not specified, the log file will not be encrypted.</param>
        /// <remarks>
        /// The CallResult property of this object is also returned from the Close functions.</remarks>
        public StorageLogWriter(string ConnectionString, string ItemPath, string EncryptionKey = "") : base(new System.IO.StringWriter(), A5LogWriter.SystemEventLogBehavior.NeverWrite, null)
        {
            //---Constructor for creating a new file resulting from a single session - use this if you expect to call Close
            //---which will close the file
            m_ConnectionString=ConnectionString;
            m_ItemPath=ItemPath;
            // A null or empty key means the log is stored unencrypted as text/plain.
            m_EncryptionKey=EncryptionKey ?? string.Empty;
            m_LogContents=m_Writer as StringWriter;
        }

        /// <summary>
        /// An undisposed writer still runs Close when collected, which attempts the storage upload
        /// from the finalizer thread.
        /// </summary>
        ~StorageLogWriter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Write the contents of the log as an object in cloud storage.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        protected override CallResult SaveLogImpl()
        {
            CallResult Result=new CallResult();

            // Once Close has run, m_Writer is null, so a later save stores nothing and returns a
            // fresh result.
            if (m_Writer == null)
            {
                // ---Nothing to save
                return Result;
            }

            try
            {
                // ---This writes the contents of the log to a writer
                DataContainer LogContainer=null;
                // Every failure below is thrown and caught at the end, so callers only ever see a
                // CallResult and never an exception. Container errors carry the container's own
                // message text.
                DataContainer.Open(out LogContainer, m_ConnectionString, "");

                if (LogContainer == null)
                {
                    throw new Exception("Error opening log storage container");
                }

                if (LogContainer.CallResult.Error == true)
                {
                    throw new Exception("Error opening log storage container: \r\n" + LogContainer.CallResult.Text);
                }

                String Buffer=m_LogContents.ToString();
                // An encrypted log is stored as opaque bytes with a binary content type, and a
                // plain log as text.
                if (!string.IsNullOrEmpty(m_EncryptionKey))
                {
                    Byte[] EncryptedData;
                    Util.TripleDESEncrypt(out EncryptedData, Buffer, m_EncryptionKey);
                    if (LogContainer.SetItem(EncryptedData, "application/octet-stream", m_ItemPath) == false)
                    {
                        throw new Exception("Error copying log to storage container: \r\n" + LogContainer.CallResult.Text);
                    }
                }
                else
                {
                    if (LogContainer.SetItem(Buffer, "text/plain", m_ItemPath) == false)
                    {
                        throw new Exception("Error copying log to storage container: \r\n" + LogContainer.CallResult.Text);
                    }
                }


            }
            catch (Exception exc)
            {
                Result = new CallResult(exc);
            }

            return Result;
        }

        /// <summary>
        /// Closes the log, flushes any pending entries to cloud storage, and closes the file.
        /// </summary>
        /// <returns>Returns a CallResult object containing the error information returned from the cloud storage provider.</returns>
        /// <remarks>
        /// This also returns the CallResult property of the same object if you need to access at a later time.</remarks>
        public override CallResult Close()
        {
            CallResult Result=base.Close();

            // The StringWriter was already closed by the base class, so clearing the alias drops
            // the last reference to the buffered text.
            m_LogContents = null;

            return Result;
        }

        protected override void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                try
                {
                    Close();
                }
                catch (Exception)
                {
                }

                // The flag is set even when Close throws, so cleanup is attempted only once.
                m_Disposed=true;
            }
        }

        /// <summary>
        /// Gets or Sets the current path within cloud storage to write the log object.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string ItemPath
        {
            get{return m_ItemPath;}
            // The path is read when the log is saved, so changing it before Close changes where
            // the whole log is written.
            set{m_ItemPath = value;}
        }

        
    }
}
