using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace WelsaRex
{
    /// <summary>
    /// The base class for items in cloud storage systems (an object such as the content of a file).
    /// </summary>
    /// <remarks>
    /// The DataItem class provides basic services to obtain the name of the item in storage, the
    /// path, the size, last modified date, and to read/write/delete the item from the cloud.
    /// 
    /// The object pointed to by DataItem may be as large as the cloud storage provider supports.
    /// Providers and client objects may break up larger objects into smaller segments which
    /// are then uploaded.  As a result, objects uploaded to storage may not appear appear in the
    /// final assembled form and may also appear as multiple parts.
    /// 
    /// API STORAGE: Public
    /// </remarks>
    public abstract class DataItem
    {

        /// <summary>
        /// Returns the content type header for the data item.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks>
        /// Content type headers indicate the MIME type label to a browser so
        /// it can determine how to treat the requested object and memory stream.
        /// For example, a content type of text/plain will instruct the browser to try
        /// to display the information as text lines.
        /// </remarks>
        public abstract string ContentType { get; }

        /// <summary>
        /// Returns the size of the item.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract long Size { get; }

        /// <summary>
        /// Returns the universal coordinated time (UTC) when the object was last written
        /// or created.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract DateTime ModifiedTime { get; }

        /// <summary>
        /// Returns the absolute path of the item as a URI or path.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks>
        /// This includes the relative path of the item's container PLUS the name of the item itself which
        /// is referred to as the blob name in cloud storage terminology.
        /// 
        /// If the container specifies subfolders, the container folder path is returned WITHOUT
        /// a container name which may be the first folder component.  As example, if the container
        /// specifies "log/year/2013" the relative path returned will be "year/2013/{blob path}" where
        /// {blob path} is the path of the item WITHIN the blob itself not including the name of the
        /// blob container.
        /// </remarks>
        public abstract string AbsolutePath {get;}

        /// <summary>
        /// Copies the data item (this object) to the specified container using the target name.
        /// </summary>
        /// <param name="TargetContainer"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean CopyTo(DataContainer TargetContainer, string ItemName);
        public abstract Boolean Delete();
        public abstract Boolean Exists{get;}

        /// <summary>
        /// Sets the data item from the byte array specified.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean Set(byte[] Source, string ContentType);

        /// <summary>
        /// Sets the data item from the text string specified.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean Set(string Source, string ContentType);

        /// <summary>
        /// Sets the data item from a source stream object.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean Set(Stream Source, string ContentType);

        /// <summary>
        /// Sets the data item from a file on disk at the specified path.
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <param name="ContentType"></param>
        /// <param name="Offset">The byte location in the file to begin reading.</param>
        /// <param name="Length">An optional value indicating the number of bytes to set.  -1 indicates the entire file.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean SetFromFile(string SourcePath, string ContentType, long Offset=0 ,long Length=-1);

        /// <summary>
        /// Returns the content of the object as a byte array.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean Get(ref byte[] Data, ref string ContentType);

        /// <summary>
        /// Returns the content of the object as a text string.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ContentType"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean Get(ref string Data, ref string ContentType);

        /// <summary>
        /// Copies the content of the object to the target stream specified.
        /// </summary>
        /// <param name="Data">The stream to write the object to.</param>
        /// <param name="Length">How many bytes were written to the stream.</param>
        /// <param name="ContentTypeResult"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean WriteToStream(Stream Data, ref double Length, ref string ContentTypeResult);

        /// <summary>
        /// Saves the object to the specified file on disk.
        /// </summary>
        /// <param name="TargetPath"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public abstract Boolean SaveToFile(string TargetPath);


        private ProgressEvent m_ProgressEvent;
        
        /// <summary>
        /// Event fired on the client when data has been transfered either to or from cloud storage.
        /// </summary>
        /// <remarks>
        /// You can hook this event on your code to update a user interface.  The normal sequence is that
        /// this event is fired with 0% to signal the beginning of the transfer and again with 100 to indicate
        /// the end of the transfer.  Periodic updates are provided by the client or service so the user interface
        /// can be updated or canceled.</remarks>
        internal event ProgressEvent UpdateProgress
        {
            add
            {
                ProgressEvent OldHandler;
                ProgressEvent CombinedHandler;
                do
                {
                    OldHandler = m_ProgressEvent;
                    CombinedHandler = (ProgressEvent)System.Delegate.Combine(OldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<ProgressEvent> (ref m_ProgressEvent, CombinedHandler, OldHandler) != OldHandler);
            }

            remove
            {
                ProgressEvent OldHandler;
                ProgressEvent RemovedHandler;
                do
                {
                    OldHandler = m_ProgressEvent;
                    RemovedHandler = (ProgressEvent)System.Delegate.Remove(OldHandler, value);
                } while (System.Threading.Interlocked.CompareExchange<ProgressEvent> (ref m_ProgressEvent, RemovedHandler, OldHandler) != OldHandler);
            }

        }

        /// <summary>
        /// Returns the name of the object in cloud storage (also known as the blob name or key)
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string Name{ get{return m_Name;}}

        /// <summary>
        /// Returns the result from the last method called on the item.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks>
        /// You can examine the error information in the CallResult object to determine
        /// the reason why an action failed.</remarks>
        public CallResult CallResult
        {
            get
            {
                return m_CallResult;
            }
            protected set
            {
                m_CallResult = value;
            }
        }

        /// <summary>
        /// Returns the object that owns the data item.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        internal DataContainer Container
        {
            get{return m_Container;}
        }
        
        /// <summary>
        /// The well known name of the item within its container.
        /// </summary>
        protected string m_Name = string.Empty;

        /// <summary>
        /// The results from the most recent call.
        /// </summary>
        protected CallResult m_CallResult=new CallResult();

        /// <summary>
        /// Pointer to the container that created this item.
        /// </summary>
        internal DataContainer m_Container;

        /// <summary>
        /// Create a new data item.
        /// </summary>
        /// <param name="NameIn"></param>
        /// <param name="ContainerIn"></param>
        /// <remarks></remarks>
        internal DataItem(string NameIn, DataContainer ContainerIn)
        {
            this.m_Name = NameIn;
            this.m_Container = ContainerIn;
        }


        /// <summary>
        /// Clears out and prior errors.
        /// </summary>
        /// <remarks></remarks>
        protected void ClearErrors()
        {
            m_CallResult = new CallResult();
        }

        /// <summary>
        /// Create a progress event with an initial "Start" event.
        /// </summary>
        /// <remarks></remarks>
        protected void FireStartEvent(string Task, long TaskTotal)
        {
            if (m_ProgressEvent != null)
            {
                m_ProgressEvent(this, Task, 0, 0, TaskTotal);
            }
        }

        /// <summary>
        /// Create a progress event with an ending "Complete" event.
        /// </summary>
        /// <remarks></remarks>
        protected void FireCompleteEvent(string Task, long TaskTotal)
        {
            if (m_ProgressEvent != null)
            {
                m_ProgressEvent(this, Task, 100, TaskTotal, TaskTotal);
            }
        }

        /// <summary>
        /// Raise a progress event (this is the only REAL place progress goes to a user interface).
        /// </summary>
        /// <param name="Task"></param>
        /// <param name="TaskCompleted"></param>
        /// <param name="TaskTotal"></param>
        /// <remarks></remarks>
        protected void FireProgressEvent(string Task, long TaskCompleted, long TaskTotal)
        {
            if (TaskCompleted < TaskTotal && m_ProgressEvent != null)
            {
                m_ProgressEvent(this, Task, Util.ComputePercentage(TaskCompleted, TaskTotal), TaskCompleted, TaskTotal);
            }
        }

        /// <summary>
        /// Raise a progress event when an asynchronous operation has concluded.  This function
        /// merges and combines the response from several parallel requests.  PartID must represent
        /// a constant unique identifier for each client request.
        /// </summary>
        /// <param name="Task"></param>
        /// <param name="Aggregator"></param>
        /// <param name="PartId"></param>
        /// <param name="PartCompleted"></param>
        /// <remarks></remarks>
        protected void FirePartProgressEvent(string Task, PartialProgressAggregator Aggregator, int PartId, long PartCompleted)
        {
            
            long TaskTotal = Aggregator.TaskTotal;
            long NewCompleted=0;

            //---Do updates in a serial manner
            Aggregator.MergeProgress(out NewCompleted, PartId, PartCompleted);

            if (NewCompleted < TaskTotal && m_ProgressEvent != null)
            {
                // ---Since there could be multiple invocations of DownloadProgressReport, multiple calls to the Invoke function might occur in parallel.
                // ---
                // ---Even if there are multiple updates at the same time, the resulting total won't change.  There are two
                // ---possibilities at this point:
                // ---
                // --- a) The percentage computes to the same value, just send it
                // --- b) the new percentage computes different, so send it
                lock(this)
                {
                    m_ProgressEvent(this, Task, Util.ComputePercentage(NewCompleted, TaskTotal), NewCompleted, TaskTotal);
                }
            }
        }

    }
}
