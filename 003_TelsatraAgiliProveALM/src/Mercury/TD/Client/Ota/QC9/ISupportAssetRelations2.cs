/*
 * Adds two read-only List properties, Using and UsedBy, to the asset-relations interface; each is
 * returned as an interface pointer and forwarded to the COM object with no managed body.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[TypeIdentifier]
	[Guid("C24D50FF-DBEB-4FFC-9DFD-8C5196076E67")]
	[ComImport]
	public interface ISupportAssetRelations2 : ISupportAssetRelations
	{
		[DispId(3)]
		List Using
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(4)]
		List UsedBy
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(4)]
			get;
		}
	}
}
