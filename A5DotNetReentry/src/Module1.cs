/*
 * Bridges a native scripting runtime and .NET: it turns native byte strings and blobs into managed
 * strings and arrays, maps one-byte type codes to .NET types and back, and keeps managed objects
 * reachable from native structures through GCHandles. Each handle slot holds a GCHandle value as a
 * 32-bit integer at its start. The Alloc helpers create that handle, the Get and Read helpers
 * return its Target, the Set and Assign helpers replace the Target in place, and the Free helpers
 * release it and write zero. A slot must therefore be allocated before it is read or retargeted,
 * and must not be used after it is freed. The Copy helpers run a base copy routine, then copy
 * fields at fixed byte offsets and return self. A numeric id parsed from a native string picks one
 * of 32 report server classes.
 */
using std;
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
using A5ReportServer;

internal partial class Module1
{
	/// <summary>
	/// Decodes Length bytes at Source as UTF-8 without throwing on invalid bytes, which become
	/// replacement characters. A negative Length means the text ends at the first zero byte, so
	/// "abc" followed by a zero with Length -1 gives 3 and then "abc". With Length 2 the result is
	/// "ab", and no terminator is needed.
	/// </summary>
	internal unsafe static string ConvertLPCSTRToString(sbyte* Source, int Length)
	{
		string text;
		// A negative length asks for the length to be measured. A null Source in that case counts
		// as zero bytes and yields an empty string.
		if (Length < 0)
		{
			uint num;
			if (Source != null)
			{
				sbyte* ptr = Source;
				while (*ptr != 0)
				{
					ptr++;
				}
				// The pointer difference is the number of bytes before the terminator, not
				// counting the terminator itself.
				num = (uint)(ptr - Source);
			}
			else
			{
				num = 0u;
			}
			Length = (int)num;
		}
		Encoding encoding = new UTF8Encoding(false);
		// A length of zero skips the copy and returns an empty string.
		if (Length >= 1)
		{
			byte[] array = new byte[Length];
			Marshal.Copy((IntPtr)(void*)Source, array, 0, Length);
			text = encoding.GetString(array);
		}
		else
		{
			text = "";
		}
		return text;
	}

	/// <summary>
	/// Passes the pointer and length that hqv and hqo give for Source, so the text is decoded by
	/// length and not by looking for a terminator.
	/// </summary>
	internal unsafe static string ConvertCA5StringToString(CA5DataString* Source)
	{
		return Module1.ConvertLPCSTRToString(hqv(Source), hqo(Source));
	}

	/// <summary>
	/// Switches on the first byte at Type only. Several codes share one .NET type, for example six
	/// codes map to String, and any code not listed gives null. This is not a strict inverse of
	/// A5ConvertDotNetTypeToXBasicType: codes 72, 73 and 83 map to UInt32 here, but UInt32 converts
	/// back to 78, which maps to Double.
	/// </summary>
	internal unsafe static System.Type A5TypeToDotNetType(sbyte* Type)
	{
		switch (*Type)
		{
		case 36:
		case 67:
		case 77:
		case 87:
		case 92:
		case 96:
			return System.Type.GetType("System.String");
		case 42:
			return System.Type.GetType("System.Object");
		case 66:
			return System.Type.GetType("System.Byte[]");
		case 68:
		case 84:
			return System.Type.GetType("System.DateTime");
		case 72:
		case 73:
		case 83:
			return System.Type.GetType("System.UInt32");
		case 75:
			return System.Type.GetType("System.Guid");
		case 76:
			return System.Type.GetType("System.Boolean");
		case 78:
			return System.Type.GetType("System.Double");
		case 80:
			// Type.GetType with a name that has no assembly qualifier searches only the calling
			// assembly and the core library, and returns null if the type is not found there.
			return System.Type.GetType("A5DotNetReentry.XBasicObject");
		case 89:
			return System.Type.GetType("System.TimeSpan");
		default:
			return null;
		}
	}

	/// <summary>
	/// Copies the base part with hja, then the string at offset 12 with hqb, then the two integers
	/// at offsets 24 and 28. It returns self so calls can be chained, like an assignment operator.
	/// </summary>
	internal unsafe static CA5DotNetPropertyCallSites* CopyPropertyCallSites(CA5DotNetPropertyCallSites* self, CA5DotNetPropertyCallSites* other)
	{
		hja((CA5ReferencedObject*)self, (CA5ReferencedObject*)other);
		hqb((CA5CacheString*)((byte*)self + 12), (CA5CacheString*)((byte*)other + 12));
		*(int*)((byte*)self + 24) = *(int*)((byte*)other + 24);
		*(int*)((byte*)self + 28) = *(int*)((byte*)other + 28);
		return self;
	}

