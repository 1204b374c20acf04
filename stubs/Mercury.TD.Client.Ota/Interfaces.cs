// Stand-in for the ALM client API (OTA): the interfaces that 003's linked declarations derive from
// and those the code casts objects to. The stand-in's classes implement them.
using System.Runtime.CompilerServices;

namespace Mercury.TD.Client.Ota.QC9
{
    public interface IBaseField
    {
        [IndexerName("Field")]
        dynamic this[string FieldName] { get; set; }
        dynamic ID { get; }
        void Post();
        bool LockObject();
        void UnLockObject();
    }

    public interface IBaseFieldEx : IBaseField { void Refresh(); }
    public interface IBaseFactory { List NewList(string Filter); }
    public interface ITDConnection10 { }
    public interface ITDFilter { }
    public interface ISettings { }
    public interface IRun3 : IBaseFieldEx { }
    public interface IStep : IBaseField { }
    public interface ITSTest3 : IBaseField { }
    public interface IComponentParam2 : IBaseField { }
    public interface ICoverableReq { }
    public interface ISupportAssetRelations { }
    public interface ITestParameterFactory : IBaseFactory { }
    public interface ITestFolderFactory : IBaseFactory { }
    public interface ILinkFactory : IBaseFactory { }
    public interface IReq3 { List GetCoverList(bool GetRecursive = false); }
    public interface IReqFactory6 { List GetFilteredChildrenList(int FatherID, object Filter); }
    public interface ILinkable { dynamic BugLinkFactory { get; } dynamic LinkFactory { get; } }
    public interface IMailableEntity { void Mail(string SendTo, string SendCc = "", int Option = 0, string Subject = "", string Comment = ""); }
    public interface IBug2 : IBaseFieldEx { }
    public interface IQCResource2 : IBaseFieldEx, IMailableEntity { }
    public interface IQCResourceFolder : IBaseFieldEx { }
    public interface IAuditRecordAdder { void AddAuditRecord(AuditRecordData data); }

    public interface IAttachment3
    {
        /// <summary>Attachment information by eAttachmentInfo (FILE_NAME gives the stored name).</summary>
        string this[object Property] { get; }
    }

    public interface IList : System.Collections.IEnumerable { int Count { get; } dynamic this[object Index] { get; } }
    public interface IRelease { string Name { get; set; } dynamic ID { get; } }
    public interface ICycle { string Name { get; set; } dynamic ID { get; } }

    public interface IVersionedEntity { dynamic VC { get; } int VersionNumber { get; } dynamic VersionData { get; } }
    public interface IVersionData { bool IsCheckedOut { get; } string CheckedOutBy { get; } }

    public interface IVCS2
    {
        void CheckOut(string Version = "-1", string Comment = "", bool GetLocalCopy = false, bool IsSharedCheckOut = false, bool SynchronizeLinked = true);
        void CheckIn(string Version = "", string Comment = "", bool OverrideVersion = false, bool SynchronizeLinked = true);
    }
}
