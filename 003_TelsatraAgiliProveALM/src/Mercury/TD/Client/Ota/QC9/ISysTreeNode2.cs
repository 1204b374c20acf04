/*
 * Redeclares the Name, NodeID, Father and Path members of ISysTreeNode with identical DispIds and
 * marshalling; in C# these hide the inherited declarations, so calls through an ISysTreeNode2
 * reference bind here. Father still returns the base ISysTreeNode type, so parents reached by
 * walking up the tree must be cast to use this interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;

namespace Mercury.TD.Client.Ota.QC9
{

	[TypeIdentifier]
	[Guid("9A7EB65C-DA52-4CA3-BE0F-010499A82A36")]
	[DefaultMember("Name")]
	[ComImport]
	public interface ISysTreeNode2 : ISysTreeNode
	{
		[DispId(0)]
		string Name
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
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
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(12)]
		string Path
		{
			[DispId(12)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