	/// <summary>
	/// Passes 50 and the UseCache option to hkk. InitCacheSlotAlpha makes the same kind of call to
	/// hkn.
	/// </summary>
	internal unsafe static void InitDictionaryCacheOption(DictionaryCacheSlot* self)
	{
		hkk(self, 50, tag_A5DictionaryCacheOption.A5DictionaryCacheOptionUseCache, 0);
	}

	internal unsafe static void AssignDictionaryCache(DictionaryCacheSlot* self, DictionaryCacheSlot* other)
	{
		hkk(self, other, 50);
	}

	/// <summary>
	/// Forwards to hkh with the fixed arguments -1, 0 and 1. CopyCacheSlotBeta makes the matching
	/// call to hkl.
	/// </summary>
	internal unsafe static void CopyObjectCache(ObjectCacheSlot* self, ObjectCacheSlot* other)
	{
		hkh(self, other, -1, 0, 1);
	}

	/// <summary>
	/// Works on the sub-object at offset 76, not on self. hkj runs first and hjb second, the same
	/// order ResetCacheSlotBeta and ResetCheckParent use.
	/// </summary>
	internal unsafe static void ResetObjectCache(ObjectCacheSlot* self)
	{
		ObjectCacheSlot* ptr = (ObjectCacheSlot*)((byte*)self + 76);
		hkj(ptr);
		hjb((CA5ReferencedObject*)ptr);
	}

	/// <summary>
	/// The base is copied first, then the data string at offset 12, then the object cache slot at
	/// offset 32 through hki.
	/// </summary>
	internal unsafe static CA5DotNetDLRType* CopyDlrType(CA5DotNetDLRType* self, CA5DotNetDLRType* other)
	{
		hja((CA5ReferencedObject*)self, (CA5ReferencedObject*)other);
		hqf((CA5DataString*)((byte*)self + 12), (CA5DataString*)((byte*)other + 12));
		hki((ObjectCacheSlot*)((byte*)self + 32), (ObjectCacheSlot*)((byte*)other + 32));
		return self;
	}

	/// <summary>
	/// After the property base is copied, the integers at offsets 12 and 16 are copied as plain
	/// values.
	/// </summary>
	internal unsafe static CA5DotNetEnumerator* CopyEnumerator(CA5DotNetEnumerator* self, CA5DotNetEnumerator* other)
	{
		hje((CA5PropertyBaseClass*)self, (CA5PropertyBaseClass*)other);
		*(int*)((byte*)self + 12) = *(int*)((byte*)other + 12);
		*(int*)((byte*)self + 16) = *(int*)((byte*)other + 16);
		return self;
	}

	/// <summary>
	/// Returns the raw byte at offset 553. GetTypeFlagsSecondary reads the byte right after it, at
	/// 554.
	/// </summary>
	internal unsafe static byte GetTypeFlags(CA5TypeDotNet* self)
	{
		return *((byte*)self + 553);
	}

	internal unsafe static void InitCacheSlotAlpha(CacheSlotAlpha* self)
	{
		hkn(self, 50, tag_A5DictionaryCacheOption.A5DictionaryCacheOptionUseCache, 0);
	}

	internal unsafe static void AssignCacheSlotAlpha(CacheSlotAlpha* self, CacheSlotAlpha* other)
	{
		hkn(self, other, 50);
	}

	internal unsafe static void CopyCacheSlotBeta(CacheSlotBeta* self, CacheSlotBeta* other)
	{
		hkl(self, other, -1, 0, 1);
	}

	internal unsafe static void ResetCacheSlotBeta(CacheSlotBeta* self)
	{
		CacheSlotBeta* ptr = (CacheSlotBeta*)((byte*)self + 76);
		hkm(ptr);
		hjb((CA5ReferencedObject*)ptr);
	}

	/// <summary>
	/// The integer at offset 44 is the address of the object handle slot. CopyInstanceDotNet uses
	/// the same offset, and offset 40 for the type handle.
	/// </summary>
	internal unsafe static HandleSlot* GetInstanceClass(CA5InstanceDotNet* self)
	{
		return (HandleSlot*)*(int*)((byte*)self + 44);
	}

	internal unsafe static CA5InstanceEnumDotNet* CopyInstanceEnum(CA5InstanceEnumDotNet* self, CA5InstanceEnumDotNet* other)
	{
		Module1.CopyInstanceDotNet((CA5InstanceDotNet*)self, (CA5InstanceDotNet*)other);
		return self;
	}

