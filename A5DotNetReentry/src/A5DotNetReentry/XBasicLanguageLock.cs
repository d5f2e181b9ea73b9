/*
 * Owns a native entry context through m_Lock until it is disposed. Dispose calls hev on the
 * context, deletes it and nulls the field, so a second Dispose does nothing. RequestAbort forwards
 * to Module1.RequestThreadTermination, so it has an effect only before disposal.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace A5DotNetReentry
{
	public class XBasicLanguageLock : IDisposable
	{
		protected unsafe void* m_Lock;

		private unsafe void ReleaseLock()
		{
			void* num = m_Lock;
			if (num != null)
			{
				CA5XBasicLanguageEntryContext* ptr = (CA5XBasicLanguageEntryContext*)num;
				Module1.hev(ptr);
				Module1.delete(ptr);
				m_Lock = null;
			}
		}

		private unsafe void ReleaseLockOnFinalize()
		{
			void* num = m_Lock;
			if (num != null)
			{
				CA5XBasicLanguageEntryContext* ptr = (CA5XBasicLanguageEntryContext*)num;
				Module1.hev(ptr);
				Module1.delete(ptr);
				m_Lock = null;
			}
		}

		public unsafe void RequestAbort()
		{
			void* ptr = m_Lock;
			if (ptr != null)
			{
				Module1.RequestThreadTermination((CA5XBasicLanguageEntryContext*)ptr);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
		{
			// Both branches run the same release steps; the Disposing argument only selects which
			// copy runs.
			if (Disposing)
			{
				ReleaseLock();
			}
			else
			{
				ReleaseLockOnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
