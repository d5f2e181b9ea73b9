/*
 * Builds and holds a variable frame for the scripting engine. It is a "P" object with four child
 * frames (Global, Local, Macros, Shared) and two string members (error_prefix, Libraries), and C#
 * callers reach it through properties. The constructor stores the macro code, then builds the
 * frame in a short-lived XBasicSession and loads the macros into it, with the outcome readable
 * from CallResult. The child-frame getters read members of the frame and call
 * SetClearOnUnwrap(true) on each object before returning it. Dispose releases the frame once,
 * after which the frame and call-result fields are null.
 */
using System;

using A5DotNetReentry;
using WelsaRex;

namespace A5INETServerIntegration
{
	public class A5WVariableFrame : IDisposable
	{
		private bool m_Disposed = false;
		protected string m_A5DefaultPath = String.Empty;
		/// <summary>
		/// Starts as a zeroed result so LoadMacrosIntoFrame can set Code on it even when there is
		/// no macro code to load.
		/// </summary>
		protected CallResult m_CallResult = new CallResult(0, null, 0, null, 0, null);
		protected XBasicObject m_VarFrame = null;
		protected string m_MacroCode = String.Empty;

		public A5WVariableFrame(string DefaultPath = "", string MacroCode = "")
		{
			// Must be stored before ConstructNewVarFrame runs, because that method ends by loading
			// m_MacroCode into the new frame.
			m_MacroCode = MacroCode;
			ConstructNewVarFrame(DefaultPath);
		}

		~A5WVariableFrame()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The frame is disposed only on the explicit Dispose path; the finalizer path only drops
		/// references. m_Disposed turns any repeat call into a no-op.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			if (!m_Disposed)
			{
				if (Disposing)
				{
					if (m_VarFrame != null)
						m_VarFrame.Dispose();
				}

				//now, zero out all the other objects
				m_CallResult = null;
				m_VarFrame = null;

				//Now, mark that we've disposed of the object.
				m_Disposed = true;
			}
		}

		public CallResult CallResult
		{
			get { return m_CallResult; }
		}

		public string Error_Prefix
		{
			get
			{
				try
				{
					// Any exception, including a null frame after Dispose, is swallowed and
					// reported as null.
					return Convert.ToString(m_VarFrame.GetMember("error_prefix"));
				}
				catch
				{
					return null;
				}
			}
		}

		public XBasicObject FrameForCSharp
		{
			get { return m_VarFrame; }
		}

		public XBasicObject FrameForXbasic
		{
			get
			{
				XBasicObject Result = m_VarFrame;
				return Result;
			}
		}

		public XBasicObject Global
		{
			get
			{
				// Unlike Error_Prefix and Libraries, these getters have no try/catch, so a null
				// frame or a member that is not an XBasicObject reaches the caller as an
				// exception.
				XBasicObject a5g = m_VarFrame.GetMember("Global") as XBasicObject;
				a5g.SetClearOnUnwrap(true);
				return a5g;
			}
		}

		public string Libraries
		{
			get
			{
				try
				{
					return Convert.ToString(m_VarFrame.GetMember("Libraries"));
				}
				catch
				{
					return null;
				}
			}
			set
			{
				m_VarFrame.SetMember("Libraries", value);
			}
		}

		public XBasicObject Local
		{
			get
			{
				XBasicObject a5l = m_VarFrame.GetMember("Local") as XBasicObject;
				a5l.SetClearOnUnwrap(true);
				return a5l;
			}
			set
			{
				m_VarFrame.SetMember("Local", value);
			}
		}

		public XBasicObject Macros
		{
			get
			{
				XBasicObject a5m = m_VarFrame.GetMember("Macros") as XBasicObject;
				a5m.SetClearOnUnwrap(true);
				return a5m;
			}
		}

		public string MacroCode
		{
			get { return m_MacroCode; }
		}

		public XBasicObject Shared
		{
			get
			{
				XBasicObject shr = m_VarFrame.GetMember("Shared") as XBasicObject;
				shr.SetClearOnUnwrap(true);
				return shr;
			}
			set
			{
				m_VarFrame.SetMember("Shared", value);
			}
		}

		private void ConstructNewVarFrame(string DefaultPath)
		{
			// The child wrappers are disposed right after being stored as members of m_VarFrame.
			// Only m_VarFrame is kept beyond this method.
			using (XBasicSession session = new XBasicSession(-1, true))
			{
				m_VarFrame = session.CreateInstance("P");

				using(XBasicObject GlobalXB = session.CreateInstance("P"))
				{
					// Global starts with an empty aex file-name list and the given default path.
					// A5WebServer.A5ITransformation later copies that file-name member into
					// Libraries.
					GlobalXB.SetMember("__hidden__webProjectProperties.aexFiles.fileNames", String.Empty);
					GlobalXB.SetMember("a5_default_path", DefaultPath);

					m_VarFrame.SetMember("Global", GlobalXB);
				}

				using (XBasicObject LocalXB = session.CreateInstance("P"))
				{
					m_VarFrame.SetMember("Local", LocalXB);
				}

				using (XBasicObject MacrosXB = session.CreateInstance("P"))
				{
					m_VarFrame.SetMember("Macros", MacrosXB);
				}

				using (XBasicObject SharedXB = session.CreateInstance("P"))
				{
					m_VarFrame.SetMember("Shared", SharedXB);
				}

				m_VarFrame.SetMember("error_prefix", String.Empty);
				m_VarFrame.SetMember("Libraries", String.Empty);

				// Runs inside the session block, after every member of the frame exists.
				LoadMacrosIntoFrame();
			}
		}

		private bool LoadMacrosIntoFrame()
		{
			// With no macro code the result keeps code 0. Otherwise the whole result is replaced
			// by the one the loader returns.
			m_CallResult.Code = 0;

			if (!string.IsNullOrEmpty(m_MacroCode))
			{
				m_CallResult = INETServerMacros.LoadMacrosIntoFrame(m_VarFrame, m_MacroCode);
			}

			return m_CallResult.Success;
		}
	};
}
