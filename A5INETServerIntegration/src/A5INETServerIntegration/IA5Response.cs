/*
 * Abstract base for an HTTP response that a host implements: cache policy, headers, cookies,
 * status, redirects, file sending, and the protected ...Impl writers. Callers use the public Write
 * and BinaryWrite overloads. Each Write overload first looks for a script writer attached to the
 * current thread. When there is one, the data goes to that writer and the response is not touched;
 * only without one does the call fall through to the matching WriteImpl. BinaryWrite has no such
 * check and goes straight to BinaryWriteImpl.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;

namespace A5INETServerIntegration
{
	public abstract class IA5Response : IDisposable
	{
		public abstract HttpCachePolicy Cache { get; }
		public abstract NameValueCollection Headers { get; }
		public abstract Stream OutputStream { get; }
		public abstract System.Text.Encoding ContentEncoding { get; set; }
		public abstract string ContentType { get; set; }
		public abstract HttpCookieCollection Cookies { get; }
		public abstract string RedirectLocation { get; set; }
		public abstract int StatusCode { get; set; }
		public abstract string StatusDescription { get; set; }

		public abstract void AppendCookie(HttpCookie Cookie);
		public abstract void AppendHeader(string Name, string Value);
		protected abstract void BinaryWriteImpl(byte[] BodyBlob);
		public abstract void Clear();
		public abstract void ClearContent();
		public abstract void ClearHeaders();
		public abstract void End();
		public abstract void Redirect(string Url);
		public abstract void Redirect(string Url, bool EndResponse);
		public abstract void RedirectPermanent(string Url);
		public abstract void RedirectPermanent(string Url, bool EndResponse);
		public abstract void SendFile(string Filename, string OutputFilename = "__not__specified__");
		public abstract void SendFile(string Filename, bool PromptToSave = false, string OutputFilename = "__not__specified__");
		protected abstract void WriteImpl(string BodyData);
		protected abstract void WriteImpl(byte[] BodyData);
		protected abstract void WriteImpl(double BodyData);
		protected abstract void WriteImpl(bool BodyData);

		/// <summary>
		/// Does nothing by default; subclasses that hold resources can override it.
		/// </summary>
		public virtual void Dispose() { }

		public void NoCache()
		{
			// Headers.Set replaces any existing values for these names rather than appending. The
			// Expires value is a fixed past date, the same one A5WebServer.HTTPDATE_PAST returns,
			// so the response counts as already expired.
			Headers.Set("Cache-Control", "no-store, no-cache, max-age=0, must-revalidate");
			Headers.Set("Expires", "Mon, 09 Jun 2003 09:25:00 GMT");
			Headers.Set("Pragma", "no-cache");
		}

		/// <summary>
		/// Bypasses the thread script writer that the Write overloads check.
		/// </summary>
		public void BinaryWrite(byte[] BodyBlob)
		{
			BinaryWriteImpl(BodyBlob);
		}

		public void Write(string BodyData)
		{
			// Looked up on every call, so the target follows whatever writer is attached to the
			// calling thread at that moment.
			A5DotNetReentry.XBasicWriter objXbWriter = A5DotNetReentry.XBasicSession.GetThreadScriptWriter();

			if (objXbWriter != null)
			{
				objXbWriter.Write(BodyData);
				return;
			}

			WriteImpl(BodyData);
		}

		public void Write(byte[] BodyData)
		{
			A5DotNetReentry.XBasicWriter objXbWriter = A5DotNetReentry.XBasicSession.GetThreadScriptWriter();

			if (objXbWriter != null)
			{
				objXbWriter.Write(BodyData);
				return;
			}

			WriteImpl(BodyData);
		}

		public void Write(double BodyData)
		{
			A5DotNetReentry.XBasicWriter objXbWriter = A5DotNetReentry.XBasicSession.GetThreadScriptWriter();

			if (objXbWriter != null)
			{
				objXbWriter.Write(BodyData);
				return;
			}

			WriteImpl(BodyData);
		}

		public void Write(bool BodyData)
		{
			A5DotNetReentry.XBasicWriter objXbWriter = A5DotNetReentry.XBasicSession.GetThreadScriptWriter();

			if (objXbWriter != null)
			{
				objXbWriter.Write(BodyData);
				return;
			}

			WriteImpl(BodyData);
		}
	};
}