	/// <summary>
	/// A normal GCHandle keeps instance reachable until FreeHandle releases it, so every allocation
	/// needs exactly one matching free.
	/// </summary>
	internal unsafe static HandleSlot* AllocHandleFromObject(HandleSlot* ptr, object instance)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(instance);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	/// <summary>
	/// Allocates a second, independent handle to the same target. Freeing one slot leaves the other
	/// valid, so each slot must be freed on its own.
	/// </summary>
	internal unsafe static HandleSlot* CloneHandle(HandleSlot* ptr, HandleSlot* other)
	{
		IntPtr intPtr = new IntPtr(*(int*)other);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr result = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)ptr = (int)result.ToPointer();
		return ptr;
	}

	/// <summary>
	/// Zeroes the slot after freeing it. Turning a zero value back into a GCHandle throws
	/// InvalidOperationException, so a slot used after it is freed fails at once.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(HandleSlot* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// Changes only the Target of the existing handle. No new handle is allocated, and the value
	/// stored in the slot stays the same.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static HandleSlot* SetHandleTarget(HandleSlot* handle, object instance)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = instance;
		return handle;
	}

	/// <summary>
	/// Reads the object from source and retargets this slot's own handle to it. Both slots keep
	/// separate handles, so each must still be freed.
	/// </summary>
	internal unsafe static HandleSlot* AssignHandleTarget(HandleSlot* handle, HandleSlot* source)
	{
		object target = Module1.GetHandleTarget(source);
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = target;
		return handle;
	}

	[SecuritySafeCritical]
	internal unsafe static object GetHandleTarget(HandleSlot* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return gCHandle.Target;
	}

	/// <summary>
	/// Reads the same Target as GetHandleTarget. ClearResponseContent uses both on one slot, so
	/// both calls return the same object.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static object GetHandleValue(HandleSlot* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return gCHandle.Target;
	}

	/// <summary>
	/// Same pattern as AllocHandleFromObject, for a slot that holds a Type.
	/// </summary>
	internal unsafe static TypeHandle* AllocTypeHandle(TypeHandle* ptr, System.Type type)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)type);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	/// <summary>
	/// Like CloneHandle, this gives the new slot its own handle, which needs its own
	/// FreeTypeHandle.
	/// </summary>
	internal unsafe static TypeHandle* CloneTypeHandle(TypeHandle* ptr, TypeHandle* other)
	{
		IntPtr intPtr = new IntPtr(*(int*)other);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr result = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)ptr = (int)result.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeTypeHandle(TypeHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// The cast throws InvalidCastException if the handle holds something other than a Type. A null
	/// target returns null.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static System.Type GetTypeFromHandle(TypeHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (System.Type)gCHandle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static System.Type ReadTypeHandle(TypeHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (System.Type)gCHandle.Target;
	}

	/// <summary>
	/// The first four bytes of both records are not touched. The integers at offsets 4 and 16 are
	/// copied directly, and the block at offset 8 goes through hom.
	/// </summary>
	internal unsafe static RecordSlot* CopyRecordSlot(RecordSlot* self, RecordSlot* other)
	{
		*(int*)((byte*)self + 4) = *(int*)((byte*)other + 4);
		hom((MetadataBlock*)((byte*)self + 8), (MetadataBlock*)((byte*)other + 8));
		*(int*)((byte*)self + 16) = *(int*)((byte*)other + 16);
		return self;
	}

	/// <summary>
	/// Copies the three integers at offsets 4, 8 and 12 and leaves the first four bytes alone, like
	/// CopyRecordSlot does.
	/// </summary>
	internal unsafe static ValueTriple* CopyValueTriple(ValueTriple* self, ValueTriple* other)
	{
		*(int*)((byte*)self + 4) = *(int*)((byte*)other + 4);
		*(int*)((byte*)self + 8) = *(int*)((byte*)other + 8);
		*(int*)((byte*)self + 12) = *(int*)((byte*)other + 12);
		return self;
	}

	/// <summary>
	/// Both iterator kinds are treated as the shared iterator base and passed to
	/// ReleaseIteratorBase.
	/// </summary>
	internal unsafe static void DisposeForwardIterator(std.ForwardIteratorSlot* self)
	{
		Module1.ReleaseIteratorBase((std._Iterator_base12*)self);
	}

	internal unsafe static void DisposeBidirectionalIterator(std.BidirectionalIteratorSlot* self)
	{
		Module1.ReleaseIteratorBase((std._Iterator_base12*)self);
	}

	internal unsafe static void DisposeContainerBase(std.ContainerBaseSlot* self)
	{
		hiv((std._Container_base12*)self);
	}

	internal unsafe static void @delete(void* pointer, void* place)
	{
	}

	internal unsafe static void ReleaseIteratorBase(std._Iterator_base12* self)
	{
	}

	/// <summary>
	/// Passes the integer stored at the start of the slot to hpi.
	/// </summary>
	internal unsafe static void ReleaseGcHandleSlot(msclr.interop.details.GcHandleSlot* self)
	{
		hpi(*(int*)self);
	}

	/// <summary>
	/// Copies exactly the number of bytes hvd reports from the address hvc returns, so the managed
	/// array does not depend on the native blob once this returns.
	/// </summary>
	internal unsafe static byte[] ConvertBlobToByteArray(CA5DataBlob* Binary)
	{
		byte* src = hvc(Binary);
		int length = hvd(Binary);
		byte[] array = new byte[length];
		Marshal.Copy((IntPtr)(void*)src, array, 0, length);
		return array;
	}

	internal unsafe static void SetResponseString(CA5XbasicScriptIOA5WResponse* self, sbyte* Str)
	{
		gto(self, Str);
	}

	/// <summary>
	/// Calls a public instance method named ClearContent, matched without regard to case and with
	/// no arguments, on the object that the slot at offset 12 points to. Every exception is caught
	/// and dropped, so a missing method, a null target or a failure inside the method leaves the
	/// response unchanged and reports nothing.
	/// </summary>
	internal unsafe static void ClearResponseContent(CA5XbasicScriptIOA5WResponse* self)
	{
		object[] array = new object[0];
		try
		{
			HandleSlot* response = (HandleSlot*)*(int*)((byte*)self + 12);
			Module1.GetHandleValue(response).GetType().InvokeMember("ClearContent", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, System.Type.DefaultBinder, Module1.GetHandleTarget(response), array);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Copies the slot address at offset 12 as a plain integer, not as a cloned handle. After the
	/// copy, both responses refer to the same handle slot.
	/// </summary>
	internal unsafe static CA5XbasicScriptIOA5WResponse* CopyResponse(CA5XbasicScriptIOA5WResponse* self, CA5XbasicScriptIOA5WResponse* other)
	{
		hus((CA5XbasicScriptIOBase*)self, (CA5XbasicScriptIOBase*)other);
		*(int*)((byte*)self + 12) = *(int*)((byte*)other + 12);
		return self;
	}

	/// <summary>
	/// Returns whatever status A5LoadDotNetSystemTypes gives.
	/// </summary>
	internal unsafe static uint GetSystemTypesLoaded(CA5DotNetBridgeImpl* pThis)
	{
		uint result = Module1.A5LoadDotNetSystemTypes();
		return result;
	}

	internal unsafe static CA5DotNetBridgeImpl* CopyDotNetBridge(CA5DotNetBridgeImpl* self, CA5DotNetBridgeImpl* other)
	{
		huu((CA5DotNetBridge*)self, (CA5DotNetBridge*)other);
		return self;
	}

	/// <summary>
	/// Always returns 0.
	/// </summary>
	internal unsafe static uint GetBridgeStatus(CA5DotNetBridgeImpl* pThis)
	{
		return 0u;
	}

	/// <summary>
	/// Creates a handle whose target is null. It can be read right away, giving null, and filled in
	/// later with SetHandleTarget.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static HandleSlot* AllocNullHandle(HandleSlot* ptr)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)null);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	internal unsafe static CA5InstanceDotNetServerSession* CopyInstanceServerSession(CA5InstanceDotNetServerSession* self, CA5InstanceDotNetServerSession* Other)
	{
		Module1.CopyInstanceDotNet((CA5InstanceDotNet*)self, (CA5InstanceDotNet*)Other);
		return self;
	}

	/// <summary>
	/// Looks up a public property by name without regard to case, on the instance or as a static
	/// one, and FlattenHierarchy lets inherited static properties match too. Exceptions from
	/// InvokeMember reach the caller, unlike in ClearResponseContent.
	/// </summary>
	internal static object A5GetProperty(object Object, string Name)
	{
		return Object.GetType().InvokeMember(Name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty, System.Type.DefaultBinder, Object, null);
	}

	/// <summary>
	/// This overload searches only static properties and passes a null target, so no instance is
	/// needed.
	/// </summary>
	internal static object A5GetProperty(System.Type Type, string Name)
	{
		return Type.InvokeMember(Name, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty, System.Type.DefaultBinder, null, null);
	}

	internal unsafe static void ReleaseActivationHandle(CA5INETProductActivationImpl* pThis)
	{
		uint num = (uint)*(int*)((byte*)pThis + 28);
		if (num != 0u)
		{
			HandleSlot* ownedObject = (HandleSlot*)num;
			Module1.FreeHandle(ownedObject);
			Module1.@delete((void*)ownedObject);
			*(int*)((byte*)pThis + 28) = 0;
		}
	}

	internal unsafe static CA5INETProductActivationImpl* CopyProductActivation(CA5INETProductActivationImpl* self, CA5INETProductActivationImpl* Other)
	{
		hvl((CA5INETProductActivation*)self, (CA5INETProductActivation*)Other);
		return self;
	}

	/// <summary>
	/// Starts with a null target so that SetAssemblyTarget can fill it in after the assembly is
	/// loaded.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static AssemblyHandle* AllocEmptyAssemblyHandle(AssemblyHandle* ptr)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)null);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeAssemblyHandle(AssemblyHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static AssemblyHandle* SetAssemblyTarget(AssemblyHandle* handle, Assembly instance)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = (object)instance;
		return handle;
	}

	/// <summary>
	/// The cast throws InvalidCastException if the handle holds something other than an Assembly.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Assembly GetAssembly(AssemblyHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (Assembly)gCHandle.Target;
	}

	/// <summary>
	/// Returns self without copying anything from other.
	/// </summary>
	internal unsafe static std.AllocatorSlot* AssignAllocator(std.AllocatorSlot* self, std.AllocatorSlot* other)
	{
		return self;
	}

	/// <summary>
	/// Turns both iterator positions into element pointers with hvp, then passes them with the
	/// destination, the allocator and a default tag to gwh. It returns the pointer gwh gives back.
	/// </summary>
	internal unsafe static CA5DatumSuccinct* CopyRangeToDest(std.IteratorPosition _First, std.IteratorPosition _Last, CA5DatumSuccinct* _Dest, std.AllocatorSlot* _Al)
	{
		std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
		CA5DatumSuccinct* ptr2 = hvp(_Last);
		CA5DatumSuccinct* ptr3 = hvp(_First);
		return gwh(ptr3, ptr2, _Dest, _Al, tag);
	}

	/// <summary>
	/// Applies gwp and then hjb to the sub-object at offset 56.
	/// </summary>
	internal unsafe static void ResetCheckParent(CA5CheckParent* self)
	{
		CA5CheckParent* ptr = (CA5CheckParent*)((byte*)self + 56);
		gwp(ptr);
		hjb((CA5ReferencedObject*)ptr);
	}

	/// <summary>
	/// Makes a new ReportServer on every call and schedules the quit request on it with false as
	/// the second argument.
	/// </summary>
	internal static void ScheduleQuitReport()
	{
		new ReportServer().ScheduleReport(ReportRequest.getQuitRequest(), false);
	}

	/// <summary>
	/// Each id from 1 to 32 picks its own class. Any other id, including the 0 that
	/// ParseReportServerId returns on failure, gives null, so callers must check for null.
	/// </summary>
	internal static ReportServer CreateReportServer(int id)
	{
		ReportServer reportServer;
		switch (id)
		{
		case 1:
			reportServer = new ReportServer1();
			break;
		case 2:
			reportServer = new ReportServer2();
			break;
		case 3:
			reportServer = new ReportServer3();
			break;
		case 4:
			reportServer = new ReportServer4();
			break;
		case 5:
			reportServer = new ReportServer5();
			break;
		case 6:
			reportServer = new ReportServer6();
			break;
		case 7:
			reportServer = new ReportServer7();
			break;
		case 8:
			reportServer = new ReportServer8();
			break;
		case 9:
			reportServer = new ReportServer9();
			break;
		case 10:
			reportServer = new ReportServer10();
			break;
		case 11:
			reportServer = new ReportServer11();
			break;
		case 12:
			reportServer = new ReportServer12();
			break;
		case 13:
			reportServer = new ReportServer13();
			break;
		case 14:
			reportServer = new ReportServer14();
			break;
		case 15:
			reportServer = new ReportServer15();
			break;
		case 16:
			reportServer = new ReportServer16();
			break;
		case 17:
			reportServer = new ReportServer17();
			break;
		case 18:
			reportServer = new ReportServer18();
			break;
		case 19:
			reportServer = new ReportServer19();
			break;
		case 20:
			reportServer = new ReportServer20();
			break;
		case 21:
			reportServer = new ReportServer21();
			break;
		case 22:
			reportServer = new ReportServer22();
			break;
		case 23:
			reportServer = new ReportServer23();
			break;
		case 24:
			reportServer = new ReportServer24();
			break;
		case 25:
			reportServer = new ReportServer25();
			break;
		case 26:
			reportServer = new ReportServer26();
			break;
		case 27:
			reportServer = new ReportServer27();
			break;
		case 28:
			reportServer = new ReportServer28();
			break;
		case 29:
			reportServer = new ReportServer29();
			break;
		case 30:
			reportServer = new ReportServer30();
			break;
		case 31:
			reportServer = new ReportServer31();
			break;
		case 32:
			reportServer = new ReportServer32();
			break;
		default:
			reportServer = null;
			break;
		}
		return reportServer;
	}

	/// <summary>
	/// Scans the text and, at each digit, runs atoi from that spot, returning the first value from
	/// 1 to 32. For "srv45x7", atoi at '4' gives 45, which is too large, then at '5' it gives 5,
	/// which is returned. A minus sign is never a digit, so "id-3" gives 3. A null pointer or no
	/// value in range gives 0.
	/// </summary>
	internal unsafe static int ParseReportServerId(sbyte* idPtr)
	{
		if (idPtr != null)
		{
			sbyte b = *idPtr;
			while (b != 0)
			{
				if (Module1.isdigit((byte)b) != 0)
				{
					int num = Module1.atoi(idPtr);
					if (1 <= num && num <= 32)
					{
						return num;
					}
				}
				// Moves on by one character even after an out-of-range number, so digits later
				// inside that number are tried again.
				idPtr++;
				b = *idPtr;
			}
		}
		return 0;
	}

	/// <summary>
	/// Calls gxd before checking fix. The answer goes out through Result as 1 or 0, and the return
	/// value is always 0.
	/// </summary>
	internal unsafe static uint IsFixedInitialized(byte* Result)
	{
		Module1.gxd();
		byte b;
		if ((long)Module1.fix != 0L)
		{
			b = 1;
		}
		else
		{
			b = 0;
		}
		*Result = b;
		return 0u;
	}

	internal unsafe static CA5ReportServerReportServerImpl* CopyReportServerImpl(CA5ReportServerReportServerImpl* self, CA5ReportServerReportServerImpl* other)
	{
		hwb((CA5ReportServerReportServer*)self, (CA5ReportServerReportServer*)other);
		return self;
	}

	/// <summary>
	/// Takes the argument at ArgumentIndex from the stack through hzr and converts it with 0 as the
	/// last argument, returning the status of that conversion.
	/// </summary>
	internal unsafe static uint ConvertArgumentToDotNetObject(HandleSlot* DotNetData, CA5RpStack* Stack, int ArgumentIndex, System.Type NativeType)
	{
		return Module1.ConvertDatumToDotNetObject(DotNetData, hzr(Stack, ArgumentIndex), NativeType, 0);
	}

	/// <summary>
	/// Reverse of A5TypeToDotNetType. Byte arrays are checked first because all other array and
	/// generic types fall through to 80.
	/// </summary>
	internal static sbyte A5ConvertDotNetTypeToXBasicType(System.Type DotNetType)
	{
		string text = DotNetType.FullName;
		if (text == "System.Byte[]")
		{
			return 66;
		}
		if (!DotNetType.IsArray && !DotNetType.IsGenericType && DotNetType.FullName != null)
		{
			// Removing the pointer and reference markers makes a by-reference type map like its
			// element type, so "System.Int32&" becomes "System.Int32" and gives 78.
			text = text.Replace("*", "");
			text = text.Replace("&", "");
			if (text == "System.String")
			{
				return 67;
			}
			if (text == "System.Boolean")
			{
				return 76;
			}
			// All integer and floating-point types, whether signed or unsigned, share code 78, so
			// the exact numeric type is lost in the conversion.
			if (text == "System.SByte" || text == "System.Byte" || text == "System.Char" || text == "System.Int16" || text == "System.Int32" || text == "System.Int64" || text == "System.UInt16" || text == "System.UInt32" || text == "System.UInt64" || text == "System.Double" || text == "System.Single" || text == "System.Decimal")
			{
				return 78;
			}
			if (text == "System.DateTime")
			{
				return 84;
			}
			if (text == "System.TimeSpan")
			{
				return 89;
			}
			if (text == "System.Byte[]")
			{
				return 66;
			}
			if (text == "System.Object")
			{
				return 42;
			}
			sbyte result;
			if (text != "System.Guid")
			{
				result = 80;
			}
			else
			{
				result = 75;
			}
			return result;
		}
		// Arrays other than byte[], generic types, and types with a null FullName, such as generic
		// parameters, all give 80.
		return 80;
	}

	/// <summary>
	/// The Type slot must already hold an allocated handle, for example one from
	/// AllocNullTypeHandle, because only its Target is changed. If the type handle field at offset
	/// 452 is zero, the target is set to null.
	/// </summary>
	internal unsafe static void SetTypeHandleFromDotNet(CA5TypeDotNet* pThis, TypeHandle* Type)
	{
		uint dotNetReentryClass = (uint)*(int*)((byte*)pThis + 452);
		if (dotNetReentryClass != 0u)
		{
			System.Type type = Module1.GetTypeFromHandle((TypeHandle*)dotNetReentryClass);
			IntPtr intPtr = new IntPtr(*(int*)Type);
			GCHandle gCHandle = (GCHandle)intPtr;
			gCHandle.Target = (object)type;
		}
		else
		{
			Module1.SetTypeHandleTarget(Type, null);
		}
	}

	/// <summary>
	/// Unlike SetTypeHandleFromDotNet, this does not check the field at offset 452 for zero, so
	/// that field must hold a valid type handle before the call. The same holds for
	/// IsValueTypeFlag.
	/// </summary>
	internal unsafe static byte IsEnumType(CA5TypeDotNet* pThis)
	{
		return (byte)(Module1.ReadTypeHandle((TypeHandle*)*(int*)((byte*)pThis + 452)).IsEnum ? 1 : 0);
	}

	internal unsafe static byte IsValueTypeFlag(CA5TypeDotNet* pThis)
	{
		return (byte)(Module1.ReadTypeHandle((TypeHandle*)*(int*)((byte*)pThis + 452)).IsValueType ? 1 : 0);
	}

	internal unsafe static byte GetTypeFlagsSecondary(CA5TypeDotNet* pThis)
	{
		return *((byte*)pThis + 554);
	}

	/// <summary>
	/// Ignores every input except Instance, which it passes to hkr, and always returns 1112.
	/// ProcessInstance below behaves the same way.
	/// </summary>
	internal unsafe static uint ProcessInstanceWithArgs(CA5TypeDotNet* pThis, CA5DataString* Name, CA5RpStack* Stack, std.ArgumentList* Args, InstanceRef* Instance)
	{
		hkr(Instance);
		return 1112u;
	}

	internal unsafe static uint ProcessInstance(CA5TypeDotNet* pThis, CA5DataString* Name, CA5RpStack* Stack, InstanceRef* Instance)
	{
		hkr(Instance);
		return 1112u;
	}

	/// <summary>
	/// Creates a handle with a null target for a type that has not been resolved yet. It is filled
	/// in later by SetTypeHandleTarget or SetTypeHandleFromDotNet.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static TypeHandle* AllocNullTypeHandle(TypeHandle* ptr)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)null);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static TypeHandle* SetTypeHandleTarget(TypeHandle* handle, System.Type instance)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = (object)instance;
		return handle;
	}

	/// <summary>
	/// Each allocation here must be matched by one call to FreePropertyHandle.
	/// </summary>
	internal unsafe static PropertyHandle* AllocPropertyHandle(PropertyHandle* ptr, PropertyInfo type)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)type);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreePropertyHandle(PropertyHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static PropertyInfo GetPropertyFromHandle(PropertyHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (PropertyInfo)gCHandle.Target;
	}

	internal unsafe static ParameterHandle* AllocParameterHandle(ParameterHandle* ptr, ParameterInfo type)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)type);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	/// <summary>
	/// The clone owns its own handle, separate from other, and each must be released with
	/// FreeParameterHandle.
	/// </summary>
	internal unsafe static ParameterHandle* CloneParameterHandle(ParameterHandle* ptr, ParameterHandle* other)
	{
		IntPtr intPtr = new IntPtr(*(int*)other);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr result = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)ptr = (int)result.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeParameterHandle(ParameterHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static ParameterInfo GetParameterFromHandle(ParameterHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (ParameterInfo)gCHandle.Target;
	}

	/// <summary>
	/// Returns the same thing as GetParameterFromHandle.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ParameterInfo ReadParameterHandle(ParameterHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (ParameterInfo)gCHandle.Target;
	}

	/// <summary>
	/// Handles the array the same way the other typed slots handle their objects. FreeArrayHandle
	/// releases it and zeroes the slot.
	/// </summary>
	internal unsafe static ArrayHandle* AllocArrayHandle(ArrayHandle* ptr, Array type)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)type);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeArrayHandle(ArrayHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	[SecuritySafeCritical]
	internal unsafe static Array GetArrayFromHandle(ArrayHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (Array)gCHandle.Target;
	}

	/// <summary>
	/// Casts the target to a call site whose delegate takes one object after the CallSite. A handle
	/// holding any other shape throws InvalidCastException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static CallSite<Func<CallSite, object, object>> GetOneArgCallSite(CallSiteHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (CallSite<Func<CallSite, object, object>>)gCHandle.Target;
	}

	/// <summary>
	/// Same as GetOneArgCallSite, but the delegate takes two object arguments after the CallSite.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static CallSite<Func<CallSite, object, object, object>> GetTwoArgCallSite(BinderHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (CallSite<Func<CallSite, object, object, object>>)gCHandle.Target;
	}

	/// <summary>
	/// Unlike CopyResponse, this copies no slot addresses. It points self's existing object handle
	/// (offset 44) and type handle (offset 40) at Other's targets, so both instances keep separate
	/// handles to the same objects. Both of self's slots must already be allocated.
	/// </summary>
	internal unsafe static CA5InstanceDotNet* CopyInstanceDotNet(CA5InstanceDotNet* self, CA5InstanceDotNet* Other)
	{
		iap((CA5Instance*)self, (CA5Instance*)Other);
		int ownedObject = *(int*)((byte*)Other + 44);
		HandleSlot* other2 = (HandleSlot*)*(int*)((byte*)self + 44);
		object target = Module1.GetHandleTarget((HandleSlot*)ownedObject);
		IntPtr objectPtr = new IntPtr(*(int*)other2);
		GCHandle objectHandle = (GCHandle)objectPtr;
		objectHandle.Target = target;
		int ownedObject2 = *(int*)((byte*)Other + 40);
		TypeHandle* ptr = (TypeHandle*)*(int*)((byte*)self + 40);
		System.Type type = Module1.GetTypeFromHandle((TypeHandle*)ownedObject2);
		IntPtr intPtr = new IntPtr(*(int*)ptr);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = (object)type;
		return self;
	}

	/// <summary>
	/// Looks at the sub-object at offset 12. If hya reports nonzero, the result of hyb goes into
	/// metaClass through hrg and the method returns 1. Otherwise it returns 0 and metaClass is left
	/// unchanged.
	/// </summary>
	internal unsafe static byte ExtractMetaClass(CA5InstanceDotNet* pThis, MetaClassPointer* metaClass)
	{
		CA5InstanceDotNet* other = (CA5InstanceDotNet*)((byte*)pThis + 12);
		if (hya((InstanceBridge*)other) != 0)
		{
			hrg(metaClass, (CA5MetaClass*)hyb((InstanceBridge*)other));
			return 1;
		}
		return 0;
	}

	internal unsafe static EnumeratorHandle* AllocEnumeratorHandle(EnumeratorHandle* ptr, IEnumerator type)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc((object)type);
		*(int*)ptr = (int)intPtr.ToPointer();
		return ptr;
	}

	/// <summary>
	/// Gives the new slot its own handle to the same enumerator, so both slots share the
	/// enumerator's position but must be freed separately.
	/// </summary>
	internal unsafe static EnumeratorHandle* CloneEnumeratorHandle(EnumeratorHandle* ptr, EnumeratorHandle* other)
	{
		IntPtr intPtr = new IntPtr(*(int*)other);
		GCHandle gCHandle = (GCHandle)intPtr;
		IntPtr result = (IntPtr)GCHandle.Alloc(gCHandle.Target);
		*(int*)ptr = (int)result.ToPointer();
		return ptr;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeEnumeratorHandle(EnumeratorHandle* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// Returns self unchanged. No field of other is copied.
	/// </summary>
	internal unsafe static CA5TypeMethodParameterDotNet* CopyMethodParameter(CA5TypeMethodParameterDotNet* self, CA5TypeMethodParameterDotNet* other)
	{
		return self;
	}

	/// <summary>
	/// Reads a 32-bit slot address at byte offset 75. GetMethodParameterInfo reads the one at
	/// offset 79.
	/// </summary>
	internal unsafe static TypeHandle* GetMethodParameterType(CA5TypeMethodParameterDotNet* pThis)
	{
		return (TypeHandle*)*(int*)((byte*)pThis + 75);
	}

	internal unsafe static ParameterHandle* GetMethodParameterInfo(CA5TypeMethodParameterDotNet* pThis)
	{
		return (ParameterHandle*)*(int*)((byte*)pThis + 79);
	}

	/// <summary>
	/// Both compare methods pass the cache strings at offset 12 of the two parameters, and they
	/// differ only in calling iaw or iau, whose integer result they return.
	/// </summary>
	internal unsafe static int CompareMethodParameters(CA5TypeMethodParameterDotNet* pThis, CA5TypeMethodParameterDotNet* Other)
	{
		return iaw((CA5CacheString*)((byte*)pThis + 12), (CA5CacheString*)((byte*)Other + 12));
	}

	internal unsafe static int CompareMethodParameterNames(CA5TypeMethodParameterDotNet* pThis, CA5TypeMethodParameterDotNet* Other)
	{
		return iau((CA5CacheString*)((byte*)pThis + 12), (CA5CacheString*)((byte*)Other + 12));
	}
}
