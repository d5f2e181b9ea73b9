using System;
using System.Reflection;
using System.IO;
using DrasaFen;

namespace A5XbasicAppServer
{
	public class A5wFavicon
	{
		private string m_IcoFile = "";
		private bool m_UseFilesystem = true;

		public A5wFavicon(string IcoPath)
		{
			// The path is joined with a backslash, so IcoPath should not end with one.
			m_IcoFile = IcoPath + @"\favicon.ico";
		}

		/// <summary>
		/// Falls back to InternalContent when the file is missing or cannot be read; that method
		/// returns null, so callers must handle a null icon.
		/// </summary>
		public Byte[] Content
		{
			get
			{
				Byte[] IcoBlob;

				if (m_UseFilesystem)
				{
					if (File.Exists(m_IcoFile))
					{
						try
						{
							IcoBlob = Util.FileToBlob(m_IcoFile);
						}
						catch
						{
							//load the internal one if file system source fails
							return InternalContent();
						}
					}
					else
					{
						return InternalContent();
					}
				}
				else
				{
					//return embedded ico image
					return InternalContent();
				}

				return IcoBlob;
			}
		}

		public string Timestamp
		{
			get
			{
				DateTime IcoDateTime;

				try
				{
					if (m_UseFilesystem)
					{
						IcoDateTime = File.GetLastWriteTimeUtc(m_IcoFile);
					}
					else
					{
						//return embedded ico image date
						IcoDateTime = File.GetLastWriteTimeUtc(Assembly.GetExecutingAssembly().Location);
					}
				}
				catch
				{
					//failed to find file data, set to zero
					IcoDateTime = new DateTime();
				}

				return IcoDateTime.ToString("R");
			}
		}

		private Byte[] InternalContent()
		{
			return null;
		}
	}
}
