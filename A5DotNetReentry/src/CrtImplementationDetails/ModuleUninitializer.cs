/*
 * Runs registered cleanup handlers when the application domain unloads or the process exits. The
 * single static instance subscribes its own callback to both events, and AddHandler pushes
 * handlers onto the inherited stack. Both methods hold the same lock, so the callback always sees
 * a settled set of handlers.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Threading;

#pragma warning disable 0169

namespace CrtImplementationDetails;

internal class ModuleUninitializer : Stack
{
	/// <summary>
	/// Shared by AddHandler and SingletonDomainUnload so that pushing and enumerating never
	/// overlap.
	/// </summary>
	private static object @lock;

	internal static ModuleUninitializer _ModuleUninitializer;

	[SecuritySafeCritical]
	internal void AddHandler(EventHandler handler)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			// flag becomes true only once the lock is held, so the finally block releases it only
			// in that case.
			Monitor.Enter(@lock, ref flag);
			// Prepares the handler ahead of time so it can run during unload without further
			// preparation.
			RuntimeHelpers.PrepareDelegate(handler);
			Push(handler);
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(@lock);
			}
		}
	}

	[SecurityCritical]
	static ModuleUninitializer()
	{
		@lock = new object();
		_ModuleUninitializer = new ModuleUninitializer();
	}

	[SecuritySafeCritical]
	private ModuleUninitializer()
	{
		EventHandler handler = SingletonDomainUnload;
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	[PrePrepareMethod]
	[SecurityCritical]
	private void SingletonDomainUnload(object source, EventArgs arguments)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			Monitor.Enter(@lock, ref flag);
			global::System.Collections.IEnumerator enumerator = GetEnumerator();
			try
			{
				// The stack enumerates from the top, so the most recently added handler runs
				// first.
				while (enumerator.MoveNext())
				{
					((EventHandler)enumerator.Current)(source, arguments);
				}
			}
			finally
			{
				global::System.Collections.IEnumerator enumerator2 = enumerator;
				global::System.IDisposable disposable = enumerator2 as global::System.IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		finally
		{
			if (flag)
			{
				Monitor.Exit(@lock);
			}
		}
	}
}
