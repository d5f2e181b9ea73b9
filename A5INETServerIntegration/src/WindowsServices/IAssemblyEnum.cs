using System;
using System.Runtime.InteropServices;

namespace WindowsServices
{
	/// <summary>
	/// The fusion enumerator over the assemblies of a cache. Member order must match the COM vtable.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("21B8916C-F28E-11D2-A473-00C04F8EF448")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyEnum
	{
		[PreserveSig()]
		int GetNextAssembly(
			IntPtr pvReserved,
			out IAssemblyName ppName,
			int flags);

		[PreserveSig()]
		int Reset();

		[PreserveSig()]
		int Clone(
			out IAssemblyEnum ppEnum);
	}
}
