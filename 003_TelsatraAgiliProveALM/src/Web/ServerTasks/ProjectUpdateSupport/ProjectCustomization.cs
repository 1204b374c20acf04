/*
 * Defines the object model that XmlSerializer reads and writes for a project customization
 * document, with a Verification section listing entity fields and an Update section listing field,
 * list, requirement type, module access, transition rule and group changes. ProjectCustomization
 * is the root, and each nested class maps to one XML element whose scalar properties are
 * attributes. Every collection and child object starts already created, so a freshly constructed
 * or deserialized tree has empty lists rather than nulls for parts the XML leaves out. Defaults
 * set in the initializers also stand whenever the matching attribute is absent, because the
 * serializer only overwrites what it finds.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport {
    /// <summary>
    /// With no XmlRoot attribute the serializer names the root element after the class, so the
    /// document must start with a ProjectCustomization element whose children are Verification and
    /// Update.
    /// </summary>
    public class ProjectCustomization {
        public Verification Verification { get; set; } = new Verification();
        public Update Update { get; set; } = new Update();
    }

    public class Verification {

        /// <summary>
        /// Without an XmlElement attribute this list is wrapped: an AlmVerifyEntities element holds
        /// one AlmVerifyEntity element per item.
        /// </summary>
        public List<AlmVerifyEntity> AlmVerifyEntities { get; set; } = new List<AlmVerifyEntity>();
    }

    /// <summary>
    /// Groups the fields to check for one entity type; both values travel as attributes on the same
    /// element.
    /// </summary>
    public class AlmVerifyEntity {

        [XmlAttribute(AttributeName="EntityType")]
        public string EntityType { get; set; }

        /// <summary>
        /// XmlElement makes the AlmVerifyField items repeat directly inside AlmVerifyEntity with no
        /// wrapper element, unlike the entity list above.
        /// </summary>
        [XmlElement("AlmVerifyField")]
        public List<AlmVerifyField> AlmVerifyFields { get; set; } = new List<AlmVerifyField>();
    }

    public class AlmVerifyField {

        [XmlAttribute(AttributeName="ColumnName")]
        public string ColumnName { get; set; }

        [XmlAttribute(AttributeName="UserLabel")]
        public string UserLabel { get; set; }
    }

    /// <summary>
    /// Mixes both list layouts: AlmUpdateEntities is wrapped, while ModuleAccess and
    /// TransitionRules elements sit directly under Update, and ListItems, ReqTypes and AlmGroups
    /// are single container elements.
    /// </summary>
    public class Update {

        public List<AlmUpdateEntity> AlmUpdateEntities { get; set; } = new List<AlmUpdateEntity>();

        public ListItems ListItems { get; set; } = new ListItems();

        public ReqTypes ReqTypes { get; set; } = new ReqTypes();

        /// <summary>
        /// Each ModuleAccess element is added as it appears, so two entries for the same module
        /// both survive as separate items.
        /// </summary>
        [XmlElement("ModuleAccess")]
        public List<ModuleAccess> ModuleAccesses { get; set; } = new List<ModuleAccess>();

        [XmlElement("TransitionRules")]
        public List<TransitionRules> TransitionRules { get; set; } = new List<TransitionRules>();

        public AlmGroups AlmGroups { get; set; } = new AlmGroups();

    }

    public class ReqTypes {

        [XmlElement("AddReqType")]
        public List<AddReqType> AddReqTypes { get; set; } = new List<AddReqType>();

        [XmlElement("ModifyReqType")]
        public List<ModifyReqType> ModifyReqTypes { get; set; } = new List<ModifyReqType>();

        [XmlElement("RemoveReqType")]
        public List<RemoveReqType> RemoveReqTypes { get; set; } = new List<RemoveReqType>();

    }

    /// <summary>
    /// Groups is kept as one raw attribute string; this class does no splitting or checking of it.
    /// </summary>
    public class ModuleAccess {

        [XmlAttribute(AttributeName="ModuleName")]
        public string ModuleName { get; set; }

        [XmlAttribute(AttributeName="Groups")]
        public string Groups { get; set; }

    }

    /// <summary>
    /// Add and remove entries are kept in separate lists, so the order between an AddListItem and a
    /// RemoveListItem in the XML is not preserved.
    /// </summary>
    public class ListItems {

        [XmlElement("AddListItem", IsNullable=false)]
        public List<AddListItem> AddListItems { get; set; } = new List<AddListItem>();

        [XmlElement("RemoveListItem", IsNullable=false)]
        public List<RemoveListItem> RemoveListItems { get; set; } = new List<RemoveListItem>();

    }

    /// <summary>
    /// Field additions and modifications for one entity type, each repeated inline under the entity
    /// element.
    /// </summary>
    public class AlmUpdateEntity {

        [XmlAttribute(AttributeName="EntityType")]
        public string EntityType { get; set; }

        [XmlElement("AddField")]
        public List<AddField> AddFields { get; set; } = new List<AddField>();

        [XmlElement("ModifyField")]
        public List<ModifyField> ModifyFields { get; set; } = new List<ModifyField>();

    }

    /// <summary>
    /// One element per table, group and field combination, carrying the source and destination
    /// pairs for that field.
    /// </summary>
    public class TransitionRules 
    {
        [XmlAttribute(AttributeName="TableName")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName="GroupName")]
        public string GroupName { get; set; }

        [XmlAttribute(AttributeName="FieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// Stored as text, not bool, so any value in the XML is taken as is; when the attribute is
        /// missing the value stays "Y".
        /// </summary>
        [XmlAttribute(AttributeName="RemoveExisting")]
        public string RemoveExisting { get; set; } = "Y";

        /// <summary>
        /// Despite the singular property name this collects every AddTransitionRule child element
        /// in document order.
        /// </summary>
        [XmlElement("AddTransitionRule")]
        public List<AddTransitionRule> AddTransitionRule { get; set; } = new List<AddTransitionRule>();
    }

    public class AddTransitionRule {

        [XmlAttribute(AttributeName="SourceValue")]
        public string SourceValue { get; set; }

        [XmlAttribute(AttributeName="DestinationValue")]
        public string DestinationValue { get; set; }
    }

    /// <summary>
    /// Attributes without initializers stay null when absent and are then left out again on
    /// serialization; the initialized ones fall back to their defaults.
    /// </summary>
    public class AddField {
        
        [XmlAttribute(AttributeName="UserLabel")]
        public string UserLabel { get; set; }

        [XmlAttribute(AttributeName="ColType")]
        public string ColType { get; set; }

        [XmlAttribute(AttributeName="Reqd")]
        public string Reqd { get; set; }

        [XmlAttribute(AttributeName="IsVersioned")]
        public string IsVersioned { get; set; }

        [XmlAttribute(AttributeName="List")]
        public string List { get; set; }

        [XmlAttribute(AttributeName="UserList")]
        public string UserList { get; set; }

        /// <summary>
        /// An int, so the attribute must hold integer text or deserialization fails; a field with
        /// no Length attribute gets 255.
        /// </summary>
        [XmlAttribute(AttributeName="Length")]
        public int Length { get; set; } = 255;

        [XmlAttribute(AttributeName="ListVerify")]
        public string ListVerify { get; set; } = "";

        [XmlAttribute(AttributeName="ListMultiple")]
        public string ListMultiple { get; set; } = "";

        [XmlAttribute(AttributeName="Search")]
        public string Search { get; set; } = "";

        /// <summary>
        /// Defaults to "*" here, whereas ModifyField defaults the same attribute to an empty
        /// string.
        /// </summary>
        [XmlAttribute(AttributeName="ReqTypes")]
        public string ReqTypes { get; set; } = "*";

        [XmlAttribute(AttributeName="ReqTypesReqd")]
        public string ReqTypesReqd { get; set; } = "";

        [XmlAttribute(AttributeName="History")]
        public string History { get; set; } = "";

        [XmlAttribute(AttributeName="EditMask")]
        public string EditMask { get; set; } = "";

    }

    /// <summary>
    /// FieldName identifies the existing field; apart from UserLabel and Reqd, which stay null,
    /// every attribute defaults to an empty string when absent.
    /// </summary>
    public class ModifyField {

        [XmlAttribute(AttributeName="FieldName")]
        public string FieldName { get; set; }

        [XmlAttribute(AttributeName="UserLabel")]
        public string UserLabel { get; set; }

        [XmlAttribute(AttributeName="Reqd")]
        public string Reqd { get; set; }

        [XmlAttribute(AttributeName="List")]
        public string List { get; set; } = "";

        [XmlAttribute(AttributeName="ListVerify")]
        public string ListVerify { get; set; } = "";

        [XmlAttribute(AttributeName="ReqTypes")]
        public string ReqTypes { get; set; } = "";

        [XmlAttribute(AttributeName="ReqTypesReqd")]
        public string ReqTypesReqd { get; set; } = "";

        [XmlAttribute(AttributeName="Deactivate")]
        public string Deactivate { get; set; } = "";

        [XmlAttribute(AttributeName="History")]
        public string History { get; set; } = "";

        [XmlAttribute(AttributeName="EditMask")]
        public string EditMask { get; set; } = "";

    }

    /// <summary>
    /// SubNodes is a single raw attribute string; nothing here parses it.
    /// </summary>
    public class AddListItem {

        [XmlAttribute(AttributeName="ListName")]
        public string ListName { get; set; }

        [XmlAttribute(AttributeName="Value")]
        public string Value { get; set; }

        [XmlAttribute(AttributeName="SubNodes")]
        public string SubNodes { get; set; }

    }

    public class RemoveListItem {

        [XmlAttribute(AttributeName="ListName")]
        public string ListName { get; set; }

        [XmlAttribute(AttributeName="Value")]
        public string Value { get; set; }

    }

    /// <summary>
    /// A new requirement type named NewName, with FromName naming another type; RiskAnalysisType is
    /// "None" when the attribute is omitted.
    /// </summary>
    public class AddReqType {

        [XmlAttribute(AttributeName="NewName")]
        public string NewName { get; set; }

        [XmlAttribute(AttributeName="FromName")]
        public string FromName { get; set; }

        [XmlAttribute(AttributeName="RichTextTemplate")]
        public string RichTextTemplate { get; set; }

        [XmlAttribute(AttributeName="Coverage")]
        public string Coverage { get; set; }

        [XmlAttribute(AttributeName="IconName")]
        public string IconName { get; set; }

        [XmlAttribute(AttributeName="RiskAnalysisType")]
        public string RiskAnalysisType { get; set; } = "None";
    }

    /// <summary>
    /// OrigName identifies the type to change; the same "None" default applies to RiskAnalysisType
    /// as in AddReqType.
    /// </summary>
    public class ModifyReqType {

        [XmlAttribute(AttributeName="OrigName")]
        public string OrigName { get; set; }

        [XmlAttribute(AttributeName="NewName")]
        public string NewName { get; set; }

        [XmlAttribute(AttributeName="RichTextTemplate")]
        public string RichTextTemplate { get; set; }

        [XmlAttribute(AttributeName="Coverage")]
        public string Coverage { get; set; }

        [XmlAttribute(AttributeName="IconName")]
        public string IconName { get; set; }

        [XmlAttribute(AttributeName="RiskAnalysisType")]
        public string RiskAnalysisType { get; set; } = "None";

    }

    public class RemoveReqType {

        [XmlAttribute(AttributeName="Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Holds three inline lists, so AddGroup, ModifyGroup and RemoveGroup elements can appear in
    /// any mix under one AlmGroups element.
    /// </summary>
    public class AlmGroups {

        [XmlElement("AddGroup")]
        public List<AddGroup> AddGroup { get; set; } = new List<AddGroup>();

        [XmlElement("ModifyGroup")]
        public List<ModifyGroup> ModifyGroup { get; set; } = new List<ModifyGroup>();

        [XmlElement("RemoveGroup")]
        public List<RemoveGroup> RemoveGroup { get; set; } = new List<RemoveGroup>();

    }

    public class AddGroup {

        [XmlAttribute(AttributeName="NewName")]
        public string NewName { get; set; }

        [XmlAttribute(AttributeName="FromName")]
        public string FromName { get; set; }

        /// <summary>
        /// A bool attribute, so the text must be an XML boolean such as true, false, 1 or 0; it is
        /// false when absent.
        /// </summary>
        [XmlAttribute(AttributeName="PreserveTDAdmin")]
        public bool PreserveTDAdmin { get; set; } = false;

        [XmlElement("ActionSecurity")]
        public List<ActionSecurity> ActionSecurities { get; set; } = new List<ActionSecurity>();

        [XmlElement("TablePermission")]
        public List<TablePermission> TablePermissions { get; set; } = new List<TablePermission>();

        [XmlElement("TableFieldPermission")]
        public List<TableFieldPermission> TableFieldPermissions { get; set; } = new List<TableFieldPermission>();
    }

    /// <summary>
    /// Carries the same three permission lists as AddGroup but targets an existing group by Name,
    /// with NewName as an optional rename.
    /// </summary>
    public class ModifyGroup {

        [XmlAttribute(AttributeName="Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName="NewName")]
        public string NewName { get; set; }

        [XmlElement("ActionSecurity")]
        public List<ActionSecurity> ActionSecurities { get; set; } = new List<ActionSecurity>();

        [XmlElement("TablePermission")]
        public List<TablePermission> TablePermissions { get; set; } = new List<TablePermission>();

        [XmlElement("TableFieldPermission")]
        public List<TableFieldPermission> TableFieldPermissions { get; set; } = new List<TableFieldPermission>();
    }

    public class RemoveGroup {

        [XmlAttribute(AttributeName="Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Value is a bool, so an ActionSecurity element without it deserializes as false.
    /// </summary>
    public class ActionSecurity {

        [XmlAttribute(AttributeName="ActionName")]
        public string ActionName { get; set; }

        [XmlAttribute(AttributeName="Value")]
        public bool Value { get; set; }
    }

    /// <summary>
    /// Each of Delete, Add and Modify is false unless its attribute is present and true.
    /// </summary>
    public class TablePermission {
        
        [XmlAttribute(AttributeName="TableName")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName="Delete")]
        public bool Delete { get; set; }

        [XmlAttribute(AttributeName="Add")]
        public bool Add { get; set; }

        [XmlAttribute(AttributeName="Modify")]
        public bool Modify { get; set; }
    }

    public class TableFieldPermission {

        [XmlAttribute(AttributeName="TableName")]
        public string TableName { get; set; }

        [XmlAttribute(AttributeName="FieldName")]
        public string FieldName { get; set; }

        [XmlAttribute(AttributeName="Value")]
        public bool Value { get; set; }

        /// <summary>
        /// IsVisible defaults to true while Value defaults to false, so a bare TableFieldPermission
        /// element gives Value false and IsVisible true.
        /// </summary>
        [XmlAttribute(AttributeName="IsVisible")]
        public bool IsVisible { get; set; } = true;

    }

}
