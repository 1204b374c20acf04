/*
 * Declares managed definitions of COM interfaces so code in the program can call objects supplied
 * by a COM server. Each interface is matched to its COM counterpart by its GUID, and each member
 * by its position in the declaration and its dispatch ID. No member has a managed body: the
 * runtime routes every call through the object's runtime callable wrapper, marshaling strings as
 * BSTRs, object arguments as VARIANTs and returned objects as IDispatch or interface pointers.
 * Objects pass between these interfaces as plain object references, and callers cast them to the
 * interface they need. No member is marked PreserveSig, so a failing HRESULT surfaces as an
 * exception rather than a status value.
 */
namespace Mercury.TD.Client.Ota.QC9 {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// TypeIdentifier with no arguments makes the runtime treat this interface as equivalent to any
    /// other TypeIdentifier-marked interface with the same GUID, so instances can cross assembly
    /// boundaries without a shared interop assembly. Members of the base interface are declared
    /// again here because a COM import interface builds its slot layout from its own declared
    /// members in order. Deleting or reordering one shifts every later slot and makes calls land on
    /// the wrong server method.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7A6F279C-7729-4394-B5BB-BC3E8902DA56")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IComponentFolder : IBaseFieldEx {
        
        /// <summary>
        /// Uses the default COM marshaling for bool, VARIANT_BOOL, so the server's -1 arrives as
        /// true and 0 as false.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool LockObject();
        
