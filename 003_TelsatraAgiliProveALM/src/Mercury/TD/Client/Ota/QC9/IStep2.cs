/*
 * Declares the COM interface for a step record, with the same field indexer, ID, Post, attachment,
 * Name and Status members as the run interface, plus a Run property that returns another COM
 * object. Members are InternalCall stubs dispatched to the object behind the reference, and the
 * DispIds let late-bound callers reach them by number.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[TypeIdentifier]
	[Guid("5FF530DD-245E-4F97-A59F-3DE69FFCC55E")]
	[ComImport]
	public interface IStep2 : IStep
	{
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool LockObject();

		/// <summary>
		/// Default member by DispId 0 and named Field for other languages; getter and setter pass
		/// values as VARIANT, so reads come back boxed and writes accept any object the marshaller
		/// can turn into a VARIANT.
		/// </summary>
		[DispId(0)]
		[IndexerName("Field")]
		object this[[MarshalAs(UnmanagedType.BStr)] string FieldName]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		[DispId(4)]
		object ID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[DispId(4)]
			get;
		}

		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Post();

		[DispId(12)]
		object Attachments
		{
			[DispId(12)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(13)]
		bool HasAttachment
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]
			get;
		}

		[DispId(14)]
		string Name
		{
			[DispId(14)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(14)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			set;
		}

		[DispId(15)]
		string Status
		{
			[DispId(15)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			set;
		}

		/// <summary>
		/// Typed only as an IDispatch object, so callers cast it to the interface the returned
		/// object implements or use dynamic.
		/// </summary>
		[DispId(20)]
		object Run
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(20)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}
}
