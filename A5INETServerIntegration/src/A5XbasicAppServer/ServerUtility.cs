using System;
using System.Collections.Specialized;
using System.IO;

namespace A5XbasicAppServer
{
	/// <summary>
	/// MIME types of the server: read from the settings' MIME types file, whose lines hold a type
	/// followed by its extensions ("text/html html htm"; # starts a comment).
	/// </summary>
	public static class ServerUtility
	{
		/// <summary>
		/// The server's types, used where a caller gives none.
		/// </summary>
		public static NameValueCollection MIMETypes { get; set; }

		/// <summary>
		/// Extension (without the dot) to type; a missing or unnamed file gives an empty collection.
		/// </summary>
		public static NameValueCollection LoadMIMETypesCollection(string File)
		{
			NameValueCollection Types = new NameValueCollection();
			if (String.IsNullOrEmpty(File) || !System.IO.File.Exists(File)) return Types;
			foreach (string Line in System.IO.File.ReadAllLines(File))
			{
				string[] Parts = Line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (Parts.Length < 2 || Parts[0].StartsWith("#")) continue;
				for (int i = 1; i < Parts.Length; i++) Types.Set(Parts[i], Parts[0]);
			}
			return Types;
		}

		/// <summary>
		/// The type of a file name or bare extension; an empty or unknown one is application/octet-stream.
		/// </summary>
		public static string ResolveMIMEType(string FileOrExt, NameValueCollection Types)
		{
			Types = Types ?? MIMETypes;
			string Ext = (FileOrExt ?? "").Contains(".") ? Path.GetExtension(FileOrExt) : FileOrExt;
			string Type = (Types == null || String.IsNullOrEmpty(Ext)) ? null : Types[Ext.TrimStart('.')];
			return Type ?? "application/octet-stream";
		}
	}
}
