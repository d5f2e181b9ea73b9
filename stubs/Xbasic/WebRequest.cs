// STAND-IN for the host's WebRequest class (the native server's parsed HTTP request), which cannot be
// had here: InitFromString parses a raw request into the members and methods that A5Request reads.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using A5DotNetReentry;

namespace Xbasic
{
	/// <summary>
	/// A list of named parameters, each with values (ParsedMimeDoc.Cookies and .Headers).
	/// </summary>
	internal class ParameterList : XBasicValue
	{
		readonly List<XBasicValue> m_Parameters = new List<XBasicValue>();

		public ParameterList() : base("ParameterList")
		{
			Members["ParameterCount"] = 0.0;
		}

		public void Add(string Name, string Text)
		{
			XBasicValue Found = m_Parameters.Find(P => String.Equals((string)P.Members["Name"], Name, StringComparison.OrdinalIgnoreCase));
			if (Found == null)
			{
				m_Parameters.Add(Found = new Parameter(Name));
				Members["ParameterCount"] = (double)m_Parameters.Count;
			}
			((Parameter)Found).Values.Add(Encoding.Default.GetBytes(Text));
			Found.Members["ValueCount"] = (double)((Parameter)Found).Values.Count;
		}

		/// <summary>
		/// Parameter(i) and FormArgument(i) count from 1.
		/// </summary>
		public override object InvokeMethod(string Method, object[] Args)
		{
			if (String.Equals(Method, "Parameter", StringComparison.OrdinalIgnoreCase) || String.Equals(Method, "FormArgument", StringComparison.OrdinalIgnoreCase))
				return m_Parameters[Convert.ToInt32(Args[0]) - 1];
			return base.InvokeMethod(Method, Args);
		}
	}

	internal class Parameter : XBasicValue
	{
		public readonly List<byte[]> Values = new List<byte[]>();

		public Parameter(string Name) : base("Parameter")
		{
			Members["Name"] = Name;
			Members["ValueCount"] = 0.0;
		}

		public override object InvokeMethod(string Method, object[] Args)
		{
			if (String.Equals(Method, "Value", StringComparison.OrdinalIgnoreCase)) return Values[Convert.ToInt32(Args[0]) - 1];
			return base.InvokeMethod(Method, Args);
		}
	}

	internal class WebRequest : XBasicValue
	{
		public WebRequest() : base("WebRequest")
		{
		}

		public override object InvokeMethod(string Method, object[] Args)
		{
			if (!String.Equals(Method, "InitFromString", StringComparison.OrdinalIgnoreCase)) return base.InvokeMethod(Method, Args);
			InitFromString(Convert.ToString(Args[0]));
			return true;
		}

		void InitFromString(string Raw)
		{
			int HeaderEnd = Raw.IndexOf("\r\n\r\n");
			string Head = HeaderEnd < 0 ? Raw : Raw.Substring(0, HeaderEnd);
			string Body = HeaderEnd < 0 ? "" : Raw.Substring(HeaderEnd + 4);
			string[] Lines = Head.Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] RequestLine = Lines[0].Split(' ');
			string Uri = RequestLine.Length > 1 ? RequestLine[1] : "/";
			string Protocol = RequestLine.Length > 2 ? RequestLine[2] : "HTTP/1.0";
			int Question = Uri.IndexOf('?');
			string Path = HttpUtility.UrlDecode(Question < 0 ? Uri : Uri.Substring(0, Question));

			foreach (string Name in new[] { "Accept", "AcceptEncoding", "AcceptLanguage", "Connection", "Cookie", "Host", "Referer", "UserAgent", "ContentType",
				"Auth_Type", "Auth_User", "Auth_Password", "REMOTE_ADDR", "ApplicationRoot", "ApplicationRootUrl" })
				Members[Name] = "";
			Members["REQUEST_METHOD"] = RequestLine[0];
			Members["REQUEST_URI"] = Uri;
			Members["QUERY_STRING"] = Question < 0 ? "" : Uri.Substring(Question + 1);
			Members["ScriptName"] = Path;
			Members["Script_Name"] = Path;
			Members["SERVER_PROTOCOL"] = Protocol;
			Members["ProtocolVersion"] = Protocol.Substring(Protocol.IndexOf('/') + 1);
			Members["Headers"] = Head;
			Members["ContentLength"] = (double)Body.Length;
			Members["IsLocal"] = false;
			Members["Variables"] = new XBasicValue("P");

			ParameterList Headers = new ParameterList(), Cookies = new ParameterList(), Form = new ParameterList();
			for (int i = 1; i < Lines.Length; i++)
			{
				int Colon = Lines[i].IndexOf(':');
				if (Colon < 0) continue;
				string Name = Lines[i].Substring(0, Colon).Trim(), Text = Lines[i].Substring(Colon + 1).Trim();
				Headers.Add(Name, Text);
				string Member = Name.Replace("-", "");
				if (Members.ContainsKey(Member) && Members[Member] is string) Members[Member] = Text;
				if (String.Equals(Name, "Cookie", StringComparison.OrdinalIgnoreCase))
				{
					foreach (string Crumb in Text.Split(';'))
					{
						int Equal = Crumb.IndexOf('=');
						if (Crumb.Trim().Length > 0) Cookies.Add((Equal < 0 ? Crumb : Crumb.Substring(0, Equal)).Trim(), Equal < 0 ? "" : HttpUtility.UrlDecode(Crumb.Substring(Equal + 1).Trim()));
					}
				}
				if (String.Equals(Name, "Authorization", StringComparison.OrdinalIgnoreCase) && Text.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				{
					string Pair = Encoding.UTF8.GetString(Convert.FromBase64String(Text.Substring(6).Trim()));
					Members["Auth_Type"] = "Basic";
					Members["Auth_User"] = Pair.Split(':')[0];
					Members["Auth_Password"] = Pair.Substring(Pair.IndexOf(':') + 1);
				}
			}
			if (((string)Members["ContentType"]).StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
			{
				foreach (string Pair in Body.Split('&'))
				{
					int Equal = Pair.IndexOf('=');
					if (Pair.Length > 0) Form.Add(HttpUtility.UrlDecode(Equal < 0 ? Pair : Pair.Substring(0, Equal)), Equal < 0 ? "" : HttpUtility.UrlDecode(Pair.Substring(Equal + 1)));
				}
			}

			Form.Members["Cookies"] = Cookies;
			Form.Members["Headers"] = Headers;
			Form.Members["FormArgumentCount"] = Form.Members["ParameterCount"];
			Members["ParsedMimeDoc"] = Form;
		}
	}
}
