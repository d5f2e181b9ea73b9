/*
 * Extension helpers for building generated text. They indent with tabs, escape quotes and line
 * breaks into C-style literals, extract numbered words or lines through Util.Word, and flush
 * StringBuilder content to a TextWriter or a file, optionally emptying the builder afterwards.
 */
using System;
using System.IO;
using System.Text;
using DrasaFen;

namespace DrasaFen
{
	public static class Extensions
	{
		 public static void Clear(this StringBuilder s)
		 {
			 s.Length = 0;
		 }

		 public static void EscapeLiterals(this StringBuilder s)
		 {
			 s.Replace("\"", "\\\"");
			 // Quotes are escaped first. Each CRLF then becomes backslash, r, backslash, followed
			 // by a real newline, so "a\r\nb" becomes a\r\ on one line and b on the next.
			 s.Replace("\r\n", @"\r\" + "\n");
		 }

		 public static void Indent(this StringBuilder s)
		 {
			 s.Append("\t");
		 }

		 public static void Indent(this StringBuilder s, int IndentLevel)
		 {
			 int I;

			 for (I=0; I<IndentLevel; I++)
			 {
				 s.Append("\t");
			 }
		 }

		 public static void AppendLine(this StringBuilder s, string Value, int IndentLevel)
		 {
			 Indent(s, IndentLevel);
			 s.AppendLine(Value);
		 }

		 public static string EscapeLiterals(this string s)
		 {
			 s = s.Replace("\"", "\\\"");
			 s = s.Replace("\r\n", @"\r\" + "\n");

			 return s;
		 }

		 public static string Line(this StringBuilder s, int LineNumber)
		 {
			 return Util.Word(s.ToString(), LineNumber, "\n");
		 }

		 public static  string Word(this StringBuilder s, int Number)
		 {
			 return Util.Word(s.ToString(), Number, "\r\n");
		 }

		 public static string Word(this StringBuilder s, int Number, string Delimiter)
		 {
			 return Util.Word(s.ToString(), Number, Delimiter);
		 }

		 public static string FixUpCLiteral(this string TextIn)
		 {
			 string TextOut;

			 TextOut = TextIn;

			 // Backslashes are doubled before any other step, so the backslashes added by the
			 // later replacements are not doubled again.
			 TextOut = TextOut.Replace(@"\", @"\\");
			 
			 TextOut = TextOut.Replace("\"", "\\\"");

			 // Each CRLF becomes the escape \r\n, a closing quote, a real CRLF, three tabs and an
			 // opening quote, which splits the literal across source lines. For example, "a\r\nb"
			 // becomes a\r\n" then a new line of \t\t\t"b.
			 TextOut = TextOut.Replace("\r\n", "\\r\\n\"" + "\r\n" + "\t\t\t\"");

			 // If the text ended in CRLF, the last split would leave an empty fragment, so the
			 // whole tail is cut, including the \r\n escape; "a\r\n" becomes just "a".
			 if (TextOut.EndsWith("\\r\\n\"" + "\r\n" + "\t\t\t\""))
				 TextOut = TextOut.Substring(0, TextOut.Length - ("\\r\\n\"" + "\r\n" + "\t\t\t\"").Length);

			 return TextOut;
		 }

		 /// <summary>
		 /// s1 is ignored; the result is IndentLevel tabs, or an empty string when IndentLevel is
		 /// zero or less.
		 /// </summary>
		 public static string Indent(this string s1, int IndentLevel)
		 {
			 StringBuilder SB;
			 int I;

			 SB = new StringBuilder(IndentLevel);
			 for (I = 0; I < IndentLevel; I++)
			 {
				 SB.Append("\t");
			 }

			 return SB.ToString();
		 }

		 public static string Line(this string s, int LineNumber)
		 {
			 return Util.Word(s, LineNumber, "\n");
		 }

		 public static string Word(this string s, int Number)
		 {
			 return Util.Word(s , Number, "\r\n");
		 }

		 public static string Word(this string s, int Number, string Delimiter)
		 {
			 return Util.Word(s , Number, Delimiter);
		 }

		 public static void Write(this StringBuilder Me, TextWriter Stream, bool Clear=false)
		 {
			 Stream.Write(Me.ToString());

			 if (Clear)
			 {
				 // Only a buffer longer than 32768 characters triggers GC.Collect before the
				 // builder is emptied.
				 if (Me.Length > 32768)
					 GC.Collect();

				 Me.Length = 0;
			 }
		 }

		 public static void WriteToFile(this StringBuilder Me, string FileName, bool Append=true, bool Clear=false)
		 {
			 // With the default Append=true, text is added to an existing file rather than
			 // replacing it.
			 if (Append)
				 System.IO.File.AppendAllText(FileName, Me.ToString());
			 else
				File.WriteAllText(FileName, Me.ToString());

			if (Clear)
			 {
				 if (Me.Length > 32768)
					 GC.Collect();

				 Me.Length = 0;
			 }
		 }

		 public static void Indent(this TextWriter Me, int IndentLevel = 0)
		 {
			 int I;

			 for (I = 0; I < IndentLevel; I++)
			 {
				 Me.Write("\t");
			 }

		 }

		 public static void Append(this TextWriter Me, string Value = "", int IndentLevel = 0)
		 {
			 if (IndentLevel > 0)
				 Indent(Me, IndentLevel);
 
			 Me.Write(Value);

		 }

		 public static void AppendLine(this TextWriter Me, string Value = "", int IndentLevel = 0)
		 {
			 if (IndentLevel > 0)
				 Indent(Me, IndentLevel);

			 Me.Write(Value);
			 // Always ends with CRLF, whatever the writer's NewLine setting is.
			 Me.Write("\r\n");

		 }
	}
}
