/*
 * Redeclares UsedBy with the same DispId 4, which in C# hides the inherited property, so calls
 * through an ISupportAssetRelations3 reference bind to this declaration.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[Guid("72E5FDF1-F007-476B-811B-523D48A78F02")]
	[TypeIdentifier]
	[ComImport]
	public interface ISupportAssetRelations3 : ISupportAssetRelations2
	{
		[DispId(4)]
		List UsedBy
		{
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}
}
