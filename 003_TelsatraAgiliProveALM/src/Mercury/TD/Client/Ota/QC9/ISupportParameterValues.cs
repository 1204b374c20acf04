/*
 * Exposes a single read-only ParameterValueFactory property, returned as an interface pointer from
 * the COM object; the interface carries no other members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[TypeIdentifier]
	[Guid("118EEC21-E08B-4E25-AA04-2BE09714FDF3")]
	[ComImport]
	public interface ISupportParameterValues
	{
		[DispId(1)]
		ParameterValueFactory ParameterValueFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
