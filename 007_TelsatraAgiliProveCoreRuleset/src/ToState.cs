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
	/// A possible new state for a state machine, with rules that must be followed before transitioning
	/// </summary>
	[AnalyzeLogging()]
	public class ToState : IToState, IStateNameListener
	{
		/// <summary>
		/// The XML string to use for the name of this object in XML format
		/// </summary>
		public const string XMLRef = "toState";

		/// <exclude />
		private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		/// <summary>
		/// The set of fields that can have rules executed or verifications performed upon
		/// </summary>
		private IRulesetEntity rulesetEntity = default;

		protected bool DoPostTransitionList = false;

		private string fileLine = default;
		protected ToState compareObject = default;

		/// <summary>
		/// Gets the aggregating StateMachine of this object. this is the aggregating Type not the System.Type
		/// </summary>
		/// <returns>
		/// StateMachine that aggregates and subscribes to the changes on this aggregatee.
		/// </returns>
		public IStateMachine StateMachine { get; set; }

		/// <summary>
		/// Handles executables and rules that are part of it
		/// </summary>
		protected IToStateExecutableSupport toStateExecutableSupport = new ToStateExecutableSupport();

		/// <summary>
		/// Unique identifier for object (to identify updated ToState objects properly)
		/// </summary>
		protected string uid = "";

		/// <exclude />
		public ToState(IRulesetEntity rulesetEntity)
		{
			_logger.Trace("<constructor>ToState::rulesetEntity(" + Log4NetExtensions.LogParam(rulesetEntity) + ")");
			this.rulesetEntity = rulesetEntity;
			Comments = "";
			// Registering here means that a rename or removal of the state on the entity updates
			// ToStatus through stateRename and stateRemove.
			rulesetEntity.AddStateNameListener(this);
			uid = DiffHelper.NewUID();
		}

		/// <exclude />
		public ToState(IRulesetEntity rulesetEntity, IToStateExecutableSupport toStateExecutableSupport)
		{
			_logger.Trace("<constructor>ToState::rulesetEntity(" + Log4NetExtensions.LogParam(rulesetEntity) + ")  toStateExecutableSupport(" + Log4NetExtensions.LogParam(toStateExecutableSupport) + ")");
			this.rulesetEntity = rulesetEntity;
			Comments = "";
			rulesetEntity.AddStateNameListener(this);
			this.toStateExecutableSupport = toStateExecutableSupport;
			uid = DiffHelper.NewUID();
		}

		public IRulesetEntity RulesetEntity { get { return rulesetEntity; } }
		public string ToStatus { get; set; }

		public string Display { get; set; }

		public string Comments { get; set; }

		/// <summary>
		/// Support for executables (and rules connected to it)
		/// </summary>
		public IToStateExecutableSupport ToStateExecutableSupport { get { return (toStateExecutableSupport); } }

		/// <summary>
		/// Checks if this are available according to the rules
		/// </summary>
		/// <returns>bool of whether or not this ToState object qualifies to be changed to</returns>
		public bool IsAllowed()
		{
			_logger.Trace("IsAllowed::");
			return ToStateExecutableSupport.CheckRules(false);
		}

		/// <summary>
		/// Returns true if the toStatus matches the display or status text
		/// </summary>
		/// <param name="toStatus">string of the status to match against the display or status text</param>
		/// <returns>bool of whether the toStatus matches the display or status text</returns>
		public virtual bool IsToStatus(string toStatus)
		{
			_logger.Trace("IsToStatus::toStatus(" + Log4NetExtensions.LogParam(toStatus) + ")");
			// A non-empty Display takes over as the name of the state; ToStatus is matched only
			// when Display is empty. Even with a matching name the result is false when the rules
			// disallow the transition.
			return ((Display.Length > 0 && Display.Equals(toStatus) || Display.Length <= 0 && ToStatus.Equals(toStatus)) && (IsAllowed()));
		}


		/// <summary>
		/// Gets the new states based on this to state
		/// </summary>
		/// <returns>returns a string list of new states</returns>
		public virtual List<string> GetNewStateList()
		{
			_logger.Trace("GetNewStateList::");
			List<string> result = new List<string>();
			if (Display.Length < 1)
				result.Add(ToStatus);
			else
				result.Add(Display);

			return (result);
		}

		/// <summary>
		/// Updates the field for the state based on the new state
		/// </summary>
		/// <param name="newState">The new state for the field</param>
		internal virtual void DoStateTransition(string newState)
		{
			_logger.Trace("DoStateTransition::newState(" + Log4NetExtensions.LogParam(newState) + ")");
			_logger.DebugFormat("DoStateTransition: selectedStatus({0})", newState);
			// The status field is always set to ToStatus, never to the display text passed in.
			// newState is only logged.
			rulesetEntity.SetFieldValue(StateMachine.StatusField, ToStatus);
		}

		/// <summary>
		/// Checks if this StateTransition results in the newState
		/// </summary>
		/// <param name="newState"></param>
		/// <returns></returns>
		internal virtual bool Matches(string newState)
		{
			_logger.Trace("Matches::newState(" + Log4NetExtensions.LogParam(newState) + ")");
			if (Display.Length > 0)
				return Display.Equals(newState);
			else
				return ToStatus.Equals(newState);
		}

		/// <summary>
		/// Executes the state transition based on the passed new state
		/// </summary>
		/// <param name="selectedStatus">new state that will be transitioned to execute the state transition</param>
		public void RunStateMachine(string selectedStatus)
		{
			_logger.Trace("RunStateMachine::selectedStatus(" + Log4NetExtensions.LogParam(selectedStatus) + ")");
			_logger.DebugFormat("RunStateMachine : selectedStatus({0})", selectedStatus);
			// The flag is reset on every run, so the PostCommit step sees false unless something
			// sets it during this run.
			DoPostTransitionList = false;
			// Order: pre-commit consequences, then the status field change, then a post of the
			// entity, then commit consequences, then post-commit consequences. The entity is
			// posted a second time so that changes made by the later consequences are saved too.
			ToStateExecutableSupport.DoConsequences_PreCommit();
			DoStateTransition(selectedStatus);
			_logger.DebugFormat("RunStateMachine : Doing Post  rulesetEntityName({0})", rulesetEntity.Name);
			rulesetEntity.SystemEntitySupport.Post(rulesetEntity.Name);
			_logger.DebugFormat("RunStateMachine : Doing Commit ({0})", "");
			ToStateExecutableSupport.DoConsequences_Commit();
			_logger.DebugFormat("RunStateMachine : Doing PostCommit ({0})", DoPostTransitionList);
			ToStateExecutableSupport.DoConsequences_PostCommit(DoPostTransitionList);
			_logger.DebugFormat("RunStateMachine : Doing Post  rulesetEntityName({0})", rulesetEntity.Name);
			rulesetEntity.SystemEntitySupport.Post(rulesetEntity.Name);
		}

		/// <exclude />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void DoLoadXML(XElement passEl)
		{
			_logger.Trace("DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");
			IXmlLineInfo xmlLineInfo = passEl;
			this.FileLine = $"{xmlLineInfo.LineNumber} : {xmlLineInfo.LinePosition}";

			ToStatus = passEl.GetAttributeString("toStatus");
			Display = passEl.GetAttributeString("display");

			uid = DiffHelper.GetUIDFromXml(passEl, this);

			foreach (XElement subEl in passEl.Elements())
			{
				if (subEl.Name.LocalName == "comments")
				{
					// This throws when the comments element is empty or starts with something
					// other than text. Newlines are turned back into CRLF, since the XML reader
					// returns bare LF.
					Comments = (subEl.FirstNode as XText).Value.Replace("\n", "\r\n");
				}
			}

			// The executable support is always replaced when loading, which discards any instance
			// given to the constructor.
			toStateExecutableSupport = new ToStateExecutableSupport();
			toStateExecutableSupport.RulesetEntity = rulesetEntity;
			toStateExecutableSupport.DoLoadXML(passEl);
		}

		public string FileLine { get { return fileLine; } private set { fileLine = value; } }

		/// <exclude />
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void DoSaveXML(XmlWriter writer, bool excludeUID)
		{
			_logger.Trace("DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");

			writer.WriteStartElement(XMLRef);
			// Display is always written, even when empty. Comments are written only when
			// non-empty, as CDATA so that markup characters are kept.
			writer.WriteAttributeString("toStatus", ToStatus);
			writer.WriteAttributeString("display", Display);

			if (!excludeUID)
				writer.WriteAttributeString("uid", UID);

			if (Comments.Length > 0)
			{
				writer.WriteStartElement("comments");
				writer.WriteCData(Comments);
				writer.WriteEndElement();
			}

			ToStateExecutableSupport.DoSaveXML(writer, excludeUID);

			writer.WriteEndElement();
		}

		/// <exclude />
		public virtual void DoCompare(object passedCompare, bool recursive = true)
		{
			_logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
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

			if (passedCompare is ToState)
			{
				IsDiff = true;
				ToState compare = (ToState)passedCompare;
				compareObject = compare;

				// A matching UID is required, so only two versions of the same transition can be
				// compared. The IsDiff set above stays true if this throws.
				if (!compare.UID.Equals(UID))
				{
					throw new CantCompareRulesetsException("UID's of ToState's don't match");
				}
				else if (!compare.DiffHash.Equals(DiffHash))
				{
					IsDiff = true;
					compare.IsDiff = true;
				}
				else
				{
					IsDiff = false;
				}

				// The executable support is always compared, even when the hashes match. A
				// difference there overrides the earlier IsDiff = false.
				ToStateExecutableSupport.DoCompare(compare.ToStateExecutableSupport, recursive);
				if(ToStateExecutableSupport.IsDiff)
				{
					IsDiff = true;
					return;
				}
			}
			else
			{
				throw new CantCompareRulesetsException("Trying to compare ToState to non-ToState object");
			}
		}

		public string UID => uid;

		public string DiffHash { get; protected set; }

		public virtual void GenerateDiffHash(bool recursive)
		{
			_logger.Trace("GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
			StringBuilder hashBuilder = new StringBuilder();
			// The fields are joined with no separator, so different splits such as "ab"+"c" and
			// "a"+"bc" give the same hash input.
			hashBuilder.Append(ToStatus);
			hashBuilder.Append(Display);
			hashBuilder.Append(Comments);

			// Rules, verifications, consequences and post-consequences add only their UIDs, in
			// list order. Reordering them changes the hash, but editing inside one does not.
			foreach (IRule rule in toStateExecutableSupport.Rules)
			{
				hashBuilder.Append(rule.UID);
			}

			foreach (IVerification verification in toStateExecutableSupport.Verifications)
			{
				hashBuilder.Append(verification.UID);
			}

			foreach (IConsequence consequence in toStateExecutableSupport.Consequences)
			{
				hashBuilder.Append(consequence.UID);
			}
			foreach (IConsequence consequence in toStateExecutableSupport.PostConsequences)
			{
				hashBuilder.Append(consequence.UID);
			}
			if (recursive)
				ToStateExecutableSupport.GenerateDiffHash(recursive);

			DiffHash = DiffHelper.InitHash(hashBuilder);
		}

		public bool IsDiff { get; protected set; }

		public virtual API.Enums.DiffType GetDiffType()
		{
			_logger.Trace("GetDiffType::");
			if (IsDiff || !HasCompareObject())
				return API.Enums.DiffType.DIFFERENT;

			if (toStateExecutableSupport.GetDiffType() != API.Enums.DiffType.SAME)
				return API.Enums.DiffType.CHILD_DIFF;


			return API.Enums.DiffType.SAME;
		}

		public virtual IDiff CompareObject => compareObject;

		public virtual bool HasCompareObject()
		{
			_logger.Trace("HasCompareObject::");
			return (compareObject != null);
		}

		public virtual void ClearCompareObject()
		{
			_logger.Trace("ClearCompareObject::");
			compareObject = null;

			ToStateExecutableSupport.ClearCompareObject();
		}

		public void stateRename(string origStateName, string newStateName)
		{
			_logger.Trace("stateRename::origStateName(" + Log4NetExtensions.LogParam(origStateName) + ")  newStateName(" + Log4NetExtensions.LogParam(newStateName) + ")");
			// Only ToStatus follows a rename; Display keeps its old text.
			if (ToStatus.Equals(origStateName))
				ToStatus = newStateName;
		}

		public void stateRemove(string stateName)
		{
			_logger.Trace("stateRemove::stateName(" + Log4NetExtensions.LogParam(stateName) + ")");
			if (ToStatus.Equals(stateName))
				ToStatus = "";
		}

	}
}
