/*
 * Exposes a single read-only TestParameterFactory property, typed as ITestParameterFactory and
 * marshalled as an interface pointer from the COM object it wraps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[Guid("1E57BFE9-717E-461E-97F1-8E7F2AA75F44")]
	[TypeIdentifier]
	[ComImport]
	public interface ISupportTestParameters
	{
		[DispId(1)]
		ITestParameterFactory TestParameterFactory
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}
}
