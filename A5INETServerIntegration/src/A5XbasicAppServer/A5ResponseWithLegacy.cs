using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using A5DotNetReentry;
using A5INETServerIntegration;

namespace A5XbasicAppServer
{
	/// <summary>
	/// Abstract Interface class for legacy X-BASIC support of A5Response support
	/// </summary>
	public abstract class IA5XbasicLegacyResponse : IA5Response
	{
		/// <summary>
		/// HIDDEN PROPERTY USED ONLY BY THE OLD INTERPRETER
		/// </summary>
		public abstract bool __hidden__ClearAEXCacheOnPageComplete
		{
			get;
			set;
		}

		/// <summary>
		/// HIDDEN PROPERTY USED ONLY BY THE OLD INTERPRETER
		/// </summary>
		public abstract bool __hidden__KeepAlive
		{
			get;
			set;
		}

		/// <summary>
		/// Read-only property, retrieves the total number of bytes to be transfered in response.
		/// </summary>
		public abstract long Bytes_To_Send
		{
			get;
		}

		/// <summary>
		/// Charset-part to include in the Content-Type
		/// </summary>
		public abstract string Charset
		{
			get;
			set;
		}

		/// <summary>
		/// The message body of the response (without Http headers)
		/// </summary>
		public abstract byte[] Message_Body
		{
			get;
			set;
		}

		/// <summary>
		/// the mime type of the content
		/// </summary>
		public abstract string Mime_Type
		{
			get;
			set;
		}

		/// <summary>
		/// contains the text of the reason phrase
		/// </summary>
		public abstract string Reason_Phrase
		{
			get;
			set;
		}

		/// <summary>
		/// contains the http status code number, to be used when serving-up errors
		/// </summary>
		public abstract string Status_Code
		{
			get;
			set;
		}

		/// <summary>
		/// creates a cookie with the Lifetime expressed in seconds
		/// </summary>
		public abstract bool AddCookie(string Name, string Value = "", int Lifetime = 0, bool HttpOnly = false, bool Secure = false, string Path = "/");

		/// <summary>
		/// Adds http headers that are not known or specified by the protocol.
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public abstract bool AddHeader(string Name, string Value = "__old_syntax__");

		/// <summary>
		/// Adds an Expires header with a fixed time/date variant string of the time described by the Expire string given. 
		/// (eg. 100 seconds, 2 hours - text form permitted only)
		/// </summary>
		/// <param name="Expire"></param>
		/// <returns></returns>
		public abstract bool Expire(string Expire);


	}

	/// <summary>
	/// Wraps the integrated response to add the old interpreter's property names. Nearly every
	/// member forwards to it.
	/// </summary>
	public class A5ResponseWithLegacy : IA5XbasicLegacyResponse
	{
		private A5ResponseIntegrated m_ResponseIntegrated;
		protected bool m_Disposed;
		protected bool m_ClearAexCache;

		protected string m_Charset = "";

		/// <summary>
		/// old hidden option
		/// </summary>
		protected bool m_UseKeepAlive = true;

		public A5ResponseWithLegacy() : base()
		{
			this.m_ResponseIntegrated = new A5ResponseIntegrated(true);
		}

		/// <summary>
		/// The wrapper takes ownership: disposing it also disposes the given response.
		/// </summary>
		public A5ResponseWithLegacy(A5ResponseIntegrated Response) : base()
		{
			this.m_ResponseIntegrated = Response;
		}

		~A5ResponseWithLegacy()
		{
			this.Dispose(false);
		}

		public override void Dispose()
		{
			this.Dispose(true);
			base.Dispose();

			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool Disposing)
		{
			if (!m_Disposed)
			{
				if (Disposing)
				{
					if (this.m_ResponseIntegrated != null)
						this.m_ResponseIntegrated.Dispose();
				}
				this.m_ResponseIntegrated = null;

				m_Disposed = true;
			}
		}

