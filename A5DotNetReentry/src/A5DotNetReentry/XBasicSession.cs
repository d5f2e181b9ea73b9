using System;
using System.Dynamic;
using Xbasic;

namespace A5DotNetReentry
{
	/// <summary>
	/// A handle on an interpreter session (-1 is the current one): runs named Xbasic functions and
	/// creates Xbasic objects. A dynamic call of any member name runs the function of that name.
	/// Objects it made outlive it, and CreateInstance keeps working after Dispose.
	/// </summary>
	public class XBasicSession : DynamicObject, IDisposable
	{
		protected int m_SessionHandle;
		protected bool m_Disposed;

		public XBasicSession(int SessionHandle, bool UseCurrentThread)
		{
			m_SessionHandle = SessionHandle;
		}

		public object Invoke(string Function, params object[] Args)
		{
			object[] XbasicArgs = Array.ConvertAll(Args ?? new object[0], XBasicObject.ToXbasic);
			return XBasicObject.FromXbasic(Interpreter.Invoke(Function, XbasicArgs));
		}

		/// <summary>
		/// "P" is an empty dot variable; any other type is a class of the host.
		/// </summary>
		public XBasicObject CreateInstance(string Type)
		{
			return new XBasicObject(String.Equals(Type, "P", StringComparison.OrdinalIgnoreCase) ? new XBasicValue("P") : Interpreter.CreateInstance(Type));
		}

		public override bool TryInvokeMember(InvokeMemberBinder Binder, object[] Args, out object Result)
		{
			Result = Invoke(Binder.Name, Args);
			return true;
		}

		/// <summary>
		/// The writer of the script that runs on this thread, or null when none runs.
		/// </summary>
		public static XBasicWriter GetThreadScriptWriter()
		{
			return Interpreter.ThreadScriptWriter;
		}

		/// <summary>
		/// Adds the cookieless session's tracking string to the links of a page.
		/// </summary>
		public static string AppendINETSession(string Html, string Tracking)
		{
			return Interpreter.AppendINETSession(Html, Tracking);
		}

		public static string RemoteDebuggerIdLookup(int Pin)
		{
			return Interpreter.RemoteDebuggerIdLookup(Pin);
		}

		public static void RemoteDebuggerRegisterPin(string Key, int Pin)
		{
			Interpreter.RemoteDebuggerRegisterPin(Key, Pin);
		}

		public void Dispose()
		{
			m_Disposed = true;
		}
	}
}
