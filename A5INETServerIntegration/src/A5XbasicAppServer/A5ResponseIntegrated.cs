/*
 * Buffers an HTTP response in memory: status, reason text, content type, headers, cookies and
 * redirect target sit in fields, and every write appends bytes to one MemoryStream through one
 * BinaryWriter. OutputStream exposes that same stream. The redirect methods only set fields, and
 * End throws XBasicAbortScriptException to stop the running script. Dispose must come last,
 * because afterwards the stream, writer and collections are null.
 */
#region

using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using A5DotNetReentry;

#endregion

namespace A5XbasicAppServer
{
	public class A5ResponseIntegrated : A5INETServerIntegration.IA5Response
	{
		/// <summary>
		/// Wraps m_BodyStream, and every Write and BinaryWrite overload goes through it, so body
		/// bytes land at the stream's current position.
		/// </summary>
		protected System.IO.BinaryWriter m_BodyWriter;
		protected System.Web.HttpCachePolicy m_Cache;
		protected System.IO.MemoryStream m_BodyStream = new System.IO.MemoryStream();
		protected bool m_Disposed;
		protected string m_ContentType = "";
		protected System.Web.HttpCookieCollection m_Cookies = new System.Web.HttpCookieCollection();
		protected System.Text.Encoding m_Encoding = Encoding.UTF8;
		protected System.Collections.Specialized.NameValueCollection m_Headers = new System.Collections.Specialized.NameValueCollection();
		protected string m_RedirectLocation = "";
		protected int m_StatusCode = 200;
		protected string m_StatusDescription = "OK";

		public A5ResponseIntegrated(bool UseGzipCache = true) : base()
		{
			m_BodyWriter = new System.IO.BinaryWriter(m_BodyStream);
		}

		~A5ResponseIntegrated()
		{
			this.Dispose(false);
		}

