/*
 * Provides the abstract session context that concrete sessions extend. Most of its public members
 * first reset CallResult to a fresh zero result, so a caller reading CallResult afterwards sees
 * only the outcome of that one call. Storage, file-backed session data and the proxied
 * session-state properties are left abstract. A few convenience overloads convert or reorder their
 * arguments and forward to those abstract versions. SQL credentials live in plain fields that hold
 * placeholder defaults until they are set.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Text;
using WelsaRex;
using System.Web;
using System.Web.SessionState;

namespace A5INETServerIntegration
{
	public abstract class IA5WebSessionContext : DynamicObject, IDisposable
	{
		/// <summary>
		/// Holds the outcome of the latest call; ClearErrors swaps in a new zero result at the
		/// start of most members.
		/// </summary>
		protected CallResult m_CallResult = new CallResult(0);
		protected string m_Identifier = string.Empty;
		protected DateTime m_Timestamp = DateTime.Now;

		protected string m_SQLPassword = "<Null>";
		protected string m_SQLUsername = "<Null>";

		#region -- Properties --

		public CallResult CallResult
		{
			get { return m_CallResult; }
		}


		public string SessionId
		{
			get
			{
				ClearErrors();
				return m_Identifier;
			}
		}


		public DateTime Timestamp
		{
			get
			{
				ClearErrors();
				return m_Timestamp;
			}
		}


		public string UniqueDataKey
		{
			get
			{
				ClearErrors();
				// Builds a new key on each read. The GUID's default format has hyphens but no
				// braces, so for example 0f8fad5b-d9cb-469f-a165-70867728950e becomes
				// DTA0f8fad5bd9cb469fa16570867728950e, which is 35 characters.
				string myTime = "DTA" + Guid.NewGuid().ToString().Replace("-", "").Replace("{", "").Replace("}", "");
				return myTime;
			}
		}

		#endregion
		#region -- Helper Methods --

		protected void ClearErrors()
		{
			m_CallResult = new CallResult(0);
		}

		#endregion
		#region -- Public Interface --

		/// <summary>
		/// Reset only delegates to the abstract Clear, so its effect is whatever the subclass's
		/// Clear does.
		/// </summary>
		public void Reset()
		{
			Clear();
		}
		public abstract void Dispose();
		public abstract void Abandon();
		public abstract void Add(string Name, object Value);
		public abstract void Clear();
		public abstract void Remove(string Name);
		public abstract void RemoveAll();
		public abstract void RemoveAt(int Index);
		public abstract bool GetData(string Key, out object Value);
		public abstract bool GetDataFromFile(ref byte[] Value, string Key, bool Remove = false);
		/// <summary>
		/// This overload takes its arguments in a different order; after clearing errors it
		/// forwards to the ref-first abstract version, which may set CallResult again.
		/// </summary>
		public bool GetDataFromFile(string Key, ref byte[] Value, bool Remove = false)
		{
			ClearErrors();
			return GetDataFromFile(ref Value, Key, Remove);
		}
		public abstract bool SaveData(string Key, object Value);
		public abstract bool SaveDataAsFile(string FileName, byte[] Value, bool RemoveAfterFirstRetrieval = true);

		/// <summary>
		/// The text is encoded as UTF-8 before forwarding, so reading it back with GetDataFromFile
		/// yields those bytes rather than a string.
		/// </summary>
		public bool SaveDataAsFile(string FileName, string Value, bool RemoveAfterFirstRetrieval = true)
		{
			ClearErrors();
			return SaveDataAsFile(FileName, Encoding.UTF8.GetBytes(Value), RemoveAfterFirstRetrieval);
		}
		/// <summary>
		/// Only prefixes the name with a fixed route segment, for example report.pdf gives
		/// A5SessionFile/report.pdf; it does not check that anything was saved under that name.
		/// </summary>
		public string FormatFileDataURL(string FileName)
		{
			ClearErrors();
			return "A5SessionFile/" + FileName;
		}

		public abstract bool SaveFileToSessionFile(string SourceFile, string Key, bool RemoveAfterFirstRetrieval = true);
		public abstract bool SaveSessionFileToFile(string Key, string DestinationFile);
		public abstract bool DeleteSessionFile(string Key);

		/// <summary>
		/// The base version always returns true, and until SetSQLCredentials runs both outputs are
		/// the placeholder defaults.
		/// </summary>
		public virtual bool GetSQLCredentials(out string Username, out string Password)
		{
			ClearErrors();
			Password = m_SQLPassword;
			Username = m_SQLUsername;

			return true;
		}


		public virtual bool SetSQLCredentials(string Username, string Password)
		{
			ClearErrors();
			m_SQLPassword = Password;
			m_SQLUsername = Username;
			return true;
		}

		#endregion
		#region -- Proxied Session State Members --

		public abstract HttpCookieMode CookieMode { get; set; }
		public abstract int Count { get; set; }
		public abstract bool IsCookieless { get; set; }
		public abstract bool IsNewSession { get; set; }
		public abstract bool IsReadOnly { get; set; }
		public abstract bool IsSynchronized { get; set; }
		public abstract NameObjectCollectionBase.KeysCollection Keys { get; set; }
		public abstract SessionStateMode Mode { get; set; }
		public abstract int Timeout { get; set; }

		#endregion
	}
}
