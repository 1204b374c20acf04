/*
 * Declares the COM interface for a settings store grouped by category: Open, DeleteCategory and
 * Refresh take a category name, the Value indexer reads and writes strings by name, and EnumItems
 * returns a List. Each member is an InternalCall forwarded to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[TypeIdentifier]
	[Guid("B761098B-AC59-4C3D-A427-D09231A402B8")]
	[ComImport]
	public interface ISettings2 : ISettings
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Open([MarshalAs(UnmanagedType.BStr)] string Category);

		/// <summary>
		/// Both key and value cross as BSTR; C# callers write settings["key"], while other
		/// languages see this member as Value.
		/// </summary>
		[IndexerName("Value")]
		[DispId(2)]
		string this[[MarshalAs(UnmanagedType.BStr)] string Name]
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(2)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]

		void Close();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void DeleteCategory([MarshalAs(UnmanagedType.BStr)] string Category);

		[DispId(6)]
		List EnumItems
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(6)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void Post();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		void Refresh([MarshalAs(UnmanagedType.BStr)] string Category);
	}
}
