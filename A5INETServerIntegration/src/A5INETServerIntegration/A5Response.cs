/*
 * Builds an HTTP response entirely in memory: body bytes go into a MemoryStream, while status,
 * content type, headers, cookies and redirect location are kept in fields. Every Write and
 * BinaryWrite path ends in the shared BinaryWriter over that stream, and SendFile copies file
 * bytes into the same stream, so output accumulates in call order. Redirect and End stop the
 * calling script by throwing XBasicAbortScriptException rather than returning. After Dispose the
 * stream, writer, headers and cookies are null, so any later write or header call fails with
 * NullReferenceException.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using A5DotNetReentry;

namespace A5INETServerIntegration
{
    public class A5Response : IA5Response
    {
        // =============================================================================
        // Members

        // =============================================================================
        protected bool m_Disposed;

        /// <summary>
        /// Holds the whole body. It grows with each write and is truncated only by ClearContent.
        /// </summary>
        protected MemoryStream m_BodyStream;

        /// <summary>
        /// Wraps m_BodyStream so every WriteImpl overload appends at the stream's current position.
        /// It is disposed along with the stream.
        /// </summary>
        protected BinaryWriter m_BodyWriter;

        protected HttpCachePolicy m_Cache;

        protected string m_ContentType;

        protected HttpCookieCollection m_Cookies;

        protected Encoding m_Encoding;

        /// <summary>
        /// Each header name maps to one or more values. Add appends another value, while Set
        /// replaces all of them.
        /// </summary>
        protected NameValueCollection m_Headers;

        /// <summary>
        /// An empty string means no redirect. The constructor starts it at "" rather than null.
        /// </summary>
        protected string m_RedirectLocation;

        protected int m_StatusCode;

        protected string m_StatusDescription;


        // =============================================================================
        // Constructors

        internal A5Response()
        {
            m_BodyStream = new MemoryStream();
            m_BodyWriter = new BinaryWriter(m_BodyStream);
            // ContentEncoding only reports this value; it is the UTF-8 that the string writer
            // below always encodes with.
            m_Encoding = Encoding.UTF8;
            // These defaults describe a plain successful HTML page until a caller changes them.
            m_ContentType = "text/html";
            m_Cookies = new HttpCookieCollection();
            m_Headers = new NameValueCollection();
            m_RedirectLocation = "";
            m_StatusCode = 200;
            m_StatusDescription = "OK";
        }


        // =============================================================================
        // Destructors
        ~A5Response()
        {
            // On the finalizer path only references are cleared, because the stream and writer may
            // already have been finalized.
            Dispose(false);
        }


        // =============================================================================
        // Dispose
        public override void Dispose()
        {
            Dispose(true);
            // Managed resources are released at this point, so the finalizer has nothing left to
            // do and is skipped.
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool Disposing)
        {
            // m_Disposed makes repeated Dispose calls a no-op.
            if (!(this.m_Disposed))
            {
                if (Disposing)
                {
                    //* * * * * * * * * * * * * * * * * * * * * * * * * * *
                    //* * * * * * * * * * * * * * * * * * * * * * * * * * *
                    // Free any other managed objects here.

                    if (m_BodyStream != null)
                    {
                        m_BodyStream.Dispose();
                    }
                    if (m_BodyWriter != null)
                    {
                        m_BodyWriter.Dispose();
                    }
                }
                // This runs on both paths, so the object holds no references afterward, and from
                // here on the property getters return null.
                m_BodyStream = null;
                m_BodyWriter = null;

                m_Cache = null;
                m_Cookies = null;
                m_Encoding = null;
                m_Headers = null;
                m_Disposed = true;
            }
        }


        
        // =============================================================================
        // Public interface
        
        // =============================================================================
        // Properties
        
        public override HttpCachePolicy Cache
        { 
            get { return m_Cache; } 
        }


        public override Encoding ContentEncoding
        {
            get { return m_Encoding; }
            set { m_Encoding = value; }
        }

        public override string ContentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public override HttpCookieCollection Cookies
        {
            get { return m_Cookies; }
        }


        public override NameValueCollection Headers
        {
            get { return m_Headers; }
        }


        /// <summary>
        /// Exposes the raw MemoryStream, so bytes written here land at its current position,
        /// interleaved with WriteImpl output. ClearContent discards them too.
        /// </summary>
        public override Stream OutputStream
        { 
            get
            {
                return m_BodyStream;
            }
        }


        public override string RedirectLocation
        {
            get { return m_RedirectLocation; }
            set
            {
                m_RedirectLocation = value;
                // Null and "" both mean no redirect and drop the header. Any other value replaces
                // all existing Location values; for example, setting "/a" after
                // AppendHeader("Location", "/b") leaves only "/a".
                if ((m_RedirectLocation == null) || (m_RedirectLocation == ""))
                {
                    m_Headers.Remove("Location");
                }
                else
                {
                    m_Headers.Set("Location", value);
                }
            }
        }


        public override int StatusCode
        {
            get { return m_StatusCode; }
            set { m_StatusCode = value; }
        }


        public override string StatusDescription
        {
            get { return m_StatusDescription; }
            set { m_StatusDescription = value; }
        }
        
        
        // =============================================================================
        // Methods

        public override void AppendCookie(HttpCookie Cookie) 
        {
            m_Cookies.Add(Cookie);
        }


        public override void AppendHeader(string Name, string Value)
        {
            // Add keeps any earlier value under the same name, so two AppendHeader("X", ...) calls
            // give one entry whose values NameValueCollection joins with commas.
            m_Headers.Add(Name, Value);
        }


        protected override void BinaryWriteImpl(byte[] BodyBlob)
        {
            // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix.
            m_BodyWriter.Write(BodyBlob);
        }


        public override void Clear()
        {
            // Only the body is discarded. Headers, cookies, status and content type stay as set.
            ClearContent();
        }
        
        
        public override void ClearContent()
        {
            // Truncates to zero bytes. MemoryStream also pulls the position back to 0, so the next
            // write starts at the front instead of leaving a gap.
            m_BodyStream.SetLength(0);
        }

        
        public override void ClearHeaders()
        {
            m_Headers.Clear();
        }


        public override void End()
        {
            // The exception unwinds the caller's stack, so nothing after End in the calling code
            // runs. The buffered body and headers are kept.
            throw new XBasicAbortScriptException();
        }


        public override void Redirect(string Url)
        {
            // Without an explicit flag, redirects end the response.
            RedirectImplementation(Url, true, false);
        }


        public override void Redirect(string Url, bool EndResponse)
        {
            RedirectImplementation(Url, EndResponse, false);
        }


        public override void RedirectPermanent(string Url)
        {
            RedirectImplementation(Url, true, true);
        }


        public override void RedirectPermanent(string Url, bool EndResponse)
        {
            RedirectImplementation(Url, EndResponse, true);
        }


        /// <summary>
        /// Naming an output file implies a save prompt, so this overload forwards PromptToSave as
        /// true.
        /// </summary>
        public override void SendFile(string Filename, string OutputFilename = "__not__specified__")
        {
            SendFile(Filename, true, OutputFilename);
        }


        /// <summary>
        /// Sets the file's MIME type, names it for saving when asked (its own name unless one is
        /// given), and appends it to the body.
        /// </summary>
        public override void SendFile(string Filename, bool PromptToSave = false, string OutputFilename = "__not__specified__")
        {
            // The content type is set from the file name before the file is opened. If FileStream
            // then throws on a missing file, the new type and any Content-Disposition header
            // remain in place.
            m_ContentType = A5XbasicAppServer.ServerUtility.ResolveMIMEType(Filename, null);
            if (PromptToSave)
            {
                // The sentinel means no name was given, so the file's own name is used; for
                // example, "C:\data\report.pdf" gives "report.pdf". If Path.GetFileName rejects
                // the path, the name is left empty.
                if (OutputFilename == "__not__specified__")
                {
                    try { OutputFilename = Path.GetFileName(Filename); }
                    catch { OutputFilename = string.Empty; }
                }
                m_Headers.Set("Content-Disposition", "attachment; filename=\"" + OutputFilename + "\"");
            }
            using (FileStream Source = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            {
                // Copies straight into the stream at its current position, after any text already
                // written.
                Source.CopyTo(m_BodyStream);
            }
        }


        protected override void WriteImpl(string BodyText)
        {
            // The string is turned into bytes first because BinaryWriter.Write(string) would put a
            // length prefix into the body.
            m_BodyWriter.Write(Encoding.UTF8.GetBytes(BodyText));
        }


        protected override void WriteImpl(byte[] BodyBlob)
        {
            m_BodyWriter.Write(BodyBlob);
        }


        protected override void WriteImpl(double BodyData)
        {
            // Convert.ToString uses the current culture, so 1.5 may come out as "1,5".
            m_BodyWriter.Write(Encoding.Default.GetBytes(Convert.ToString(BodyData)));
        }


        protected override void WriteImpl(bool BodyData)
        {
            // Booleans are written as "True" or "False".
            m_BodyWriter.Write(Encoding.Default.GetBytes(Convert.ToString(BodyData)));
        }


        private void RedirectImplementation(string Url, bool EndResponse, bool Permanent)
        {
            if (Url == null)
            {
                throw new ArgumentNullException();
            }

            // A URL containing a line feed is refused with ArgumentException before any state
            // changes. A null URL is refused the same way above.
            if (Url.Contains("\n"))
            {
                throw new ArgumentException();
            }

            m_RedirectLocation = Url;
            
            // Permanent gives 301 "Moved Permanently", otherwise 302 "Found". Both overwrite any
            // status already set.
            if (Permanent)
            {
                m_StatusCode = 301;
                m_StatusDescription = "Moved Permanently";
            }
            else
            {
                m_StatusCode = 302;
                m_StatusDescription = "Found";
            }

            if (EndResponse)
            {
                // End throws, so with EndResponse true this method never returns normally.
                End();
            }
        }
    }
}