		public override void Dispose()
		{
			this.Dispose(true);
			base.Dispose();

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs once, guarded by m_Disposed. Only Dispose() (Disposing true) closes the stream and
		/// writer. The finalizer path just drops references, since those managed objects may
		/// already have been finalized.
		/// </summary>
		protected void Dispose(bool Disposing)
		{
			if (!m_Disposed)
			{
				if (Disposing)
				{
					if (m_BodyStream != null)
					{
						m_BodyStream.Close();
						m_BodyStream.Dispose();
					}
					if (m_BodyWriter != null)
					{
						m_BodyWriter.Close();
						m_BodyWriter.Dispose();
					}
				}
				m_BodyStream = null;
				m_BodyWriter = null;
				m_Cache = null;
				m_Cookies = null;
				m_Encoding = null;
				m_Headers = null;
				m_Disposed = true;
			}
		}


		public override System.Web.HttpCachePolicy Cache
		{
			get
			{
				return this.m_Cache;
			}
		}

		public override System.Text.Encoding ContentEncoding
		{
			get
			{
				return this.m_Encoding;
			}
			set
			{
				this.m_Encoding = value;
			}
		}

		public override string ContentType
		{
			get
			{
				return this.m_ContentType;
			}
			set
			{
				this.m_ContentType = value;
			}
		}

		public override HttpCookieCollection Cookies
		{
			get
			{
				return this.m_Cookies;
			}
		}

		public override NameValueCollection Headers
		{
			get
			{
				return this.m_Headers;
			}
		}

		public override System.IO.Stream OutputStream
		{
			get
			{
				return this.m_BodyStream;
			}
		}

		public override string RedirectLocation
		{
			get
			{
				return this.m_RedirectLocation;
			}
			set
			{
				this.m_RedirectLocation = value;
				// Keeps the Location header in step with the stored target: null or empty removes
				// it, and anything else replaces it. Redirect writes the field directly and skips
				// this.
				if (string.IsNullOrEmpty(m_RedirectLocation))
					this.m_Headers.Remove("Location");
				else
					this.m_Headers.Set("Location", value);
			}
		}

		public override int StatusCode
		{
			get
			{
				return this.m_StatusCode;
			}
			set
			{
				this.m_StatusCode = value;
			}
		}

		public override string StatusDescription
		{
			get
			{
				return this.m_StatusDescription;
			}
			set
			{
				this.m_StatusDescription = value;
			}
		}

		public override void AppendCookie(HttpCookie Cookie)
		{
			this.m_Cookies.Add(Cookie);
		}

		/// <summary>
		/// Adds rather than replaces, so two calls with one name give a single key whose value
		/// reads back as both values joined by a comma.
		/// </summary>
		public override void AppendHeader(string HeaderName, string HeaderValue)
		{
			this.m_Headers.Add(HeaderName, HeaderValue);
		}

		protected override void BinaryWriteImpl(byte[] BodyBlob)
		{
			this.m_BodyWriter.Write(BodyBlob);
		}

		public override void Clear()
		{
			this.ClearContent();
		}

		/// <summary>
		/// Truncating to zero also moves the position back to 0, so later writes start a fresh body
		/// while headers and cookies stay. Clear does the same thing.
		/// </summary>
		public override void ClearContent()
		{
			m_BodyStream.SetLength(0);
		}

		public override void ClearHeaders()
		{
			this.m_Headers.Clear();
		}

		public override void End()
		{
			throw new XBasicAbortScriptException();
		}

		public override void Redirect(string Url)
		{
			this.RedirectImplementation(Url);
		}

		public override void Redirect(string Url, bool EndResponse)
		{
			this.RedirectImplementation(Url, false, EndResponse);
		}

		public override void RedirectPermanent(string Url)
		{
			this.RedirectImplementation(Url, true, false);
		}

		public override void RedirectPermanent(string Url, bool EndResponse = false)
		{
			this.RedirectImplementation(Url, true, EndResponse);
		}

		public override void SendFile(string Filename, string OutputFilename = "__not__specified__")
		{
			this.SendFile(Filename, true, OutputFilename);
		}

		/// <summary>
		/// Sets ContentType from the file name and may add an attachment Content-Disposition. It
		/// then appends the whole file to the body at the current position. The two-argument
		/// overload passes PromptToSave true.
		/// </summary>
		public override void SendFile(string Filename, bool PromptToSave = false, string OutputFilename = "__not__specified__")
		{
			this.m_ContentType = ServerUtility.ResolveMIMEType(Filename, null);
			if (PromptToSave)
			{
				// The sentinel default means no name was given, so the download name becomes the
				// path's last segment, or empty if Path.GetFileName throws.
				if (OutputFilename == "__not__specified__")
				{
					try
					{
						OutputFilename = System.IO.Path.GetFileName(Filename);
					}
					catch
					{
						OutputFilename = string.Empty;
					}
				}
				this.m_Headers.Set("Content-Disposition", "attachment; filename=\"" + OutputFilename + "\"");
			}
			using (System.IO.FileStream _Stream = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				_Stream.CopyTo(this.m_BodyStream);
			}
		}

		/// <summary>
		/// Encodes with UTF-8 whatever ContentEncoding holds. The double and bool overloads do the
		/// same with the culture-formatted text from Convert.ToString.
		/// </summary>
		protected override void WriteImpl(string BodyText)
		{
			this.m_BodyWriter.Write(System.Text.Encoding.UTF8.GetBytes(BodyText));
		}

		protected override void WriteImpl(byte[] BodyBlob)
		{
			m_BodyWriter.Write(BodyBlob);
		}

		protected override void WriteImpl(double BodyData)
		{
			this.m_BodyWriter.Write(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(BodyData)));
		}

		protected override void WriteImpl(bool BodyData)
		{
			this.m_BodyWriter.Write(System.Text.Encoding.UTF8.GetBytes(System.Convert.ToString(BodyData)));
		}

		/// <summary>
		/// Records only the target and the status: 301 Moved Permanently when Permanent, otherwise
		/// 302 Found. AllOutput adds the Location header later for 301 and 302. With EndResponse,
		/// End throws and the caller's script stops here.
		/// </summary>
		private void RedirectImplementation(string Url, bool Permanent = false, bool EndResponse = false)
		{
			this.m_RedirectLocation = Url;
			if (Permanent)
			{
				this.m_StatusCode = 301;
				this.m_StatusDescription = "Moved Permanently";
			}
			else
			{
				this.m_StatusCode = 302;
				this.m_StatusDescription = "Found";
			}
			if (EndResponse)
			{
				this.End();
			}
		}
	}
}
