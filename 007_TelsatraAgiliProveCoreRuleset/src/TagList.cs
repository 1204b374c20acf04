/*
 * Keeps a named set of string tags, with system and editable flags fixed at construction. Adding a
 * tag is silent, while renaming or removing one notifies every registered tag listener with the
 * list's name so dependents can follow. The list writes its attributes and tag children into an
 * element opened by the caller, and reads its tags and UID back from XML. It takes part in ruleset
 * diffing through a UID-checked compare object and a hash of its name and sorted tags.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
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

namespace Telsatra.AgiliProve.Core.Ruleset
{
    [AnalyzeLogging]
    public class TagList : ITagList, IPersist, IDiff
    {
        private static readonly ILog _logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        private string name = "";
        private bool editable;
        private bool system;
        /// <summary>
        /// AddTag keeps tags unique, but DoLoadXML adds values without that check, so duplicate tag
        /// elements in the XML stay duplicated. GetTags, DoSaveXML and GenerateDiffHash sort this
        /// list in place.
        /// </summary>
        List<String> Tags = new List<string>();

        /// <summary>
        /// Listeners hear about renames and removals only, never additions. The same listener can
        /// be registered more than once and is then notified once per registration.
        /// </summary>
        List<ITagListener> tagListeners = new List<ITagListener>();

        public TagList(string name, bool system, bool editable)
        {
            _logger.Trace("<constructor>TagList::name(" + Log4NetExtensions.LogParam(name) + ")  system(" + Log4NetExtensions.LogParam(system) + ")  editable(" + Log4NetExtensions.LogParam(editable) + ")");

            this.system = system;
            this.editable = editable;
            this.name = name;

            // Default UID only; DoLoadXML replaces it with the one read from XML.
            UID = DiffHelper.NewUID();
        }

        public bool Editable { get => editable; }

        public bool System { get => system; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<string> GetTags()
        {
            _logger.Trace("GetTags::");

            // Sorts in place with the default string comparer and returns the internal list
            // itself, so any change a caller makes to it bypasses the uniqueness check and the
            // listeners.
            Tags.Sort();
            return Tags;
        }

        public void RenameTag(string origValue, string newValue)
        {
            _logger.Trace("RenameTag::origValue(" + Log4NetExtensions.LogParam(origValue) + ")  newValue(" + Log4NetExtensions.LogParam(newValue) + ")");

            // A missing tag throws KeyNotFoundException before anything changes or any listener is
            // called.
            if (!Tags.Contains(origValue))
                throw new KeyNotFoundException();

            Tags.Remove(origValue);
            // Going through AddTag means a rename onto an existing tag merges the two: with tags
            // {"a","b"}, renaming "a" to "b" leaves just {"b"}, yet listeners are still told of
            // the rename.
            AddTag(newValue);

            foreach (ITagListener tagListener in tagListeners)
            {
                tagListener.TagRename(Name, origValue, newValue);
            }
        }

        public void AddTag(string value)
        {
            _logger.Trace("AddTag::value(" + Log4NetExtensions.LogParam(value) + ")");

            if (!Tags.Contains(value))
                Tags.Add(value);
        }

        public void RemoveTag(string value)
        {
            _logger.Trace("RemoveTag::value(" + Log4NetExtensions.LogParam(value) + ")");

            if (!Tags.Contains(value))
                throw new KeyNotFoundException();

            // List.Remove drops only the first matching entry; listeners are notified after the
            // removal.
            Tags.Remove(value);

            foreach (ITagListener tagListener in tagListeners)
            {
                tagListener.TagRemove(Name, value);
            }
        }

        public bool HasTag(string value)
        {
            _logger.Trace("HasTag::value(" + Log4NetExtensions.LogParam(value) + ")");

            // List.Contains on strings is an ordinal, case-sensitive match, so "Red" and "red" are
            // different tags.
            return Tags.Contains(value);
        }

        public void AddTagListener(ITagListener listener)
        {
            _logger.Trace("AddTagListener::listener(" + Log4NetExtensions.LogParam(listener) + ")");

            this.tagListeners.Add(listener);
        }

        public void RemoveTagListener(ITagListener listener)
        {
            _logger.Trace("RemoveTagListener::listener(" + Log4NetExtensions.LogParam(listener) + ")");

            this.tagListeners.Remove(listener);
        }

        #region Persist
        /// <summary>
        ///  Load this object from the passed XML
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace("DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");

            IXmlLineInfo lineInfo = (IXmlLineInfo)passEl;
            FileLine = String.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            // Only the tags and the UID come from XML; name, system and editable keep the values
            // given to the constructor. Clearing first makes a reload replace the tags instead of
            // adding to them.
            Tags.Clear();

            UID = DiffHelper.GetUIDFromXml(passEl, this);

            foreach (XElement xElement in passEl.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case "tag":
                        Tags.Add(xElement.GetAttributeString("value"));
                        break;
                }
            }
        }

        /// <summary>
        /// The file line where this element was declared
        /// </summary>
        public string FileLine { get; private set; }


        /// <summary>
        ///  Save this object to the passed XML
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");

            // Only attributes and tag children are written, so the caller must open the enclosing
            // element first and close it afterwards. Sorting first gives a stable tag order in the
            // output.
            Tags.Sort();
            writer.WriteAttributeString("name", name);
            writer.WriteAttributeString("system", system.ToString());
            // editable is written only when false, as "False", while system is always written.
            if (!editable)
                writer.WriteAttributeString("editable", editable.ToString());
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }
            foreach (String tag in Tags)
            {
                writer.WriteStartElement("tag");
                writer.WriteAttributeString("value", tag);
                writer.WriteEndElement();
            }
        }
        #endregion

        #region Diff
        /// <summary>
        /// Do a recursive compare and set the IsDiff flag
        /// </summary>
        /// <param name="passedCompare"></param>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");

            if (passedCompare == null)
            {
                if (compareObject != null)
                    passedCompare = compareObject;
                else
                {
                    //
                    //  This is the only one
                    //
                    IsDiff = true;
                    return;
                }
            }

            if (passedCompare is TagList)
            {
                IsDiff = true;
                TagList compareSM = (TagList)passedCompare;
                compareObject = compareSM;
                // The counterpart is bound before this check, so a UID mismatch throws with
                // compareObject already set and IsDiff true. Both DiffHash values must have been
                // generated beforehand for the hash comparison below.
                if (!compareSM.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of TagList's don't match");
                if (!compareSM.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    compareSM.IsDiff = true;
                }
                else
                    IsDiff = false;
            }
            else
                throw new CantCompareRulesetsException("Trying to compare TagList to non-TagList object");
        }

        /// <summary>
        ///  Internally set and externally get UID
        /// </summary>
        public string UID { get; private set; }

        public string DiffHash { get; private set; }

        /// <summary>
        /// Generate a hash containing all fields concatenated XOR'd with the
        ///   UID of each of objects child objects
        /// </summary>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");

            StringBuilder HASH = new StringBuilder();

            HASH.Append(name);
            // Sorting makes the hash independent of insertion order: a list named "Colors" with
            // "red" added before "blue" hashes the text "Colorsbluered". system and editable do
            // not enter the hash.
            Tags.Sort();
            foreach (String str in Tags)
            {
                HASH.Append(str);
            }

            DiffHash = DiffHelper.InitHash(HASH);
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns DIFFERENT if there is no CompareObject
        /// Returns UPDATED if this hash and the CompareObject hash differ
        /// Returns NONE if the hashes are the same
        /// </summary>
        /// <returns></returns>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");

            // There are no child objects, so this returns only DIFFERENT or SAME, never CHILD_DIFF.
            if (IsDiff || !this.HasCompareObject())
                return DiffType.DIFFERENT;


            return DiffType.SAME;
        }

        /// <summary>
        /// Counterpart bound by DoCompare and reused when DoCompare is called with null.
        /// ClearCompareObject drops it without touching IsDiff.
        /// </summary>
        TagList compareObject;

        /// <summary>
        /// Return the object this is bound to for comparison
        /// </summary>
        public virtual IDiff CompareObject { get => compareObject; }

        /// <summary>
        /// True if this object has a compare object
        /// </summary>
        /// <returns></returns>
        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");

            return this.compareObject != null;
        }

        /// <summary>
        /// Clear the compareObject assigned to this
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");

            this.compareObject = null;
        }
        #endregion
    }
}
