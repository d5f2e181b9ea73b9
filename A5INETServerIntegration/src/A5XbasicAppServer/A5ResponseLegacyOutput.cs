/*
 * Turns a buffered response into the raw bytes of an HTTP message: a status line, each header, a
 * Set-Cookie line per cookie, a blank line, then the body unless the request is HEAD. Before
 * writing, AllOutput may rewrite the body for cookieless sessions, gzip it, and set
 * Content-Length, Content-Type and Location on the response's own headers, so the response is left
 * changed. AddSessionIDToCSS adds the session string to url('...') references in CSS bytes.
 */
using System;
using System.Text;
using System.Web;
using System.IO;
using A5DotNetReentry;

namespace A5XbasicAppServer
{
	public class A5ResponseLegacyOutput
	{
		public static byte[] AllOutput(A5XbasicAppServer.A5ResponseWithLegacy Response, string Protocol = "HTTP/1.1", bool GzipOutput = false, A5XbasicAppServer.A5WebServer Server = null, bool CookielessSession = false, string SessionTrackingUrlString = "", bool HeadRequest = false, string UserAgent = "")
		{
			// The list is tested with substring Contains, so a type counts if it appears anywhere
			// in the list. An empty ContentType always counts, because every string contains the
			// empty string.
			String UTF8ContentTypeExemptions = "text/plain,text/html,application/x-javascript,application/xhtml+xml,text/css,text/xml,application/json";
			String NewLine = "\r\n";

			using (MemoryStream _Bytes = new MemoryStream())
			{
				using (BinaryWriter _Writer = new BinaryWriter(_Bytes))
				{
					Boolean AllowContentTypeEncoding;

					AllowContentTypeEncoding = UTF8ContentTypeExemptions.Contains(Response.ContentType.ToLower());

					// Fix for browsers with extensions such as MS Office that do weird stuff
					if (!UserAgent.Contains("; MSIE ")) UTF8ContentTypeExemptions += ",application/pdf";

					Boolean AllowGZipCompression;
					// This is tested after application/pdf may be appended, so PDFs can be gzipped
					// but never get the session rewrite. The user agent "Mozilla/5.0" allows gzip
					// for a PDF, while "Mozilla/4.0 (compatible; MSIE 8.0)" does not.
					AllowGZipCompression = UTF8ContentTypeExemptions.Contains(Response.ContentType.ToLower());

					byte[] TempMessageBody = new byte[0];

					// if the 1xx, 204 or 304 status codes are present do not output message body and do not allow
					// content encoding or content types.
					if ((Response.Status_Code == "204") || (Response.Status_Code == "304") || (Response.Status_Code.Substring(0, 1) == "1"))
					{
						// The body is emptied and the content headers are dropped. TempMessageBody
						// stays empty, so no Content-Length is set and nothing follows the blank
						// line.
						Response.ClearContent();
						Response.Headers.Remove("Content-Type");
						Response.Headers.Remove("Content-Encoding");
						Response.Headers.Remove("Vary");
					}
					else
					{

						// Rewrites the body only for a cookieless session with a listed content
						// type and a tracking string that is non-empty and doesn't end in '='. The
						// body is decoded and re-encoded as UTF-8 around the call.
						if (CookielessSession && (AllowContentTypeEncoding != false) && (!string.IsNullOrEmpty(SessionTrackingUrlString)) && (!SessionTrackingUrlString.EndsWith("=")))
						{
							TempMessageBody = Encoding.UTF8.GetBytes(A5DotNetReentry.XBasicSession.AppendINETSession(Encoding.UTF8.GetString(Response.Message_Body), SessionTrackingUrlString));
							Response.NoCache();
						}
						else
						{
							TempMessageBody = Response.Message_Body;
						}

						if (GzipOutput)
						{
							if (AllowGZipCompression)
							{
								TempMessageBody = DrasaFen.Util.GzipBlob(TempMessageBody, false);
								Response.Headers.Set("Content-Encoding", "gzip");
								Response.Headers.Set("Vary", "Accept-Encoding");
							}
						}

						if (!HeadRequest && Response.Status_Code != "304" && Response.Status_Code != "204" && Response.Status_Code.Substring(0, 1) != "1")
						{
							// Measured after rewriting and compression, so it matches the bytes
							// actually sent. A HEAD request gets no Content-Length.
							Response.Headers.Set("Content-Length", System.Convert.ToString(TempMessageBody.Length));
						}

						// Content-Type is sent only with a non-empty body, falling back to the
						// type resolved for an empty name. New keys come after the script's own
						// headers, since insertion order is kept.
						if (TempMessageBody.Length > 0)
						{
							if (string.IsNullOrEmpty(Response.ContentType))
							{
								if (Server != null)
								{
									Response.ContentType = Server.ResolveMIMEType("");
								}
								else
								{
									Response.ContentType = ServerUtility.ResolveMIMEType("", null);
								}
							}
							Response.Headers.Set("Content-Type", Response.ContentType);
						}
					}
					if (CookielessSession && !string.IsNullOrEmpty(Response.RedirectLocation))
					{
						if (!string.IsNullOrEmpty(SessionTrackingUrlString))
						{
							// For example, "/p.a5w?x=1" gains "&" plus the tracking string, and
							// "/p.a5w" gains "?". Assigning through the property also updates the
							// Location header.
							if (Response.RedirectLocation.Contains("?"))
							{
								Response.RedirectLocation += "&" + SessionTrackingUrlString;
							}
							else
							{
								Response.RedirectLocation += "?" + SessionTrackingUrlString;
							}
						}
					}

					// this only gets output for 3xx redirection responses
					if (Response.StatusCode == 301 || Response.StatusCode == 302)
					{
						// Needed because Redirect stores the target without touching the header.
						Response.Headers.Set("Location", Response.RedirectLocation);
					}

					// write out the header, and all headers and cookies
					_Writer.Write(Encoding.Default.GetBytes(Protocol + " " + Response.Status_Code + " " + Response.Reason_Phrase + NewLine));

					for (int _IndexA = 0; _IndexA < Response.Headers.Count; _IndexA++)
					{
						// Each key is written once using Get, so values appended twice under one
						// name come out on one line, joined by commas.
						_Writer.Write(Encoding.Default.GetBytes(Response.Headers.GetKey(_IndexA) + ": " + Response.Headers.Get(Response.Headers.GetKey(_IndexA)) + NewLine));
					}

					for (int _IndexA = 0; _IndexA < Response.Cookies.Count; _IndexA++)
					{
						HttpCookie _CurrCookie = Response.Cookies.Get(_IndexA);
						_Writer.Write(Encoding.Default.GetBytes("Set-Cookie: " + _CurrCookie.Name + "=" + _CurrCookie.Value + ";"));
						// Year 1 means Expires was never set (DateTime.MinValue), which gives a
						// session cookie with no expires attribute. Otherwise the date is written
						// in RFC 1123 form in UTC.
						if (_CurrCookie.Expires.Year != 1)
						{
							_Writer.Write(Encoding.Default.GetBytes(" expires=" + _CurrCookie.Expires.ToUniversalTime().ToString("r") + ";"));
						}
						if (_CurrCookie.HttpOnly)
						{
							_Writer.Write(Encoding.Default.GetBytes(" HttpOnly;"));
						}
						if (_CurrCookie.Secure)
						{
							_Writer.Write(Encoding.Default.GetBytes(" Secure;"));
						}
						_Writer.Write(Encoding.Default.GetBytes(" path=" + _CurrCookie.Path));
						_Writer.Write(Encoding.Default.GetBytes(NewLine));
					}
					_Writer.Write(Encoding.Default.GetBytes(NewLine));  // extra new line separates headers from body

					if (!HeadRequest) _Writer.Write(TempMessageBody);

					return _Bytes.ToArray();
				}
			}
		}