        /// <summary>
        /// DispId 0 is the COM default value member, so late-bound callers reach this indexer
        /// without naming it. IndexerName exposes it to other .NET languages as a property called
        /// Field, while C# still writes this[...]. The field name goes out as a BSTR and the value
        /// comes back as a VARIANT, so a numeric field surfaces as a boxed number and a text field
        /// as a string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("Field")]
        object this[[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FieldName] {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // Writing folder["X"] = 5 boxes the int, which the marshaler sends as a VARIANT of
            // type VT_I4 holding 5. In() marks the argument as input only, so nothing is copied
            // back after the call.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Read-only and returned as a VARIANT, so the runtime type of the value follows whatever
        /// VARIANT type the server returns rather than being fixed by this declaration.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ID {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
        }
        
        /// <summary>
        /// No value comes back. A failing HRESULT from the server is raised as an exception, so a
        /// caller that must carry on after a failed Post needs to catch it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Post();
        
        /// <summary>
        /// Among the interfaces declared here, only IComponentFolder declares Refresh. Like Post,
        /// it takes nothing, returns nothing and signals failure only by throwing.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Refresh();
        
        /// <summary>
        /// DispId 14 is used here for Name, in IComponentParam3 for Name, and in IComponentStep and
        /// IDesignStep for StepName. Dispatch IDs are scoped to each interface, so these do not
        /// clash.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        string Name {
            // A null BSTR from the server arrives as a null string, so callers cannot assume a
            // non-null result.
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // A null string is sent as a null BSTR and an empty string as a zero-length BSTR. The
            // two are distinct on the wire.
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Returned through IDispatch and typed as object. Casting it to a ComImport interface
        /// makes the runtime call QueryInterface with that interface's GUID, and the cast throws
        /// InvalidCastException if the object does not support it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        object ComponentFactory {
            [System.Runtime.InteropServices.DispIdAttribute(15)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// If the returned object supports IComponentFolderFactory, casting it to that interface
        /// gives typed access to the indexer, NewList, AddItem and Root. The cast performs the same
        /// QueryInterface check as for ComponentFactory.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        object ComponentFolderFactory {
            [System.Runtime.InteropServices.DispIdAttribute(16)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// Only a getter is declared, so assigning Path from C# does not compile.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        string Path {
            [System.Runtime.InteropServices.DispIdAttribute(17)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    
    
    /// <summary>
    /// Its members hand out objects as untyped IDispatch references, which callers cast to
    /// whichever interface in this file they need.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("D6F05DAE-7F99-4FE0-9432-D48CAC4BA16E")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IComponentFolderFactory : IBaseFactory {
        
        /// <summary>
        /// The key travels as a VARIANT: factory[42] sends VT_I4 42 and factory["7"] sends a
        /// VT_BSTR. Which key types are accepted is decided by the server, not by this declaration.
        /// No IndexerName is given, so other .NET languages see this indexer under the default name
        /// Item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        object this[[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object ItemKey] {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// Unlike the other factory members, this returns an interface pointer marshaled straight
        /// to List, so the result needs no cast. The filter is sent as a BSTR, and a null filter
        /// arrives as a null BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        List NewList([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string Filter);
        
        /// <summary>
        /// ItemData is sent as a VARIANT, so a null reference arrives at the server as VT_EMPTY.
        /// The new object comes back through IDispatch as a plain object reference.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object AddItem([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object ItemData);
        
        /// <summary>
        /// Declared as a parameterless method rather than a property, so late-bound callers must
        /// invoke DispId 8 as a method call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object Root();
    }
    
    
    /// <summary>
    /// Repeats LockObject, Field, ID, Post and Name with the same dispatch IDs as IComponentFolder
    /// but under its own GUID. Supporting one of the two interfaces therefore says nothing about
    /// supporting the other.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("BA09BFAF-9B3D-4A3C-B186-8723613A80F2")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IComponentParam3 : IComponentParam2 {
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool LockObject();
        
        /// <summary>
        /// Same VARIANT marshaling as the Field indexer on IComponentFolder. Its DispId 0 makes it
        /// the default value for late-bound callers of this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("Field")]
        object this[[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FieldName] {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ID {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
        }
        
        /// <summary>
        /// Declared without Refresh, so a caller holding only this interface has no way to reread
        /// the object through it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Post();
        
        /// <summary>
        /// Read-write BSTR pair under DispId 14; the getter and setter must keep the same ID so
        /// late-bound get and put reach the same property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        string Name {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    
    /// <summary>
    /// Derives from IBaseField rather than IBaseFieldEx and exposes its DispId 14 string as
    /// StepName. Code holding a step object must cast to this interface to reach that name.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("6687454E-8D1A-462E-BFDE-E342BFF132D3")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IComponentStep : IBaseField {
        
        /// <summary>
        /// Same slot position and DispId as LockObject on the other interfaces. Moving it would
        /// shift the slots of every member below it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool LockObject();
        
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("Field")]
        object this[[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FieldName] {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ID {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Post();
        
        /// <summary>
        /// Same DispId 14 and BSTR marshaling as Name on IComponentFolder. Only the managed name
        /// differs, so late-bound callers see no difference between the two.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        string StepName {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    
    /// <summary>
    /// Has no base interface and a single read-only member, so a COM object can implement it
    /// alongside its main interface. Reaching it takes a cast, which queries the object by this
    /// GUID.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C5DF6450-F927-425A-A293-3A5CF0EBE56D")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface ICoverable {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        object CoverageFactory {
            // Returned as IDispatch, so the caller casts the result before using any typed
            // members.
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
    
    
    /// <summary>
    /// Extends ICoverableReq. Its only declared member uses DispId 1, the same number ICoverable
    /// uses for CoverageFactory, which works because each interface has its own dispatch ID space.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("508A2893-CFD1-44DE-A639-997EF05D7B56")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface ICoverableReq2 : ICoverableReq {
        
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        object RequirementCoverageFactory {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
    
    
    /// <summary>
    /// Declares the most members of any interface in the file. Besides the shared field access, it
    /// adds attachments, three read-write step text properties and a link value, each in its own
    /// fixed slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("E04B8E16-1118-4D05-90CE-3DCC39633158")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface IDesignStep : IBaseFieldEx {
        
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool LockObject();
        
        /// <summary>
        /// The field name is marshaled as a BSTR and the value as a VARIANT, as on the other Field
        /// indexers.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.IndexerNameAttribute("Field")]
        object this[[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FieldName] {
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ID {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Post();
        
        /// <summary>
        /// Read-only and returned through IDispatch, so it must be cast to a typed interface before
        /// its members can be called early-bound.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        object Attachments {
            [System.Runtime.InteropServices.DispIdAttribute(12)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// Getter only, marshaled as VARIANT_BOOL like LockObject.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        bool HasAttachment {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        string StepName {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Read-write BSTR under DispId 15. A null string written here is sent as a null BSTR, not
        /// as an empty one.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        string StepDescription {
            [System.Runtime.InteropServices.DispIdAttribute(15)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(15)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Read-write BSTR under DispId 16, marshaled in the same way as StepDescription.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        string StepExpectedResult {
            [System.Runtime.InteropServices.DispIdAttribute(16)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(16)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Marshaled as a VARIANT in both directions, unlike the IDispatch-typed object properties,
        /// so it can carry a non-object value such as a number. Assigning null sends VT_EMPTY.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        object LinkTest {
            [System.Runtime.InteropServices.DispIdAttribute(18)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(18)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }
    
    
    /// <summary>
    /// Names Field as the default member that reflection and late-bound callers use when no member
    /// name is given.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("79CFC0C1-7BB6-48CE-BC47-8074DDBCA542")]
    [System.Reflection.DefaultMemberAttribute("Field")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface ILink : IBaseField {
        
        /// <summary>
        /// Returned as a VARIANT, so its boxed type follows the value the server supplies.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        object ID {
            [System.Runtime.InteropServices.DispIdAttribute(4)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
        }
        
        /// <summary>
        /// Both directions use IDispatch. The setter marshals the assigned object as an IDispatch
        /// pointer, and the getter returns an untyped object that callers cast.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        object TargetEntity {
            [System.Runtime.InteropServices.DispIdAttribute(12)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(12)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            set;
        }
        
        /// <summary>
        /// Getter only, so the entity on this side can be read but not reassigned through this
        /// interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        object LinkedByEntity {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
}
