/*
 * Declares an IUnknown-only COM interface for copying and pasting records as BSTR clipboard text;
 * with no IDispatch, calls bind only by vtable, so the two methods must stay in the order the COM
 * definition uses.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	[Guid("EBB38286-D5A3-41DD-9EBA-F2791C10522F")]
	[ComImport]
	public interface ISupportCopyPaste
	{
		/// <summary>
		/// Callers that omit the optional arguments send an empty TargetID, mode 0 and OrderID -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void PasteFromClipBoard([MarshalAs(UnmanagedType.BStr)][In] string ClipboardData, [MarshalAs(UnmanagedType.BStr)][In] string TargetID = "", [In] int mode = 0, [In] int OrderID = -1);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string CopyToClipBoard([MarshalAs(UnmanagedType.BStr)][In] string IDSFilter, [In] int mode = 0, [MarshalAs(UnmanagedType.BStr)][In] string Path = "");
	}
}