		/// <summary>
		/// <para>Appends SessionTrackingUrlString to the query string of every url('...') in the CSS</para>
		/// </summary>
		/// <param name="MessageBody">MessageBody</param>
		/// <param name="SessionTrackingUrlString">Session Id</param>
		/// <returns>Encoded Message Body</returns>
		public static byte[] AddSessionIDToCSS(byte[] MessageBody, string SessionTrackingUrlString)
		{
			System.Text.StringBuilder _CSS_Output = new System.Text.StringBuilder();
			_CSS_Output.Capacity = 2 * MessageBody.Length;
			byte utfu = Encoding.UTF8.GetBytes("u")[0];
			byte utfr = Encoding.UTF8.GetBytes("r")[0];
			byte utfl = Encoding.UTF8.GetBytes("l")[0];
			byte utfOpenParen = Encoding.UTF8.GetBytes("(")[0];
			byte utfQuote = Encoding.UTF8.GetBytes("'")[0];
			// Copies bytes one by one as chars. At a 'u' followed by at least five bytes that
			// begin with "rl('", it copies the URL up to the next single quote and adds the
			// tracking string before the closing quote.
			for (int _IndexA = 0; _IndexA < MessageBody.Length; _IndexA++)
			{
				if (MessageBody[_IndexA] == utfu)
				{
					if (_IndexA + 5 < MessageBody.Length)
					{
						if (MessageBody[_IndexA + 1] == utfr && MessageBody[_IndexA + 2] == utfl && MessageBody[_IndexA + 3] == utfOpenParen && MessageBody[_IndexA + 4] == utfQuote)
						{
							// start of found URL
							_CSS_Output.Append("url('");
							_IndexA = _IndexA + 5;
							int _IndexB = 0;
							Boolean HasQueryString = false;
							for (_IndexB = 0; _IndexB < MessageBody.Length - _IndexA; _IndexB++)
							{
								if (MessageBody[_IndexA + _IndexB] == Encoding.UTF8.GetBytes("'")[0])
								{
									break;
								}
								else if (MessageBody[_IndexA + _IndexB] == Encoding.UTF8.GetBytes("?")[0])
								{
									HasQueryString = true;
								}
								_CSS_Output.Append((char)MessageBody[_IndexA + _IndexB]);
							}
							// A '?' seen inside the URL means a query already exists, so the
							// string is joined with '&'. With tracking string S, url('a.png?v=2')
							// becomes url('a.png?v=2&S') and url('a.png') becomes url('a.png?S').
							if (HasQueryString)
							{
								_CSS_Output.Append("&");
							}
							else
							{
								_CSS_Output.Append("?");
							}
							_CSS_Output.Append(SessionTrackingUrlString + "'");
							// Leaves _IndexA on the closing quote, which the loop's increment then
							// skips because a quote was already appended. With no closing quote,
							// the URL runs to the end of the data and still gets the suffix and a
							// quote.
							_IndexA = _IndexA + _IndexB;
						}
						else
						{
							_CSS_Output.Append((char)MessageBody[_IndexA]);
						}
					}
					else
					{
						_CSS_Output.Append((char)MessageBody[_IndexA]);
					}
				}
				else
				{
					_CSS_Output.Append((char)MessageBody[_IndexA]);
				}
			}
			// Each byte was appended as the char of the same value, so Latin-1 gives the bytes back.
			return Encoding.GetEncoding(28591).GetBytes(_CSS_Output.ToString());
		}
	}
}
