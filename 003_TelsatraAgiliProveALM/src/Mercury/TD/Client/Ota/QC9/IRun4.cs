/*
 * Declares the COM contract through which managed code reads and changes a run record: field
 * access by name through the default indexer, lock and unlock calls, Post and Refresh, and integer
 * properties tying the run to a test, a test set and a test instance. Every member is an
 * InternalCall with no managed body, so each call goes to the COM object behind the reference, and
 * the DispIds let late-bound callers reach the same members by number. Types marked TypeIdentifier
 * with the same GUID are treated as one type across assemblies.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Mercury.TD.Client.Ota.QC9
{
	[Guid("228A6D83-1973-41CE-A32B-335E51A42AD6")]
	[TypeIdentifier]
	[ComImport]
	public interface IRun4 : IRun3
	{
		[DispId(1)]
		bool IsLocked
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool LockObject();

		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void UnLockObject();

		/// <summary>
		/// DispId 0 makes this the default member for IDispatch callers, and IndexerName exposes it
		/// as Field to other languages while C# still writes run["NAME"]; values cross as VARIANT,
		/// so the getter returns a boxed object the caller must cast.
		/// </summary>
		[DispId(0)]
		[IndexerName("Field")]
		object this[[MarshalAs(UnmanagedType.BStr)] string FieldName]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			set;
		}

		[DispId(4)]
		object ID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Post();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void Refresh();

		/// <summary>
		/// Returned as a bare IDispatch object, like StepFactory below, so callers cast it to the
		/// interface the object implements or use dynamic to reach its members.
		/// </summary>
		[DispId(12)]
		object Attachments
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(12)]
			get;
		}

		[DispId(13)]
		bool HasAttachment
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]
			get;
		}

		[DispId(15)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(15)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(16)]
		string Status
		{
			[DispId(16)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(16)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(17)]
		object StepFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(17)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(18)]
		int TestId
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(18)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(20)]
		void CopyDesignSteps();

		[DispId(22)]
		int TestSetID
		{
			[DispId(22)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(25)]
		int TestInstance
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(25)]
			get;
		}

		[DispId(28)]
		int TestInstanceID
		{
			[DispId(28)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}
}
