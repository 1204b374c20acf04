/*
 * Keeps a ruleset's tag lists in a dictionary sorted by name, and keeps registered tag listeners
 * in step with those lists. A listener added here is attached to every current list and to every
 * list added later, and removals and renames are announced to listeners. Loading from XML keeps
 * only the lists flagged as system, then merges in or creates lists from the element's tagList
 * children; saving writes the lists back in name order. For comparison, the diff hash is built
 * from the lists' UIDs, and DoCompare pairs this collection with another TagLists by UID.
 * DoCompare also stores that other collection as the compare object, which GetDiffType and
 * ClearCompareObject rely on.
 */
using log4net;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset
{

	/// <summary>
	/// Collection of tag-lists on Ruleset
	/// </summary>
	///
	/// <MetaDataID>{fc36642b-7354-41be-a2fc-92554e0c418b}</MetaDataID>
	[AnalyzeLogging()]
	public class TagLists : ITagLists
	{
		private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <summary>
		/// Keyed by each list's Name, so GetTagListsNames, saving and hashing all run in name
		/// order.
		/// </summary>
		private SortedDictionary<string, ITagList> tagLists = default;

		private string fileLine = default;
		private TagLists compareObject = default;

		/// <exclude />
		public void Clear()
		{
			_logger.Trace("Clear::");
			// Each listener gets one TagListRemove call per list name before the dictionary is
			// emptied.
			foreach (KeyValuePair<string, ITagList> pair in tagLists)
			{
				foreach (ITagListener listener in tagListeners)
				{
					listener.TagListRemove(pair.Key);
				}
			}
			tagLists.Clear();
		}

		/// <MetaDataID>{e8f4e281-3df5-46ec-a66f-97ce6d9535e2}</MetaDataID>
		private List<ITagListener> tagListeners = new List<ITagListener>();

		/// <exclude />
		public TagLists()
		{
			_logger.Trace("<constructor>TagLists::");
			tagLists = new SortedDictionary<string, ITagList>();
			// DoLoadXML replaces this fresh UID with the one from DiffHelper.GetUIDFromXml, and
			// DoCompare throws unless both sides' UIDs are equal.
			UID = DiffHelper.NewUID();
		}

		/// <exclude />
		public List<string> GetTagListsNames()
		{
			_logger.Trace("GetTagListsNames::");
			return tagLists.Keys.ToList();
		}

		/// <exclude />
		public ITagList GetTagList(string name)
		{
			_logger.Trace("GetTagList::name(" + Log4NetExtensions.LogParam(name) + ")");
			// An unknown name yields null here, while RemoveTagList and RenameTagList throw
			// KeyNotFoundException for one.
			if (!tagLists.ContainsKey(name))
				return null;

			return (tagLists[name]);
		}

		/// <exclude />
		public void AddTagList(ITagList tagList)
		{
			_logger.Trace("AddTagList::tagList(" + Log4NetExtensions.LogParam(tagList) + ")");
			// A duplicate name makes Dictionary.Add throw before any listener is attached.
			tagLists.Add(tagList.Name, tagList);
			// Lists added after a listener registered still get that listener, so each list
			// carries the collection's listeners.
			foreach (ITagListener listener in tagListeners)
			{
				tagList.AddTagListener(listener);
			}
		}

		/// <exclude />
		public void RemoveTagList(string name)
		{
			_logger.Trace("RemoveTagList::name(" + Log4NetExtensions.LogParam(name) + ")");
			if (!tagLists.ContainsKey(name))
				throw new KeyNotFoundException();

			// Listeners are notified after the entry is gone.
			tagLists.Remove(name);

			foreach (ITagListener listener in tagListeners)
			{
				listener.TagListRemove(name);
			}
		}

		/// <exclude />
		public void RenameTagList(string origName, string newName)
		{
			_logger.Trace("RenameTagList::origName(" + Log4NetExtensions.LogParam(origName) + ")  newName(" + Log4NetExtensions.LogParam(newName) + ")");
			if (!tagLists.ContainsKey(origName))
				throw new KeyNotFoundException();

			// Both checks run before anything changes, so a failed rename leaves the collection
			// intact; renaming a list to its own name also throws here.
			if (tagLists.ContainsKey(newName))
				throw new ArgumentException("TagList with name '" + newName + "' already exists.");

			ITagList tagList = tagLists[origName];
			// The name is the key, so the entry is re-added under newName after Name is updated,
			// keeping key and Name equal.
			tagLists.Remove(origName);
			tagList.Name = newName;
			tagLists.Add(newName, tagList);
			foreach (ITagListener listener in tagListeners)
				listener.TagListRename(origName, newName);
		}

		/// <exclude />
		public bool HasTagList(string name)
		{
			_logger.Trace("HasTagList::name(" + Log4NetExtensions.LogParam(name) + ")");
			return tagLists.ContainsKey(name);
		}

		/// <exclude />
		public void AddTagListener(ITagListener listener)
		{
			_logger.Trace("AddTagListener::listener(" + Log4NetExtensions.LogParam(listener) + ")");
			tagListeners.Add(listener);
			// Lists that already exist also receive the new listener.
			foreach (ITagList tagList in tagLists.Values)
			{
				tagList.AddTagListener(listener);
			}
		}

		/// <exclude />
		public void RemoveTagListener(ITagListener listener)
		{
			_logger.Trace("RemoveTagListener::listener(" + Log4NetExtensions.LogParam(listener) + ")");
			tagListeners.Remove(listener);
			foreach (ITagList tagList in tagLists.Values)
			{
				tagList.RemoveTagListener(listener);
			}
		}

		/// <exclude />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public void DoLoadXML(XElement passEl)
		{
			_logger.Trace("DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");
			IXmlLineInfo xmlLineInfo = passEl;
			this.FileLine = $"{xmlLineInfo.LineNumber} : {xmlLineInfo.LinePosition}";
			// Reloading drops non-system lists and keeps system ones, so file entries with the
			// same name merge into them. For example, with system "A" and user "B" loaded, only
			// "A" survives, and the file's "B" is then rebuilt.
			tagLists = new SortedDictionary<string, ITagList>(tagLists.Where(pair => pair.Value.System).ToDictionary(pair => pair.Key, pair => pair.Value));
			UID = DiffHelper.GetUIDFromXml(passEl, this);
			foreach (XElement subEl in passEl.Elements())
			{
				switch (subEl.Name.LocalName)
				{
					case "tagList":
						string name = subEl.GetAttributeString("name");
						// The system attribute must parse as a Boolean. Editable stays true when
						// its string is null or empty, and becomes false when TryParse rejects it.
						bool system = bool.Parse(subEl.GetAttributeString("system"));
						bool editable = true;
						string editableStr = subEl.GetAttributeString("editable");
						if (editableStr != null && editableStr != "")
							bool.TryParse(editableStr, out editable);

						if (HasTagList(name))
						{
							ITagList existingTagList = GetTagList(name);
							// A kept list that is not editable ignores the file's content for it.
							if (existingTagList.Editable)
								existingTagList.DoLoadXML(subEl);
						}
						else
						{
							// New lists go through AddTagList so the current listeners are
							// attached.
							ITagList tagList = new TagList(name, system, editable);
							tagList.DoLoadXML(subEl);
							AddTagList(tagList);
						}
						break;
				}
			}
		}

		public string FileLine { get { return fileLine; } private set { fileLine = value; } }

		/// <exclude />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public void DoSaveXML(XmlWriter writer, bool excludeUID)
		{
			_logger.Trace("DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");
			writer.WriteStartElement("tagLists");
			// excludeUID drops the uid attribute here and is passed on to each list.
			if (!excludeUID)
				writer.WriteAttributeString("uid", UID);

			foreach (ITagList tagList in tagLists.Values)
			{
				// The wrapper element is written here; each list's DoSaveXML writes only what goes
				// inside it.
				writer.WriteStartElement("tagList");
				tagList.DoSaveXML(writer, excludeUID);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <exclude />
		public void DoCompare(object passedCompare, bool recursive = true)
		{
			_logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
			// A null argument reuses the last remembered compare object; if there is none, the
			// collection is marked different.
			if (passedCompare == null)
			{
				// use default if no compare passed in
				if (compareObject != null)
					passedCompare = compareObject;
				else
				{
					IsDiff = true;
					return;
				}
			}

			if (passedCompare is TagLists)
			{
				IsDiff = true;
				TagLists compare = (TagLists)passedCompare;
				// The object is remembered before the UID check, so it stays stored even when the
				// check throws.
				compareObject = compare;
				if (!compare.UID.Equals(UID))
				{
					throw new CantCompareRulesetsException("UID's of TagLists's don't match");
				}
				else if (!compare.DiffHash.Equals(DiffHash))
				{
					// Unequal hashes mark both sides as different; both DiffHash values come from
					// GenerateDiffHash, which must run first.
					IsDiff = true;
					compare.IsDiff = true;
				}
				else
				{
					IsDiff = false;
				}

				if (recursive)
				{
					// compare each tag-list we have to the compare object (if there isn't one then it is a diff as is)
					foreach (ITagList tagList in tagLists.Values)
					{
						// Lists are paired by UID, not by name, so a renamed list still finds its
						// counterpart; a list with no counterpart marks the collection different.
						ITagList compareTagList = compare.tagLists.Values.FirstOrDefault(m => m.UID.Equals(tagList.UID));
						if (compareTagList != null)
						{
							tagList.DoCompare(compareTagList, recursive);
						}
						else
						{
							IsDiff = true;
						}
					}
				}
			}
			else
			{
				throw new CantCompareRulesetsException("Trying to compare TagLists to non-TagLists");
			}
		}

		public string DiffHash { get; private set; }

		public void GenerateDiffHash(bool recursive)
		{
			_logger.Trace("GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
			StringBuilder hashBuilder = new StringBuilder();

			foreach (ITagList tagList in tagLists.Values)
			{
				// Only the lists' UIDs, in name order, feed this hash, so changes inside a list
				// surface as CHILD_DIFF in GetDiffType rather than here.
				hashBuilder.Append(tagList.UID);
				if (recursive)
					tagList.GenerateDiffHash(recursive);
			}
			DiffHash = DiffHelper.InitHash(hashBuilder);
		}

		public string UID { get; private set; }

		public bool IsDiff { get; private set; }

		public virtual API.Enums.DiffType GetDiffType()
		{
			_logger.Trace("GetDiffType::");
			// Without a compare object the collection reports DIFFERENT, the same as a detected
			// difference.
			if (IsDiff || !HasCompareObject())
				return API.Enums.DiffType.DIFFERENT;

			// Reaching this point means this level matched, so any list not reporting SAME makes
			// the result CHILD_DIFF.
			foreach (ITagList tagList in tagLists.Values)
			{
				if (tagList.GetDiffType() != API.Enums.DiffType.SAME)
				{
					return API.Enums.DiffType.CHILD_DIFF;
				}
			}

			return API.Enums.DiffType.SAME;
		}

		public virtual IDiff CompareObject => compareObject;

		public bool HasCompareObject()
		{
			_logger.Trace("HasCompareObject::");
			return (compareObject != null);
		}

		public void ClearCompareObject()
		{
			_logger.Trace("ClearCompareObject::");
			compareObject = null;

			// Clearing reaches every list so that none keeps a stale pairing.
			foreach (ITagList tagList in tagLists.Values)
			{
				tagList.ClearCompareObject();
			}
		}

	}
}
