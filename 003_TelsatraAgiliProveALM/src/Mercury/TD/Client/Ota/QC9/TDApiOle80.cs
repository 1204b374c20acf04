/*
 * Declares early-bound COM interop views of three interfaces on an external COM server: a
 * connection object, a query filter and a test entry inside a test set. Every member is an extern
 * COM call. The runtime routes each one through the interface identified by the Guid, and the
 * DispId values keep late-bound callers on the same members. Strings travel as BSTR, untyped
 * values as VARIANT, and sub-objects come back as IDispatch wrappers typed object. Callers must
 * cast those wrappers or use them late-bound. Nothing here keeps state or enforces a call order;
 * any sequencing rules belong to the COM server.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Mercury.TD.Client.Ota.QC9
{
	/// <summary>
	/// ComImport with TypeIdentifier makes the runtime treat this declaration as the same type as
	/// any other declaration carrying this Guid, so objects can cross assemblies that each embed
	/// their own copy. For early-bound calls, member declaration order fixes the vtable slot each
	/// call uses, so reordering or inserting members would invoke the wrong slot.
	/// </summary>
	[ComImport, Guid("62D83266-71EF-4F8B-8AE6-661D614D0769"), TypeIdentifier]
	public interface ITDConnection11 : ITDConnection10
	{

		/// <summary>
		/// A read-only property carries its DispId both on the property and on the getter, so
		/// early-bound and IDispatch callers reach the same server member.
		/// </summary>
		[DispId(1)]
		bool Connected
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]get;
		}

		[DispId(2)]
		bool ProjectConnected
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]get;
		}

		[DispId(4)]
		string ProjectName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		[DispId(6)]
		string UserName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		/// <summary>
		/// Factory and manager members return raw IDispatch pointers wrapped as object, so no
		/// compile-time type checks apply. The wrapper holds a COM reference until it is released
		/// or collected.
		/// </summary>
		[DispId(7)]
		object TestFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(8)]
		object BugFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(9)]
		object TestSetFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// Only tears down the connection on the server side; the managed wrapper for this
		/// interface stays alive until it is released separately.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		void ReleaseConnection();

		[DispId(18)]
		object Command
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(18)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(19)]
		object TreeManager
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(19)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(20)]
		object ReqFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(20)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(26)]
		object Customization
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(26)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(28)]
		object CommonSettings
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(28)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// The value comes back as a BSTR copied into a managed string, so it stays in managed
		/// memory for as long as the string is reachable.
		/// </summary>
		[DispId(33)]
		string Password
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(33)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		/// <summary>
		/// Unlike the string members this has no MarshalAs attribute, so the default DateTime
		/// marshaling applies and the server value is exchanged as an OLE DATE.
		/// </summary>
		[DispId(38)]
		DateTime ServerTime
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(38)]get;
		}

		[DispId(41)]
		object ProjectProperties
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(41)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(43)]
		string DomainName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(43)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		/// <summary>
		/// C# cannot declare a named parameterized property, so it appears as an indexer whose
		/// metadata name is set to TDParams. It is read-only; the request key goes in as a BSTR and
		/// the answer comes back as a BSTR.
		/// </summary>
		[IndexerName("TDParams"), DispId(45)] string this[[In, MarshalAs(UnmanagedType.BStr)] string Request]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(45)][return: MarshalAs(UnmanagedType.BStr)]get;
		}

		[DispId(50)]
		object RunFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(50)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// SpecialName marks this as the getter of a parameterized COM property. C# callers invoke
		/// it as a plain method with the integer module id.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(51), SpecialName]
		bool get_ModuleVisible([In] int ModuleID);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(52)]
		void InitConnectionEx([MarshalAs(UnmanagedType.BStr)] string ServerName);

		[DispId(62)]
		object TestSetTreeManager
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(62)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// The getter and setter share DispId 67, and the COM invoke kind (get versus put) tells
		/// them apart on the server.
		/// </summary>
		[DispId(67)]
		bool IgnoreHtmlFormat
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(67)]get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(67)]
			[param: In]set;
		}

		[DispId(70)]
		object ComponentFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(70)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(71)]
		object ComponentFolderFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(71)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(73)]
		string ServerURL
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(73)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		[DispId(77)]
		object AuditRecordFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(77)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(79)]
		object TSTestFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(79)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// Both credentials are passed in as BSTRs; failures surface as COMException from the
		/// interop layer rather than as a return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(81)]
		void Login([In, MarshalAs(UnmanagedType.BStr)] string UserName, [In, MarshalAs(UnmanagedType.BStr)] string Password);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(82)]
		void Connect([In, MarshalAs(UnmanagedType.BStr)] string DomainName, [In, MarshalAs(UnmanagedType.BStr)] string ProjectName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(83)]
		void Disconnect();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(84)]
		void Logout();

		[DispId(85)]
		bool LoggedIn
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(85)]get;
		}

		/// <summary>
		/// The List return is marshaled as a specific COM interface rather than IDispatch, so it
		/// arrives already typed and can be used early-bound.
		/// </summary>
		[DispId(86)]
		List VisibleDomains
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(86)]
			[return: MarshalAs(UnmanagedType.Interface)]get;
		}

		/// <summary>
		/// A parameterized property exposed as a method: the domain name selects which project list
		/// is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(87), SpecialName]
		[return: MarshalAs(UnmanagedType.Interface)]
		List get_VisibleProjects([In, MarshalAs(UnmanagedType.BStr)] string DomainName);

		[DispId(93)]
		object ReleaseFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(93)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(94)]
		object CycleFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(94)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(95)]
		object ReleaseFolderFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(95)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(115)]
		object TemplateManager
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(115)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(122)]
		object QCResourceFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(122)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(123)]
		object QCResourceFolderFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(123)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(131)]
		object UserAssetFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(131)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// SendFrom, Subject and Message default to empty strings when omitted. attachArray has no
		/// default, so an omitted argument reaches the server as a VARIANT marking the parameter as
		/// not supplied.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(136)]
		void SendFramedMail([In, MarshalAs(UnmanagedType.BStr)] string SendTo, [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string SendFrom, [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string Subject, [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string Message, [In, Optional, MarshalAs(UnmanagedType.Struct)] object attachArray);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(139)]
		[return: MarshalAs(UnmanagedType.Interface)]
		List GetAllVisibleProjectDescriptors();

		[DispId(158)]
		object TestConfigFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(158)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		/// <summary>
		/// Unlike the other factories, this is exposed as a method rather than a property, so it
		/// must be called with parentheses.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(177)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object GetCommonFavoriteFolderFactory();

		[DispId(194)]
		int ProjectSessionId
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(194)]get;
		}

		[DispId(201)]
		object TestFolderFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(201)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(202)]
		object TestLabFolderFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(202)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}
	}

	/// <summary>
	/// A filter exposed through the same type-equivalence mechanism; per-field criteria, sort order
	/// and sort direction are all keyed by a field name passed as a BSTR.
	/// </summary>
	[ComImport, Guid("B14CE979-E8D8-426B-AFCF-B8AA9AFE267B"), TypeIdentifier]
	public interface ITDFilter2 : ITDFilter
	{

		/// <summary>
		/// DispId 0 makes this the default member, so a late-bound caller indexing the object
		/// directly reads or writes the condition for that field.
		/// </summary>
		[IndexerName("Filter"), DispId(0)] string this[[In, MarshalAs(UnmanagedType.BStr)] string FieldName]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)][return: MarshalAs(UnmanagedType.BStr)]get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]set;
		}

		/// <summary>
		/// Order is a parameterized read-write property, so it surfaces as a get/set method pair
		/// sharing DispId 1. The setter takes the field name first and the new integer value
		/// second.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1), SpecialName]
		int get_Order([In, MarshalAs(UnmanagedType.BStr)] string FieldName);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1), SpecialName]
		void set_Order([In, MarshalAs(UnmanagedType.BStr)] string FieldName, [In] int pVal);
		/// <summary>
		/// Direction is exchanged as a 16-bit short, not an int or bool, and follows the same
		/// get/set pairing under DispId 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2), SpecialName]
		short get_OrderDirection([In, MarshalAs(UnmanagedType.BStr)] string FieldName);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2), SpecialName]
		void set_OrderDirection([In, MarshalAs(UnmanagedType.BStr)] string FieldName, [In] short pVal);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void Clear();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		[return: MarshalAs(UnmanagedType.Interface)]
		List NewList();

		[DispId(5)]
		List Fields
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.Interface)]get;
		}

		/// <summary>
		/// Unlike the per-field indexer, Text exchanges the filter as one string in both
		/// directions.
		/// </summary>
		[DispId(8)]
		string Text
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]set;
		}

		/// <summary>
		/// The Inclusive flag and FilterText are sent together with CrossEntities in a single call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		void SetXFilter([In, MarshalAs(UnmanagedType.BStr)] string CrossEntities, [In] bool Inclusive, [In, MarshalAs(UnmanagedType.BStr)] string FilterText);
	}

	/// <summary>
	/// A test entry within a test set, declared like the other interfaces, with the field indexer
	/// as its default member.
	/// </summary>
	[ComImport, Guid("5D6E98EC-5D16-4B4E-B1FB-55852AACD46D"), TypeIdentifier]
	public interface ITSTest4 : ITSTest3
	{

		/// <summary>
		/// Returns the server's answer as a bool instead of throwing, so callers must check it
		/// before relying on the lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		bool LockObject();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void UnLockObject();

		/// <summary>
		/// Field values are exchanged as VARIANTs, so the managed type of each value depends on
		/// what the server stores for that field. Writes go through the setter on the same DispId
		/// 0.
		/// </summary>
		[IndexerName("Field"), DispId(0)] object this[[MarshalAs(UnmanagedType.BStr)] string FieldName]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)][return: MarshalAs(UnmanagedType.Struct)]get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]set;
		}

		/// <summary>
		/// ID is returned as a VARIANT rather than a typed number, so callers must convert it
		/// themselves.
		/// </summary>
		[DispId(4)]
		object ID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Struct)]get;
		}

		/// <summary>
		/// Post is a separate call with no arguments; this declaration does not show whether values
		/// written through the field indexer reach the server before it is made.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Post();

		[DispId(12)]
		object Attachments
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(13)]
		bool HasAttachment
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]get;
		}

		[DispId(15)]
		object RunFactory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(16)]
		object Test
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(16)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(18)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(18)]
			[return: MarshalAs(UnmanagedType.BStr)]get;
		}

		[DispId(22)]
		object LastRun
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(22)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(28)]
		object TestSet
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(28)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}

		[DispId(31)]
		object TestConfiguration
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(31)]
			[return: MarshalAs(UnmanagedType.IDispatch)]get;
		}
	}
}
