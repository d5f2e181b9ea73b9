// STAND-IN for the native host's Xbasic interpreter (the application server's script engine), which
// cannot be had here. It runs no Xbasic: it answers the named functions and host classes that the
// bridge (XBasicSession, XBasicObject) is asked for, just enough for the project's code to run on
// real input. Compiled into A5DotNet.dll.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using A5DotNetReentry;

namespace Xbasic
{
	public static partial class Interpreter
	{
		static readonly Dictionary<string, Func<object[], object>> Functions = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Evaluate_A5W", Args => EvaluateA5W(Args[0] is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])Args[0]) : Convert.ToString(Args[0]), Convert.ToString(Args[1]), (XBasicValue)Args[2]) },
			{ "evaluate_with", Args => EvaluateWith(Convert.ToString(Args[0]), (XBasicValue)Args[1]) },
			{ "__hidden__httpd_settings_get", Args => HostSettings() },
			{ "__hidden__IxnoRelLoadClientDLL", Args => false },
		};

		static readonly Dictionary<int, string> DebuggerPins = new Dictionary<int, string>();
		static readonly Dictionary<uint, MemoryStream> ScriptOutputs = new Dictionary<uint, MemoryStream>();

		/// <summary>
		/// The writer of the script that runs on this thread; the host sets it while a script runs.
		/// </summary>
		[ThreadStatic] public static XBasicWriter ThreadScriptWriter;

		internal static object Invoke(string Function, object[] Args)
		{
			Func<object[], object> Body;
			if (!Functions.TryGetValue(Function, out Body) && !SecurityFunctions.TryGetValue(Function, out Body)) throw new XBasicErrorException("Function not found: " + Function);
			return Body(Args);
		}

		internal static XBasicValue CreateInstance(string Type)
		{
			if (String.Equals(Type, "WebRequest", StringComparison.OrdinalIgnoreCase)) return new WebRequest();
			throw new XBasicErrorException("Class not found: " + Type);
		}

		/// <summary>
		/// The settings of the host's web server: a fresh session folder under the temp directory.
		/// </summary>
		static XBasicValue HostSettings()
		{
			string SessionPath = Path.Combine(Path.GetTempPath(), "a5session_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(SessionPath);
			XBasicValue Folders = new XBasicValue("P");
			Folders.Members["Path"] = SessionPath;
			Folders.Members["Url"] = "/session/";
			XBasicValue Settings = new XBasicValue("P");
			Settings.Members["SessionFolders"] = Folders;
			return Settings;
		}

		/// <summary>
		/// A result object as the interpreter's functions return them.
		/// </summary>
		internal static XBasicValue Result(int Code, string Text, object ReturnDataValue = null)
		{
			XBasicValue Value = new XBasicValue("P");
			Value.Members["Code"] = (double)Code;
			Value.Members["Text"] = Text;
			Value.Members["NativeCode"] = 0.0;
			Value.Members["NativeText"] = "";
			Value.Members["RowsAffected"] = 0.0;
			Value.Members["ReturnDataValue"] = ReturnDataValue ?? "";
			Value.Members["Error"] = Code != 0;
			return Value;
		}

		static readonly Regex Assignment = new Regex(@"^([A-Za-z_][\w.]*)\s*=\s*(""(?:[^""]|"""")*""|-?\d+(?:\.\d+)?|\.[tTfF]\.)$");
		static readonly Regex Macro = new Regex(@"^macro\s+(?:system\s+)?([A-Za-z_:][\w.:]*)\s*\(.*?\)\s+as\s+(.*)$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Reads assignment lines (name = "text", name = number, name = .t./.f.), macro definitions,
		/// blank lines and ' comments into the frame; gives the first line it can't read, or null.
		/// </summary>
		static string ReadLines(string Source, XBasicValue Frame)
		{
			XBasicObject Target = new XBasicObject(Frame);
			string[] Lines = (Source ?? "").Split('\n');
			for (int i = 0; i < Lines.Length; i++)
			{
				string Line = Lines[i].Trim();
				if (Line.Length == 0 || Line.StartsWith("'")) continue;
				Match Found = Assignment.Match(Line);
				if (Found.Success)
				{
					string Text = Found.Groups[2].Value;
					if (Text.StartsWith("\"")) Target.SetMember(Found.Groups[1].Value, Text.Substring(1, Text.Length - 2).Replace("\"\"", "\""));
					else if (Text.StartsWith(".")) Target.SetMember(Found.Groups[1].Value, char.ToLower(Text[1]) == 't');
					else Target.SetMember(Found.Groups[1].Value, double.Parse(Text, CultureInfo.InvariantCulture));
					continue;
				}
				Found = Macro.Match(Line);
				if (!Found.Success) return "Syntax error on line " + (i + 1) + ": " + Line;
				object Earlier;
				Frame.Members.TryGetValue(Found.Groups[1].Value, out Earlier);
				Frame.Members[Found.Groups[1].Value] = (Earlier == null ? "" : Earlier + "\r\n") + Found.Groups[2].Value;
			}
			return null;
		}

		static XBasicValue EvaluateA5W(string Source, string FileName, XBasicValue Frame)
		{
			string Error = ReadLines(Source, Frame);
			return Error == null ? Result(0, "") : Result(1, FileName + ": " + Error);
		}

		static string EvaluateWith(string Source, XBasicValue Frame)
		{
			return ReadLines(Source, Frame) ?? "";
		}

		/// <summary>
		/// Adds the tracking string to each relative link (href, src, action) of a page.
		/// </summary>
		internal static string AppendINETSession(string Html, string Tracking)
		{
			return Regex.Replace(Html, @"\b(href|src|action)\s*=\s*([""'])([^""'#]*?)(#[^""']*)?\2", Link =>
			{
				string Url = Link.Groups[3].Value;
				if (Regex.IsMatch(Url, @"^(\w+:|//)")) return Link.Value;
				return Link.Groups[1].Value + "=" + Link.Groups[2].Value + Url + (Url.Contains("?") ? "&" : "?") + Tracking + Link.Groups[4].Value + Link.Groups[2].Value;
			}, RegexOptions.IgnoreCase);
		}

		internal static string RemoteDebuggerIdLookup(int Pin)
		{
			lock (DebuggerPins)
			{
				string Key;
				return DebuggerPins.TryGetValue(Pin, out Key) ? Key : "";
			}
		}

		internal static void RemoteDebuggerRegisterPin(string Key, int Pin)
		{
			lock (DebuggerPins) DebuggerPins[Pin] = Key;
		}

		internal static void WriteScriptOutput(uint Pointer, byte[] Data)
		{
			lock (ScriptOutputs)
			{
				MemoryStream Output;
				if (!ScriptOutputs.TryGetValue(Pointer, out Output)) ScriptOutputs[Pointer] = Output = new MemoryStream();
				Output.Write(Data, 0, Data.Length);
			}
		}

		/// <summary>
		/// What the scripts wrote through the writer with this pointer.
		/// </summary>
		public static byte[] ScriptOutput(uint Pointer)
		{
			lock (ScriptOutputs)
			{
				MemoryStream Output;
				return ScriptOutputs.TryGetValue(Pointer, out Output) ? Output.ToArray() : new byte[0];
			}
		}
	}
}
