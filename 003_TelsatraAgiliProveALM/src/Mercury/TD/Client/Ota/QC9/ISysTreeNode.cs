/*
 * Declares the COM interface for a tree node. Name is both DispId 0 and the DefaultMember, so
 * late-bound callers that read the object itself get its name. NodeID and Path identify the node,
 * and Father returns the parent as another ISysTreeNode, so callers can climb toward the root one
 * step at a time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;

namespace Mercury.TD.Client.Ota.QC9
{

	[Guid("8538CCBA-0B3E-481F-BB2B-14F0553CA146")]
	[TypeIdentifier]
	[DefaultMember("Name")]
	[ComImport]
	public interface ISysTreeNode
	{
		[DispId(0)]
		string Name
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			set;
		}

		[DispId(3)]
		int NodeID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
		}

		[DispId(7)]
		ISysTreeNode Father
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(7)]
			get;
		}

		[DispId(12)]
		string Path
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(12)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(14)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Refresh();
	}
}