		public A5ResponseIntegrated A5Response
		{
			get
			{
				return this.m_ResponseIntegrated;
			}
		}

		/// <summary>
		/// HIDDEN PROPERTY USED ONLY BY THE OLD INTERPRETER
		/// </summary>
		public override bool __hidden__ClearAEXCacheOnPageComplete
		{
			get
			{
				return this.m_ClearAexCache;
			}
			set
			{
				this.m_ClearAexCache = value;
			}
		}

		/// <summary>
		/// HIDDEN PROPERTY USED ONLY BY THE OLD INTERPRETER
		/// </summary>
		public override bool __hidden__KeepAlive
		{
			get
			{
				return this.m_UseKeepAlive;
			}
			set
			{
				this.m_UseKeepAlive = value;
			}
		}

		/// <summary>
		/// Read-only property, retrieves the total number of bytes to be transfered in response.
		/// </summary>
		public override long Bytes_To_Send
		{
			get
			{
				// The length of the uncompressed buffered body, before any session rewriting or
				// gzip the serializer may apply.
				return this.m_ResponseIntegrated.OutputStream.Length;
			}
		}

		/// <summary>
		/// Charset-part to include in the Content-Type
		/// </summary>
		public override string Charset
		{
			get
			{
				return this.m_Charset;
			}
			set
			{
				this.m_Charset = value;
			}
		}

		/// <summary>
		/// The message body of the response (without Http headers)
		/// </summary>
		public override byte[] Message_Body
		{
			get
			{
				using (System.IO.MemoryStream _Dest = new System.IO.MemoryStream())
				{
					// Copies from the start but puts the position back, so later writes still
					// append at the current end.
					long srcPos = this.m_ResponseIntegrated.OutputStream.Position;
					this.m_ResponseIntegrated.OutputStream.Position = 0;
					this.m_ResponseIntegrated.OutputStream.CopyTo(_Dest);
					this.m_ResponseIntegrated.OutputStream.Position = srcPos;
					return _Dest.ToArray();
				}
			}
			set
			{
				// The body is read-only through this property. Write through OutputStream or the
				// Write methods instead.
				throw new XBasicReturnCodeException(30012);
			}
		}

		/// <summary>
		/// the mime type of the content
		/// </summary>
		public override string Mime_Type
		{
			get
			{
				return this.m_ResponseIntegrated.ContentType;
			}
			set
			{
				this.m_ResponseIntegrated.ContentType = value;
			}
		}

		/// <summary>
		/// contains the text of the reason phrase
		/// </summary>
		public override string Reason_Phrase
		{
			get
			{
				return this.m_ResponseIntegrated.StatusDescription;
			}
			set
			{
				this.m_ResponseIntegrated.StatusDescription = value;
			}
		}

