/*
 * Keeps a two-way link between field names and map names for one ruleset entity: `fields` holds
 * each IField under its field name, and the sorted `mappings` gives the field name for each map
 * name. Adding, renaming and removing update both dictionaries together, and map-name renames and
 * removals are announced to registered listeners. XML loading rebuilds both dictionaries from
 * `field` children, and saving writes the fields ordered by map name after a `defaultEditable`
 * child. For diffs, GenerateDiffHash must run on both sides before DoCompare, since DoCompare
 * compares their DiffHash values; GetDiffType then reports from IsDiff and the children.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using log4net;


namespace Telsatra.AgiliProve.Core.Ruleset
{
	/// <summary>
	/// Instance of Field mappings.
	/// </summary>
	[AnalyzeLogging]
    public class FieldMapping : IFieldMapping
    {
		#region constructors

		/// <summary>
		/// Constructor that takes a reference to the Ruleset and create a new default editable.
		/// </summary>
		/// <param name="rulesetEntity"></param>
		public FieldMapping(IRulesetEntity rulesetEntity)
		{
			_logger.Trace($"<constructor>FieldMapping::rulesetEntity({rulesetEntity.LogParam()})");
			RulesetEntity = rulesetEntity;
			// The default editable gets a fixed name and the same ruleset entity; isEditable asks
			// it for its rule result.
			defaultEditable = new ExecutableSupport("FLDMAPPING_DEFAULT", rulesetEntity);
			// A fresh UID is only a starting value; DoLoadXML replaces it with the one stored in
			// XML, and DoCompare needs both sides' UIDs to match.
			UID = DiffHelper.NewUID();
		}
		/// <summary>
		/// Constructor that takes a reference to the Ruleset and a reference to the default editable.
		/// </summary>
		/// <param name="entitySupport"></param>
		/// <param name="defaultEditable"></param>
		public FieldMapping(IRulesetEntity entitySupport, IExecutableSupport defaultEditable)
		{
			_logger.Trace($"<constructor>FieldMapping::entitySupport({entitySupport.LogParam()})  " +
						     $"defaultEditable({defaultEditable.LogParam()})");
			RulesetEntity = entitySupport;
			this.defaultEditable = defaultEditable;
			// The passed editable is re-pointed at this ruleset entity, so it evaluates against
			// the same entity as the mapping.
			DefaultEditable.RulesetEntity = entitySupport;
			UID = DiffHelper.NewUID();
		}
		#endregion

		#region Fields

		//change Fields name
		public void ChangeFieldName(string origName, string newName)
		{
			_logger.Trace($"ChangeFieldName::origName({origName.LogParam()})  newName({newName.LogParam()})");
			// This check comes first, so renaming a field to its own name throws "already exists",
			// unlike ChangeMapName, which returns quietly.
			if (fields.ContainsKey(newName))
			{
				var ex = new ArgumentException(string.Format("Field name {0} already exists.", newName), nameof(newName));
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			if (!Fields.ContainsKey(origName))
			{
				var ex = new ArgumentException(string.Format("Field name {0} not found.", origName), nameof(origName));
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			IField fld = Fields[origName];
			// The map name stays the same; only its target changes to the new field name, and
			// listeners are not told.
			mappings[fld.MapName] = newName;
			fld.FieldName = newName;
			// The key is not updated in place, so the entry is removed and re-added under the new
			// name.
			Fields.Remove(origName);
			Fields.Add(newName, fld);
		}

		//change field map name
		public void ChangeMapName(string origName, string newName)
		{
			_logger.Trace($"ChangeMapName::origName({origName.LogParam()})  newName({newName.LogParam()})");
			// Renaming to the same map name is a no-op: no checks run and no listener is notified.
			if (origName.Equals(newName))
				return;
			if (mappings.ContainsKey(newName))
			{
				var ex = new ArgumentException(string.Format("Map name {0} already exists.", newName),nameof(newName));
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			string fieldName = origName;
			if (mappings.ContainsKey(origName))
			{
				fieldName = mappings[origName];
				mappings.Remove(origName);
			}
			else
			{
				var ex = new ArgumentException(string.Format("Map name {0} not found.", origName), nameof(origName));
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			// This relies on every mapping value being a key in Fields, which AddField and
			// ChangeFieldName maintain.
			Fields[fieldName].MapName = newName;
			mappings.Add(newName, fieldName);
			// Listeners are called only after both dictionaries hold the new name.
			NotifyRenameField(origName, newName);
		}
		private void NotifyRenameField(string origName, string newName)
		{
			_logger.Trace($"NotifyRenameField::origName({origName.LogParam()})  newName({newName.LogParam()})");
			if (!origName.Equals(newName))
			{
				foreach (IFieldMappingsListener listener in fieldListeners)
				{
					listener.FieldRename(origName, newName);
				}
			}
		}
		/// <summary>
		/// RemoveField passes the field's map name here, not its field name.
		/// </summary>
		private void NotifyRemoveField(string fieldName)
		{
			_logger.Trace($"NotifyRemoveField::fieldName({fieldName.LogParam()})");
			foreach (IFieldMappingsListener listener in fieldListeners)
			{
				listener.FieldRemove(fieldName);
			}
		}
		//add field
		public void AddField(IField fld)
		{
			_logger.Trace($"AddField::fld({fld.LogParam()})");
			// Both names are checked before either dictionary is changed, so a rejected field
			// leaves the mapping as it was.
			if (fields.ContainsKey(fld.FieldName))
			{
				var ex = new ArgumentException(string.Format("Field name {0} already exists.", fld.FieldName), "fld.FieldName");
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			if (mappings.ContainsKey(fld.MapName))
			{
				var ex = new ArgumentException(string.Format("Map name {0} already exists.", fld.MapName), "fld.MapName");
				_logger.Error(ex.Message, ex);
				throw ex;
			}
			Fields.Add(fld.FieldName, fld);
			mappings.Add(fld.MapName, fld.FieldName);
		}

		//remove field
		public void RemoveField(IField fld)
		{
			_logger.Trace($"RemoveField::fld({fld.LogParam()})");
			// Dictionary Remove returns false for a missing key instead of throwing, so an unknown
			// field still reaches the listener notification.
			Fields.Remove(fld.FieldName);
			mappings.Remove(fld.MapName);
			NotifyRemoveField(fld.MapName);
		}

		//get the field name corresponding with a map name
		public string GetFieldName(string mapName)
		{
			_logger.Trace($"GetFieldName::mapName({mapName.LogParam()})");
			// Unmapped names pass through unchanged: with no "X" entry, GetFieldName("X") returns
			// "X".
			if (mappings.ContainsKey(mapName))
			{
				return mappings[mapName];
			}
			return mapName;
		}

		//add Field name/value change listener
		public void AddFieldMappingsListener(IFieldMappingsListener obj)
		{
			_logger.Trace($"AddFieldMappingsListener::obj({obj.LogParam()})");
			// A List accepts duplicates, so a listener added twice hears each event twice; Remove
			// drops only its first occurrence.
			fieldListeners.Add(obj);
		}
		public void RemoveFieldMappingsListener(IFieldMappingsListener obj)
		{
			_logger.Trace($"RemoveFieldMappingsListener::obj({obj.LogParam()})");
			fieldListeners.Remove(obj);
		}
		public bool isEditable()
		{
			_logger.Trace("isEditable::");			return DefaultEditable.CheckRules(false);
		}

		#region fields

		public bool CanAddFields { get; set; } = true;
		/// <summary>
		/// Invariant: each field is stored under its FieldName here and its MapName is the key in
		/// mappings that points back to that FieldName.
		/// </summary>
		private Dictionary<string, IField> fields = new Dictionary<string, IField>();

		/// <summary>
		/// Returns the live dictionary, so edits made through it skip the paired updates and
		/// listener calls above.
		/// </summary>
		public Dictionary<string, IField> Fields
		{
			get { return fields; }
		}
		/// <summary>
		/// Map name to field name, kept ordered by key by the SortedDictionary.
		/// </summary>
		private SortedDictionary<string, string> mappings = new SortedDictionary<string, string>();

		public SortedDictionary<string, string> Mappings
		{
			get { return mappings; }
		}
		/// <summary>
		/// Listeners are called in the order they were added.
		/// </summary>
		private List<IFieldMappingsListener> fieldListeners = new List<IFieldMappingsListener>();

		#endregion

		#endregion

		public IRulesetEntity RulesetEntity { get; set; }
		private IExecutableSupport defaultEditable;
		public IExecutableSupport DefaultEditable
		{
			get { return defaultEditable; }
		}

		

		/// <summary>
		/// Holds "line : position" of the XML element last loaded by DoLoadXML.
		/// </summary>
		private String fileLine;

		#region persistance

		[ExcludeFromCodeCoverage]
		public void DoLoadXML(System.Xml.Linq.XElement passEl)
		{
			_logger.Trace($"DoLoadXML::passEl({passEl.LogParam()})");
			// XElement implements IXmlLineInfo; both values are 0 when the document was loaded
			// without line info.
			IXmlLineInfo info = passEl;
			this.fileLine = $"{info.LineNumber} : {info.LinePosition}";
			// Loading replaces the whole mapping, and listeners are not notified of the cleared
			// fields.
			fields.Clear();
			mappings.Clear();
			this.UID = DiffHelper.GetUIDFromXml(passEl, this);
			// Child elements with other names are ignored.
			foreach (var passSel in passEl.Elements())
			{
				switch (passSel.Name.LocalName)
				{
					//load default editable   
					case "defaultEditable":
						DefaultEditable.DoLoadXML(passSel);
						break;

					case "field":
						Field fld = new Field(this);
						fld.RulesetEntity = RulesetEntity;
						fld.DoLoadXML(passSel);
						// Going through AddField means a duplicate field or map name in the XML
						// throws ArgumentException, leaving the fields read before it in place.
						AddField(fld);
						break;
				}
			}
		}

		public string FileLine
		{
			get => fileLine;
			private set => fileLine = value;
		}


		[ExcludeFromCodeCoverage]
		public void DoSaveXML(XmlWriter writer, bool excludeUID)
		{
			_logger.Trace($"DoSaveXML::writer({writer.LogParam()})  excludeUID({excludeUID.LogParam()})");
			writer.WriteStartElement("fieldMapping");
			if (!excludeUID)
				writer.WriteAttributeString("uid", UID);

			writer.WriteStartElement("defaultEditable");
			this.DefaultEditable.DoSaveXML(writer, excludeUID);
			writer.WriteEndElement();

			//save fields alphabetically based on map name
			SortedDictionary<string, string> sortedMapping = new SortedDictionary<string, string>(this.mappings);
			foreach (string fldName in sortedMapping.Values)
			{
				// The cast to the concrete Field type throws InvalidCastException for any other
				// IField implementation.
				var fld = (Field)Fields[fldName];
				fld.DoSaveXML(writer, excludeUID);
			}

			writer.WriteEndElement();
		}

		#endregion

		#region diffs

		private FieldMapping compareObject;

		public void DoCompare(object passedCompare, bool recursive = true)
		{
			_logger.Trace($"DoCompare::passedCompare({passedCompare.LogParam()})  recursive({recursive.LogParam()})");
			// A null argument reuses the last compare object; with none, the mapping counts as
			// new.
			if (passedCompare == null)
			{
				//get previous compare
				if (compareObject != null)
				{
					passedCompare = compareObject;
				}
				//no prior compare and no passed compare? Then new
				else
				{
					IsDiff = true;
					return;
				}
			}
			if (passedCompare is FieldMapping)
			{
				this.IsDiff = true;
				FieldMapping compare = (FieldMapping)passedCompare;
				compareObject = compare;

				if (!compare.UID.Equals(this.UID))
					throw new CantCompareRulesetsException("UID's of FieldMapping's don't match");
				// Differing hashes mark both sides; equal hashes clear only this side's flag.
				if (!compare.DiffHash.Equals(this.DiffHash))
				{
					this.IsDiff = true;
					compare.IsDiff = true;
				}
				else
				{
					this.IsDiff = false;
				}
				if (recursive)
				{
					this.defaultEditable.DoCompare(compare.defaultEditable,recursive);
					//compare each field	
					foreach (IField fld in Fields.Values.OrderBy(m => m.MapName))
					{
						// Fields are paired by UID, not by name, so a renamed field still meets
						// its counterpart; fields present only in the other mapping are not
						// visited here, but their UIDs change the DiffHash.
						IField fld2 = compare.Fields.Values.FirstOrDefault(m => m.UID.Equals(fld.UID));
						if (fld2 != null)
						{
							fld.DoCompare(fld2,recursive);
						}
						else
						{
							//new field
							IsDiff = true;
						}
					}
				}
			}
			else
			{
				throw new CantCompareRulesetsException("Trying to compare FieldMapping to non-FieldMapping object");
			}
		}


		public string UID { get; private set; }

		public string DiffHash { get; private set; }

		public void GenerateDiffHash(bool recursive)
		{
			_logger.Trace($"GenerateDiffHash::recursive({recursive.LogParam()})");
			StringBuilder hashbase = new StringBuilder();
			// Ordering by MapName makes the hash input independent of dictionary order.
			foreach (IField fld in Fields.Values.OrderBy(m => m.MapName))
			{
				hashbase.Append(fld.UID);
				if (recursive)
					fld.GenerateDiffHash(recursive);
			}
			// The default editable's hash is always regenerated and appended, while field contents
			// reach this hash only through their UIDs.
			DefaultEditable.GenerateDiffHash(recursive);
			hashbase.Append(DefaultEditable.DiffHash);

			DiffHash = DiffHelper.InitHash(hashbase);
		}


		public bool IsDiff { get; private set; }

		public virtual Telsatra.AgiliProve.Core.API.Enums.DiffType GetDiffType()
		{
			_logger.Trace($"GetDiffType::");
			// Without a compare object the mapping is always reported as DIFFERENT, even if
			// nothing changed.
			if (IsDiff || !HasCompareObject())
			{
				return API.Enums.DiffType.DIFFERENT;
			}
			// The default editable is checked before any field, and the first non-SAME child
			// decides CHILD_DIFF.
			if (DefaultEditable.GetDiffType() != API.Enums.DiffType.SAME)
			{
				return API.Enums.DiffType.CHILD_DIFF;
			}
			foreach (IField fld in Fields.Values.OrderBy(m => m.MapName)) 
			{
				if (fld.GetDiffType() != API.Enums.DiffType.SAME)
				{
					return API.Enums.DiffType.CHILD_DIFF;
				}
			}
			return API.Enums.DiffType.SAME;
		}

		public virtual IDiff CompareObject
		{
			get { return compareObject; }
		}

		public bool HasCompareObject()
		{
			_logger.Trace($"HasCompareObject::");
			return this.compareObject != null;
		}

		public void ClearCompareObject()
		{
			_logger.Trace($"ClearCompareObject::");

			// Clearing recursively means a later DoCompare(null) takes the "new" branch on each
			// level.
			this.compareObject = null;
			foreach (IField fld in Fields.Values.OrderBy(m => m.MapName))
			{
				fld.ClearCompareObject();
			}
			this.DefaultEditable.ClearCompareObject();
		}


		#endregion


		#region Logging

		/// <summary>
		/// The logger is named after the declaring type's full name.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		#endregion
	}
}
