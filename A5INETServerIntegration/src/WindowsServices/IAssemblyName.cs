/*
 * Declares a COM interface, reached through IUnknown, for reading, setting, naming, comparing and
 * cloning an assembly name. Every method carries PreserveSig, so each returns the raw HRESULT as
 * an int instead of throwing, and callers must check it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WindowsServices
{
	[ComImportAttribute()]
	[GuidAttribute("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyName
	{
		[PreserveSig]
		int SetProperty(
			int PropertyId,
			IntPtr pvProperty,
			int cbProperty);

		[PreserveSig]
		int GetProperty(
			int PropertyId,
			IntPtr pvProperty,
			ref int pcbProperty);

		[PreserveSig()]
		int Finalize();

		[PreserveSig]
		int GetDisplayName(
			StringBuilder pDisplayName,
			ref int pccDisplayName,
			int displayFlags);

		/// <summary>
		/// Declaration order must follow the COM vtable, so this reserved slot keeps later methods
		/// at their correct positions.
		/// </summary>
		[PreserveSig]
		int Reserved(
			ref Guid guid,
			[MarshalAs(UnmanagedType.IUnknown)] object obj1,
			[MarshalAs(UnmanagedType.IUnknown)] object obj2,
			string string1,
			Int64 llFlags,
			IntPtr pvReserved,
			int cbReserved,
			out IntPtr ppv);

		[PreserveSig()]
		int GetName(
			ref int pccBuffer,
			StringBuilder pwzName);

		[PreserveSig()]
		int GetVersion(
			out int versionHi,
			out int versionLow);

		[PreserveSig()]
		int IsEqual(
			IAssemblyName pAsmName,
			int cmpFlags);

		[PreserveSig()]
		int Clone(
			out IAssemblyName pAsmName);
	}
}