		/// <summary>
		/// contains the http status code number, to be used when serving-up errors
		/// </summary>
		public override string Status_Code
		{
			get
			{
				// Returned as text because the serializer compares it with strings such as "204"
				// and takes its first character.
				return System.Convert.ToString(this.m_ResponseIntegrated.StatusCode);
			}
			set
			{
				try
				{
					// Values that are not numbers are ignored, so the old status is kept. For
					// example "abc" leaves 200.
					this.m_ResponseIntegrated.StatusCode = System.Convert.ToInt32(value);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// creates a cookie with the Lifetime expressed in seconds
		/// </summary>
		public bool Add_Cookie(string Name, string Value = "", int Lifetime = 0, bool HttpOnly = false, bool Secure = false, string Path = "/")
		{
			// The underscored old name is rejected with a return code. Only AddCookie works.
			throw new XBasicReturnCodeException(30010);
		}

		/// <summary>
		/// creates a cookie with the Lifetime expressed in seconds
		/// </summary>
		public override bool AddCookie(string Name, string Value = "", int Lifetime = 0, bool HttpOnly = false, bool Secure = false, string Path = "/")
		{
			// A null Name is not caught here and fails in the HttpCookie constructor, not with
			// false.
			if (Name == "")
			{
				return false;
			}
			HttpCookie _NewCookie = new HttpCookie(Name, Value);
			// Zero leaves Expires unset, which makes a session cookie. Negative values give a past
			// date, which deletes the cookie.
			if (Lifetime != 0)
			{
				_NewCookie.Expires = System.DateTime.Now.AddSeconds(Lifetime);
			}
			_NewCookie.HttpOnly = HttpOnly;
			_NewCookie.Secure = Secure;
			_NewCookie.Path = Path;
			this.m_ResponseIntegrated.Cookies.Add(_NewCookie);
			return true;
		}

		/// <summary>
		/// Adds http headers that are not known or specified by the protocol.
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public bool Add_Header(string Name, string Value = "")
		{
			// Rejected old name. Use AddHeader.
			throw new XBasicReturnCodeException(30011);
		}

		/// <summary>
		/// Adds http headers that are not known or specified by the protocol.
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		/// <returns></returns>
		public override bool AddHeader(string Name, string Value = "__old_syntax__")
		{
			// In the old syntax one string carries both parts: "X-Foo: bar" becomes name "X-Foo"
			// and value "bar".
			if (Value == "__old_syntax__")
			{
				// With no colon, _Pos is -1. The value becomes the whole string and Substring(0,
				// -1) throws.
				int _Pos = Name.IndexOf(":");
				Value = Name.Substring(_Pos + 1).TrimStart();
				Name = Name.Substring(0, _Pos);
			}
			// Set replaces any earlier value, unlike AppendHeader.
			this.m_ResponseIntegrated.Headers.Set(Name, Value);
			return true;
		}

		/// <summary>
		/// Adds an Expires header with a fixed time/date variant string of the time described by the Expire string given. 
		/// (eg. 100 seconds, 2 hours - text form permitted only)
		/// </summary>
		/// <param name="Expire"></param>
		/// <returns></returns>
		public override bool Expire(string Expire)
		{
			string ExpireTime = "";
			// Only the leading number is used, for example "2 hours" gives 2 and unit "hours".
			int ExpireNumber = (int)DrasaFen.Util.Val(Expire);
			int ExpireMultiplier = 1;
			string ExpireUnit = DrasaFen.Extensions.Word(Expire, -1, " ").ToLower();
			// -1 asks for a date already past, so the page is treated as expired at once.
			if (ExpireNumber == -1)
			{
				// past page
				ExpireTime = "Mon, 09 Jun 2003 09:25:00 GMT";
			}
			else
			{
				if (ExpireUnit == "days")
				{
					ExpireMultiplier = 60 * 60 * 24;
				}
				else if (ExpireUnit == "hours")
				{
					ExpireMultiplier = 60 * 60;
				}
				else if (ExpireUnit == "weeks")
				{
					ExpireMultiplier = 60 * 60 * 24 * 7;
				}
				else if (ExpireUnit == "minutes")
				{
					ExpireMultiplier = 60;
				}
				else if (ExpireUnit == "seconds")
				{
					ExpireMultiplier = 1;
				}
				else
				{
					// An unknown or missing unit, for example "5 fortnights", falls back to an
					// expiry one second from now.
					ExpireNumber = 1;
					ExpireMultiplier = 1;
				}
				DateTime _Now = DateTime.Now;
				// The product is int, so very large counts overflow. For example, 400 weeks is
				// more than int.MaxValue seconds.
				DateTime _Expire = _Now.AddSeconds(ExpireNumber * ExpireMultiplier);
				// "r" gives the RFC 1123 form required for HTTP dates, for example "Tue, 10 Jun
				// 2003 09:25:00 GMT".
				ExpireTime = _Expire.ToUniversalTime().ToString("r");
			}
			this.m_ResponseIntegrated.Headers.Set("Expires", ExpireTime);
			return true;
		}

		public override void SendFile(string Filename, bool PromptToSave = false, string OutputFilename = "__not__specified__")
		{
			this.m_ResponseIntegrated.SendFile(Filename, PromptToSave, OutputFilename);
		}

		public override void SendFile(string Filename, string OutputFilename = "__not__specified__")
		{
			this.m_ResponseIntegrated.SendFile(Filename, OutputFilename);
		}

		public override System.Web.HttpCachePolicy Cache
		{
			get
			{
				return this.m_ResponseIntegrated.Cache;
			}
		}

		public override System.Text.Encoding ContentEncoding
		{
			get
			{
				return this.m_ResponseIntegrated.ContentEncoding;
			}
			set
			{
				this.m_ResponseIntegrated.ContentEncoding = value;
			}
		}

		public override string ContentType
		{
			get
			{
				return this.m_ResponseIntegrated.ContentType;
			}
			set
			{
				this.m_ResponseIntegrated.ContentType = value;
			}
		}

		public override System.Web.HttpCookieCollection Cookies
		{
			get
			{
				return this.m_ResponseIntegrated.Cookies;
			}
		}

		public override System.Collections.Specialized.NameValueCollection Headers
		{
			get
			{
				return this.m_ResponseIntegrated.Headers;
			}
		}

		public override System.IO.Stream OutputStream
		{
			get
			{
				return this.m_ResponseIntegrated.OutputStream;
			}
		}

		public override string RedirectLocation
		{
			get
			{
				return this.m_ResponseIntegrated.RedirectLocation;
			}
			set
			{
				this.m_ResponseIntegrated.RedirectLocation = value;
			}
		}

		public override int StatusCode
		{
			get
			{
				return this.m_ResponseIntegrated.StatusCode;
			}
			set
			{
				this.m_ResponseIntegrated.StatusCode = value;
			}
		}

		public override string StatusDescription
		{
			get
			{
				return this.m_ResponseIntegrated.StatusDescription;
			}
			set
			{
				this.m_ResponseIntegrated.StatusDescription = value;
			}
		}

		public override void AppendCookie(HttpCookie Cookie)
		{
			this.m_ResponseIntegrated.AppendCookie(Cookie);
		}

		public override void AppendHeader(string Name, string Value)
		{
			this.m_ResponseIntegrated.AppendHeader(Name, Value);
		}

		protected override void BinaryWriteImpl(byte[] BodyBlob)
		{
			this.m_ResponseIntegrated.BinaryWrite(BodyBlob);
		}

		public override void Clear()
		{
			this.m_ResponseIntegrated.Clear();
		}

		public override void ClearContent()
		{
			this.m_ResponseIntegrated.ClearContent();
		}

		public override void ClearHeaders()
		{
			this.m_ResponseIntegrated.ClearHeaders();
		}

		public override void End()
		{
			this.m_ResponseIntegrated.End();
		}

		public override void Redirect(string Url)
		{
			this.m_ResponseIntegrated.Redirect(Url);
		}

		public override void Redirect(string Url, bool EndResponse)
		{
			this.m_ResponseIntegrated.Redirect(Url, EndResponse);
		}

		public override void RedirectPermanent(string Url)
		{
			this.m_ResponseIntegrated.RedirectPermanent(Url);
		}

		public override void RedirectPermanent(string Url, bool EndResponse)
		{
			this.m_ResponseIntegrated.RedirectPermanent(Url, EndResponse);
		}

		protected override void WriteImpl(string BodyData)
		{
			m_ResponseIntegrated.Write(BodyData);
		}


		protected override void WriteImpl(byte[] BodyData)
		{
			m_ResponseIntegrated.Write(BodyData);
		}

		protected override void WriteImpl(double BodyData)
		{
			m_ResponseIntegrated.Write(BodyData);
		}

		protected override void WriteImpl(bool BodyData)
		{
			m_ResponseIntegrated.Write(BodyData);
		}
	}
}
