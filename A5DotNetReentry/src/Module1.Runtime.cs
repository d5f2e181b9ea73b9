/*
 * Bridges native structures and managed objects. Native slots hold GCHandle values as 32-bit ints
 * that Allocate*, Set*, Get* and Free* helpers create, retarget, read and release. Compare, copy
 * and clone helpers read fields at fixed byte offsets and pass them to native routines. Module
 * load and unload also run here: InitializeLanguageSupport keeps a failure message in a string
 * handle, counts the load in gpw and undoes that count on failure, while OnModuleUnload and
 * HandleUnloadFailure run exit callbacks. Exit-function lists grow under a monitor whose lock
 * object is created and counted through AcquireLockState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SqlServer.Server;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Orders two parameters by the cache string at byte offset 12 of each, as compared by iav.
	/// </summary>
	internal static unsafe int CompareTypeMethodParameters(CA5TypeMethodParameterDotNet* e, CA5TypeMethodParameterDotNet* Other)
	{
		return iav((CA5CacheString*)((byte*)e + 12), (CA5CacheString*)((byte*)Other + 12));
	}

	/// <summary>
	/// Creates a GCHandle with no target and stores it as a 32-bit value in the first four bytes of
	/// the slot, which then holds the handle until it is freed.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe ParameterHandle* AllocateNullHandleSlot(ParameterHandle* e)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return e;
	}

	/// <summary>
	/// The three DLR type comparers differ only in the helper (iba, hqt or hvt) applied to the data
	/// string at byte offset 12 of each type.
	/// </summary>
	internal static unsafe int CompareDlrTypeNames(CA5DotNetDLRType* e, CA5DotNetDLRType* Other)
	{
		return iba((CA5DataString*)((byte*)e + 12), (CA5DataString*)((byte*)Other + 12));
	}

	internal static unsafe int CompareDlrTypeNamesOrdinal(CA5DotNetDLRType* e, CA5DotNetDLRType* Other)
	{
		return hqt((CA5DataString*)((byte*)e + 12), (CA5DataString*)((byte*)Other + 12));
	}

	internal static unsafe int CompareDlrTypeNamesCulture(CA5DotNetDLRType* e, CA5DotNetDLRType* Other)
	{
		return hvt((CA5DataString*)((byte*)e + 12), (CA5DataString*)((byte*)Other + 12));
	}

	/// <summary>
	/// Ignores all three arguments and returns the same fixed code on every call.
	/// </summary>
	internal static unsafe uint GetConstantEnumeratorResult(CA5DotNetEnumerator* e, sbyte* property, datum* datum)
	{
		return 1112u;
	}

	/// <summary>
	/// Uses the same empty-handle pattern as AllocateNullHandleSlot, so a slot that is never
	/// retargeted reads back as a null enumerator.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe EnumeratorHandle* AllocateObjectHandle(EnumeratorHandle* e)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return e;
	}

	/// <summary>
	/// Turns the 32-bit slot value back into a GCHandle and casts its target. A target that is not
	/// an IEnumerator throws InvalidCastException, and a zeroed slot throws at the GCHandle
	/// conversion.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe IEnumerator GetEnumeratorFromHandle(EnumeratorHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		return (IEnumerator)gCHandle.Target;
	}

	/// <summary>
	/// Identical to GetEnumeratorFromHandle.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe IEnumerator ReadEnumeratorHandle(EnumeratorHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		return (IEnumerator)gCHandle.Target;
	}

	/// <summary>
	/// Lazily fills the int at byte offset 24 through hcg the first time it reads zero, then
	/// returns that value as the call-site handle pointer. Once the value is non-zero, later calls
	/// reuse it.
	/// </summary>
	internal static unsafe CallSiteHandle* GetOrInitCallSite(CA5DotNetPropertyCallSites* e)
	{
		if (*((int*)e + 6) == 0)
		{
			hcg(e);
		}
		return (CallSiteHandle*)(*(int*)((byte*)e + 24));
	}

	internal static unsafe BinderHandle* GetOrInitBinder(CA5DotNetPropertyCallSites* e)
	{
		// Same lazy pattern as GetOrInitCallSite, but for the slot at offset 28.
		if (*((int*)e + 7) == 0)
		{
			hch(e);
		}
		return (BinderHandle*)(*(int*)((byte*)e + 28));
	}

	/// <summary>
	/// The three property call-site comparers all key on the cache string at byte offset 12 and
	/// differ only in the helper used: iaw, iau or iav.
	/// </summary>
	internal static unsafe int ComparePropertyCallSiteNames(CA5DotNetPropertyCallSites* e, CA5DotNetPropertyCallSites* Other)
	{
		return iaw((CA5CacheString*)((byte*)e + 12), (CA5CacheString*)((byte*)Other + 12));
	}

	internal static unsafe int ComparePropertyCallSiteKeys(CA5DotNetPropertyCallSites* e, CA5DotNetPropertyCallSites* Other)
	{
		return iau((CA5CacheString*)((byte*)e + 12), (CA5CacheString*)((byte*)Other + 12));
	}

	internal static unsafe int ComparePropertyCallSiteOrdinal(CA5DotNetPropertyCallSites* e, CA5DotNetPropertyCallSites* Other)
	{
		return iav((CA5CacheString*)((byte*)e + 12), (CA5CacheString*)((byte*)Other + 12));
	}

	/// <summary>
	/// The handle is allocated empty; SetCallSiteTarget later stores the CallSite in it, and
	/// FreeCallSiteHandle releases it.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe CallSiteHandle* AllocateCallSiteHandle(CallSiteHandle* e)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return e;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeCallSiteHandle(CallSiteHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		// Zeroing the slot after Free marks it released. A second call on the same slot throws at
		// the conversion above, because 0 is not a valid handle.
		gCHandle.Free();
		*((int*)e) = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe CallSiteHandle* SetCallSiteTarget(CallSiteHandle* e, CallSite<Func<CallSite, object, object>> t)
	{
		// Retargets the existing handle in place, so the slot value stays the same and no new
		// handle is allocated. The slot must already hold a handle from AllocateCallSiteHandle.
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Target = t;
		return e;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe BinderHandle* AllocateBinderHandle(BinderHandle* e)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return e;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeBinderHandle(BinderHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Free();
		*((int*)e) = 0;
	}

	/// <summary>
	/// Mirrors SetCallSiteTarget for the binder slot, whose target is a call site taking two object
	/// arguments instead of one.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe BinderHandle* SetBinderTarget(BinderHandle* e, CallSite<Func<CallSite, object, object, object>> t)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Target = t;
		return e;
	}

	/// <summary>
	/// Byte offset 36 is the flag that InitializeAssemblyList sets and CopyAssemblyList copies.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsAssemblyListInitialized(CA5DotNetAssemblyListImpl* e)
	{
		return *((sbyte*)e + 36) != 0;
	}

	/// <summary>
	/// Runs idd until it succeeds. A zero result sets the flag, so later calls return 0 without
	/// calling idd; a non-zero result is returned and leaves the flag clear, so the next call
	/// retries. Example: idd returns 5, so the call returns 5 and the flag stays 0; on the next
	/// call idd returns 0 and the flag becomes 1; a third call returns 0 at once.
	/// </summary>
	internal static unsafe uint InitializeAssemblyList(CA5DotNetAssemblyListImpl* e)
	{
		uint num = 0u;
		if (*((sbyte*)e + 36) == 0)
		{
			num = idd();
			if (num == 0)
			{
				*((sbyte*)e + 36) = 1;
			}
		}
		return num;
	}

	internal static unsafe void ReleaseAssemblyList(CA5DotNetAssemblyListImpl* e)
	{
		ibr((CA5DotNetAssemblyList*)e);
	}

	/// <summary>
	/// Copies the base list through ibs, then the flag, so the copy reports the same initialized
	/// state as the source.
	/// </summary>
	internal static unsafe CA5DotNetAssemblyListImpl* CopyAssemblyList(CA5DotNetAssemblyListImpl* e, CA5DotNetAssemblyListImpl* A_0)
	{
		ibs((CA5DotNetAssemblyList*)e, (CA5DotNetAssemblyList*)A_0);
		*((sbyte*)e + 36) = *((sbyte*)A_0 + 36);
		return e;
	}

	internal static unsafe CA5DotNetAssemblyReferenceImpl* CopyAssemblyReference(CA5DotNetAssemblyReferenceImpl* e, CA5DotNetAssemblyReferenceImpl* A_0)
	{
		ibe((CA5DotNetAssemblyReference*)e, (CA5DotNetAssemblyReference*)A_0);
		return e;
	}

	/// <summary>
	/// Allocates 24 bytes and builds a copy of e in them through hdn. The flag stays false only if
	/// hdn throws; then the finally frees the raw block and the exception propagates. Otherwise the
	/// copy, or null when allocation returned null, goes to icp with Copy, and 0 is returned either
	/// way.
	/// </summary>
	internal static unsafe uint CloneServices(CA5DotNetServicesImpl* e, ServicesCopyDestination* Copy)
	{
		CA5DotNetServicesImpl* ptr = (CA5DotNetServicesImpl*)@new(24u);
		bool flag = false;
		CA5DotNetServicesImpl* e2;
		try
		{
			if (ptr != null)
			{
				e2 = hdn(ptr, e);
				flag = true;
			}
			else
			{
				e2 = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete(ptr);
			}
		}
		icp(Copy, (CA5DotNetServices*)e2);
		return 0u;
	}

	internal static unsafe CA5DotNetServicesImpl* CopyServices(CA5DotNetServicesImpl* e, CA5DotNetServicesImpl* A_0)
	{
		ibm((CA5DotNetServices*)e, (CA5DotNetServices*)A_0);
		return e;
	}

	/// <summary>
	/// Unlike the empty allocators, this stores a handle that already targets t.
	/// </summary>
	internal static unsafe StringHandle* AllocateStringHandle(StringHandle* e, string t)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return e;
	}

	/// <summary>
	/// Allocates a second, independent handle to the same target instead of sharing r's handle, so
	/// e and r must each be freed with FreeStringHandle.
	/// </summary>
	[SpecialName]
	internal static unsafe StringHandle* CopyStringHandle(StringHandle* e, StringHandle* r)
	{
		IntPtr value = new IntPtr(*((int*)r));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		*((int*)e) = ((IntPtr)GCHandle.Alloc(gCHandle.Target)).ToInt32();
		return e;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeStringHandle(StringHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Free();
		*((int*)e) = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe StringHandle* SetStringHandleTarget(StringHandle* e, string t)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Target = t;
		return e;
	}

	[SecuritySafeCritical]
	internal static unsafe string GetStringHandleTarget(StringHandle* e)
	{
		// A handle allocated empty and never retargeted returns null here.
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Reads the int at byte offset 45 of the context. The value -1 means nothing is requested; any
	/// other value is passed to AU_thread_request_termination.
	/// </summary>
	internal static unsafe void RequestThreadTermination(CA5XBasicLanguageEntryContext* e)
	{
		int num = *(int*)((byte*)e + 45);
		if (num != -1)
		{
			AU_thread_request_termination(num);
		}
	}

	/// <summary>
	/// Initialization and copy both pass 50 to idw, so a copied cache is built with the same value
	/// as a fresh one. The option caches below follow the same pattern through idz.
	/// </summary>
	internal static unsafe void InitializeDictionaryCache(DictionaryCache* e)
	{
		idw(e, 50, tag_A5DictionaryCacheOption.A5DC_CacheSize, 0);
	}

	internal static unsafe void CopyDictionaryCache(DictionaryCache* e, DictionaryCache* A_0)
	{
		idw(e, A_0, 50);
	}

	internal static unsafe void CopyCacheEntry(CacheEntry* e, CacheEntry* A_0)
	{
		idu(e, A_0, -1, 0, 1);
	}

	/// <summary>
	/// Works on the sub-object at byte offset 76: idv runs first, then hjb on the same address
	/// viewed as a CA5ReferencedObject. ReleaseOptionTableReference repeats this with idy.
	/// </summary>
	internal static unsafe void ReleaseCacheEntryReference(CacheEntry* e)
	{
		CacheEntry* ptr = (CacheEntry*)((nint)e + 76);
		idv(ptr);
		hjb((CA5ReferencedObject*)ptr);
	}

	internal static unsafe void InitializeOptionCache(OptionCache* e)
	{
		idz(e, 50, tag_A5DictionaryCacheOption.A5DC_CacheSize, 0);
	}

	internal static unsafe void CopyOptionCache(OptionCache* e, OptionCache* A_0)
	{
		idz(e, A_0, 50);
	}

	internal static unsafe void CopyOptionTable(OptionTable* e, OptionTable* A_0)
	{
		idx(e, A_0, -1, 0, 1);
	}

	internal static unsafe void ReleaseOptionTableReference(OptionTable* e)
	{
		OptionTable* ptr = (OptionTable*)((nint)e + 76);
		idy(ptr);
		hjb((CA5ReferencedObject*)ptr);
	}

	/// <summary>
	/// Copies the int at byte offset 4, the succinct datum at offset 8 through hpz, and the int at
	/// byte offset 31. The first four bytes of e keep their old value.
	/// </summary>
	internal static unsafe DatumRecord* CopyDatumRecord(DatumRecord* e, DatumRecord* A_0)
	{
		*((int*)e + 1) = *((int*)A_0 + 1);
		hpz((CA5DatumSuccinct*)((byte*)e + 8), (CA5DatumSuccinct*)((byte*)A_0 + 8));
		*(int*)((byte*)e + 31) = *(int*)((byte*)A_0 + 31);
		return e;
	}

	/// <summary>
	/// Copies bytes 4 to 15 of the header as three ints and leaves the first four bytes of e
	/// unchanged.
	/// </summary>
	internal static unsafe DatumHeader* CopyDatumHeader(DatumHeader* e, DatumHeader* A_0)
	{
		*((int*)e + 1) = *((int*)A_0 + 1);
		*((int*)e + 2) = *((int*)A_0 + 2);
		*((int*)e + 3) = *((int*)A_0 + 3);
		return e;
	}

	/// <summary>
	/// Returns true only when the SSL policy reported no errors. Any name mismatch, chain error or
	/// missing certificate rejects it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcceptAnyCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors Errors)
	{
		return Errors == SslPolicyErrors.None;
	}

	internal static unsafe CA5INETFTPImpl* CopyFtpImpl(CA5INETFTPImpl* e, CA5INETFTPImpl* Other)
	{
		ify((CA5INETFTP*)e, (CA5INETFTP*)Other);
		return e;
	}

	/// <summary>
	/// Follows the same ownership pattern as CloneServices, with a 176-byte block built by hgg and
	/// handed to igh.
	/// </summary>
	internal static unsafe uint CloneFtpImpl(CA5INETFTPImpl* e, FtpCopyDestination* Copy)
	{
		CA5INETFTPImpl* ptr = (CA5INETFTPImpl*)@new(176u);
		bool flag = false;
		CA5INETFTPImpl* e2;
		try
		{
			if (ptr != null)
			{
				e2 = hgg(ptr, e);
				flag = true;
			}
			else
			{
				e2 = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete(ptr);
			}
		}
		igh(Copy, (CA5INETFTP*)e2);
		return 0u;
	}

	/// <summary>
	/// Stream handles follow the string-handle pattern: allocate with a target, copy into an
	/// independent handle, free with zeroing, and read back through a Stream cast.
	/// </summary>
	internal static unsafe StreamHandle* AllocateStreamHandle(StreamHandle* e, Stream t)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return e;
	}

	[SpecialName]
	internal static unsafe StreamHandle* CopyStreamHandle(StreamHandle* e, StreamHandle* r)
	{
		IntPtr value = new IntPtr(*((int*)r));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		*((int*)e) = ((IntPtr)GCHandle.Alloc(gCHandle.Target)).ToInt32();
		return e;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeStreamHandle(StreamHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		gCHandle.Free();
		*((int*)e) = 0;
	}

	[SecuritySafeCritical]
	internal static unsafe Stream GetStreamFromHandle(StreamHandle* e)
	{
		IntPtr value = new IntPtr(*((int*)e));
		GCHandle gCHandle = (GCHandle)(System.IntPtr)value;
		return (Stream)gCHandle.Target;
	}

	/// <summary>
	/// Returns true when __native_dllmain_reason is uint.MaxValue, or any value other than 0 and 1.
	/// Example: 2 gives true, while 1 and 0 give false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainStateUnset()
	{
		int num = ((__native_dllmain_reason != uint.MaxValue) ? 1 : 0);
		if (num == 0)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	/// <summary>
	/// Each of these three helpers always throws, so control never returns to the caller.
	/// </summary>
	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterUninitializeHandler(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal static unsafe Guid ReadGuid(_GUID* guid)
	{
		// Rebuilds a Guid from the 16-byte native layout: a 4-byte field, two 2-byte fields at
		// offsets 4 and 6, then eight single bytes from offset 8 to 15. Multi-byte fields are read
		// in native byte order.
		return new Guid((uint)(*(int*)guid), *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *(byte*)((byte*)guid + 8), *(byte*)((byte*)guid + 9), *(byte*)((byte*)guid + 10), *(byte*)((byte*)guid + 11), *(byte*)((byte*)guid + 12), *(byte*)((byte*)guid + 13), *(byte*)((byte*)guid + 14), *(byte*)((byte*)guid + 15));
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCookie(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool IsStartupInProgress()
	{
		// True when hhd() holds and gpt is clear, or when hhe() holds, gpv is clear and the
		// startup state is 0. After RunExitCallbacks clears gpt and gpv, the test reduces to
		// hhd(), or hhe() with state 0.
		int num = (((hhd() && !gpt) || (hhe() && !gpv && __native_startup_state == 0)) ? 1 : 0);
		return (sbyte)num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationComplete()
	{
		return gpu;
	}

	internal static void ResetTerminationCounter()
	{
		// Each of these reset helpers puts one shared static back to its start value: gpl and gpb
		// to 0, gpg to false, and the four progress states to Initialization_Invalid.
		gpl = 0;
	}

	internal static void ResetHandlerGuard()
	{
		gpb = 0;
	}

	internal static void ClearProgressFlag()
	{
		gpg = false;
	}

	internal static void ResetPrimaryProgress()
	{
		gpo = Progress.State.Initialization_Invalid;
	}

	internal static void ResetSecondaryProgress()
	{
		gpj = Progress.State.Initialization_Invalid;
	}

	internal static void ResetTertiaryProgress()
	{
		gpr = Progress.State.Initialization_Invalid;
	}

	internal static void ResetQuaternaryProgress()
	{
		gpe = Progress.State.Initialization_Invalid;
	}

	[SecurityCritical]
	internal static unsafe void ReportDefaultAppDomainFailure(LanguageSupport* e)
	{
		// Stores this step's failure text before calling hhh, so a load exception built from the
		// handle afterwards carries this message. InitializeLanguageSupport's catch builds one
		// that way.
		SetStringHandleTarget((StringHandle*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		hhh();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void ReportUnloadRegistrationFailure(LanguageSupport* e)
	{
		// Stores its failure text, then registers OnModuleUnload with the module uninitializer.
		SetStringHandleTarget((StringHandle*)e, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUninitializeHandler(OnModuleUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int RunExitCallbacks(void* cookie)
	{
		// Runs _exit_callback and clears gpt. Only when gpz is set does it run _cexit, reset the
		// native startup state to uninitialized and clear gpz; gpv is cleared in every case.
		_exit_callback();
		gpt = false;
		if (gpz)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			gpz = false;
		}
		gpv = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal static void OnModuleUnload(object source, EventArgs arguments)
	{
		// Runs only while gpl is non-zero, and Interlocked.Exchange lets just the caller that
		// found gpb at 0 through until ResetHandlerGuard clears it. hhy runs only when the gpw
		// decrement reaches zero. Example: gpw 2 becomes 1 and hhy is skipped; gpw 1 becomes 0 and
		// hhy runs.
		if (gpl != 0 && Interlocked.Exchange(ref gpb, 1) == 0)
		{
			int num = ((Interlocked.Decrement(ref gpw) == 0) ? 1 : 0);
			RunAppExitCallback();
			if (num != 0)
			{
				hhy();
			}
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void HandleUnloadFailure(LanguageSupport* e, Exception innerException)
	{
		// Undoes the gpw increment of a failed load the way OnModuleUnload does, but without the
		// gpb guard. Any exception raised during cleanup is rethrown as a nested load exception
		// that keeps innerException.
		try
		{
			int num = ((Interlocked.Decrement(ref gpw) == 0) ? 1 : 0);
			RunAppExitCallback();
			if (num != 0)
			{
				hhy();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal static unsafe LanguageSupport* AllocateLanguageSupportHandle(LanguageSupport* e)
	{
		// The language-support block is a string handle whose first four bytes hold the GCHandle
		// of the current failure message. Pair this allocation with FreeLanguageSupportHandle.
		AllocateEmptyStringHandle((StringHandle*)e);
		return e;
	}

	[SecurityCritical]
	internal static unsafe void FreeLanguageSupportHandle(LanguageSupport* e)
	{
		FreeStringHandle((StringHandle*)e);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void InitializeLanguageSupport(LanguageSupport* e)
	{
		// The flag records whether gpw was incremented, so the catch undoes only a count that was
		// actually taken.
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetStringHandleTarget((StringHandle*)e, "The C++ module failed to load.\n");
			// The empty try with the work in finally keeps the increment and the flag assignment
			// together in a constrained region, so an asynchronous abort cannot split them.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref gpw);
				flag = true;
			}
			// Any exception from this point, including one from hhv, lands in the catch below.
			// There the count is undone and a ModuleLoadException is thrown with the message
			// currently in the handle.
			hhv(e);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				HandleUnloadFailure(e, innerException);
			}
			// The message is read after HandleUnloadFailure, so it names whichever step last wrote
			// the handle.
			ThrowModuleLoadExceptionWithInner(GetStringHandleTarget((StringHandle*)e), innerException);
		}
		catch
		{
			if (flag)
			{
				HandleUnloadFailure(e, null);
			}
			ThrowModuleLoadExceptionWithInner(GetStringHandleTarget((StringHandle*)e), (Exception)null);
		}
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe StringHandle* AllocateEmptyStringHandle(StringHandle* e)
	{
		*((int*)e) = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return e;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ValueType GetCachedValue()
	{
		// Returns the GCHandle built from gqg, boxed, or null when gqg is 0. SetCachedValue clears
		// gqg before passing its value to hih.
		if (gqg != 0)
		{
			IntPtr value = new IntPtr(gqg);
			return (ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void SetCachedValue(object value)
	{
		gqg = 0;
		hih(value);
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasLockObject()
	{
		// num is 1 only when hii() returns null, so the mask test yields true exactly when a lock
		// object exists.
		int num = ((hii() == null) ? 1 : 0);
		return ((byte)num & 0xFFu) == 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void IncrementLockCount()
	{
		// Creates the lock object on first use and restarts gqh at 0 before incrementing, so that
		// caller sees a count of 1. DecrementLockCount calls hij once the count falls back to 0,
		// so increments and decrements must stay paired.
		if (!HasLockObject())
		{
			SetCachedValue(new object());
			gqh = 0u;
		}
		gqh++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void DecrementLockCount()
	{
		gqh--;
		if (gqh == 0)
		{
			hij();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		Monitor.Enter(hii());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(hii());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLockIfPresent()
	{
		// The result tells the caller whether it now holds the monitor and owes an ExitLock. With
		// no lock object, nothing is entered.
		bool result = false;
		if (HasLockObject())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ExitLockIfPresent()
	{
		bool result = false;
		if (HasLockObject())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLockState()
	{
		// Counts one user of the lock object, creating the object if needed, and reports whether
		// it exists. ReleaseLockState gives the count back.
		IncrementLockCount();
		return HasLockObject();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockState()
	{
		DecrementLockCount();
	}

	[SecurityCritical]
	internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		// Appends func to an exit-function list of 4-byte entries while holding the monitor.
		// Returns 0 on success, or -1 for a null func, a missing lock object or a failed
		// allocation.
		if (func == null)
		{
			return -1;
		}
		if (TryEnterLockIfPresent() != true)
		{
			return -1;
		}
		int result;
		try
		{
			// Begin and end are stored encoded, so they are decoded before use and re-encoded
			// after. num is the used length in bytes, so num >> 2 is the entry count.
			delegate*<void>* ptr = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
			delegate*<void>* ptr2 = (delegate*<void>*)DecodePointer(*__ponexitend_e);
			int num = (int)((byte*)ptr2 - (byte*)ptr);
			// The list grows only when the entry count reaches the recorded capacity. Example:
			// with capacity 32, 31 entries gives 31 < 31, which is false; 32 entries gives 31 <
			// 32, which is true.
			if (*__pexit_list_size - 1u < ((uint)num >> 2))
			{
				try
				{
					// The new byte size adds the smaller of the old size and 2048 bytes, and the
					// capacity adds the smaller of itself and 512 entries, which keeps the two in
					// step. Example: capacity 32 gives 256 bytes and capacity 64; capacity 600
					// gives 2400 + 2048 = 4448 bytes and capacity 1112.
					uint num2 = *__pexit_list_size * 4u;
					uint num3 = ((num2 < 2048) ? num2 : 2048u);
					IntPtr ptr3 = new IntPtr((int)(num2 + num3));
					// ReAllocHGlobal may move the block, so the end pointer is rebuilt from the
					// saved byte offset.
					IntPtr intPtr = Marshal.ReAllocHGlobal(new IntPtr(ptr), ptr3);
					ptr2 = (delegate*<void>*)((byte*)intPtr.ToPointer() + num);
					ptr = (delegate*<void>*)intPtr.ToPointer();
					uint num4 = *__pexit_list_size;
					uint num5 = ((num4 < 512) ? num4 : 512u);
					*__pexit_list_size = num4 + num5;
				}
				catch (OutOfMemoryException)
				{
					// If that allocation fails, it retries with room for only 2 more slots (8
					// bytes) and raises the size count by those 2.
					IntPtr ptr4 = new IntPtr((int)(*__pexit_list_size * 4 + 8));
					// If this smaller reallocation also fails, the exception reaches the outer
					// catch and -1 is returned with the stored pointers and size unchanged.
					IntPtr intPtr2 = Marshal.ReAllocHGlobal(new IntPtr(ptr), ptr4);
					ptr2 = (delegate*<void>*)((byte*)intPtr2.ToPointer() + ((byte*)ptr2 - (byte*)ptr));
					ptr = (delegate*<void>*)intPtr2.ToPointer();
					*__pexit_list_size = *__pexit_list_size + 2;
				}
			}
			*ptr2 = func;
			// Moves end forward by one 4-byte entry after storing func.
			ptr2 = (delegate*<void>*)((byte*)ptr2 + 4);
			*__ponexitbegin_e = (delegate*<void>*)EncodePointer(ptr);
			*__ponexitend_e = (delegate*<void>*)EncodePointer(ptr2);
			result = 0;
		}
		catch (OutOfMemoryException)
		{
			result = -1;
		}
		finally
		{
			// Releases the monitor entered above on both the success path and the -1
			// allocation-failure path.
			ExitLockIfPresent();
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe int _initatexit_m()
	{
		// Takes a lock-count reference. If a lock object exists, it allocates 128 bytes (32
		// four-byte entries), points begin and end at the same encoded address to mark an empty
		// list, and returns 1. Otherwise it returns 0 and allocates nothing.
		int num = 0;
		if (AcquireLockState() == true)
		{
			IntPtr value = Marshal.AllocHGlobal(128);
			gqe = (delegate*<void>*)EncodePointer(value.ToPointer());
			gqf = gqe;
			gqd = 32u;
			num = 1;
		}
		return num;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		// Same setup for the app-domain exit list, except that it returns 1 even when no lock
		// object exists and nothing was allocated.
		if (AcquireLockState() == true)
		{
			IntPtr value = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(value.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// Treats the pointer value as a metadata token, resolves that method in this module and
		// returns its native entry point.
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
