/*
 * Models a transition that fans out into parallel groups, driven by two comma-separated entity
 * fields: the pending groups and the applied groups. GetNewStateList offers one label per pending
 * group as reason + prefix + group + suffix, IsToStatus and Matches recognise such labels, and
 * DoStateTransition moves the chosen group from pending to applied. When no group is left pending
 * it performs the base transition to ToStatus and may clear the applied list. The attributes
 * round-trip through XML and feed the diff hash.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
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
	/// Instance of a Transition to another state
	/// </summary>
	[AnalyzeLogging]
	public class ParallelToState : ToState
	{
		#region constructors

		/// <summary>
		/// Passing through to base with a default editable
		/// </summary>
		/// <param name="rulesetEntity"></param>
		public ParallelToState(IRulesetEntity rulesetEntity) : base(rulesetEntity)
		{
			_logger.Trace($"<constructor>ParallelToState::rulesetEntity({rulesetEntity.LogParam()})");
			// ClearAppliedStatus defaults to true and Reason to empty, which makes labels fall
			// back to ToStatus.
			ClearAppliedStatus = true;
			Reason = "";
		}
		/// <summary>
		/// Passing through to base with specified default editable
		/// </summary>
		/// <param name="rulesetEntity"></param>
		/// <param name="toStateExecutableSupport"></param>
		public ParallelToState(IRulesetEntity rulesetEntity, IToStateExecutableSupport toStateExecutableSupport) : base(rulesetEntity, toStateExecutableSupport)
		{
			_logger.Trace($"<constructor>ParallelToState::rulesetEntity({rulesetEntity.LogParam()})  toStateExecutableSupport({toStateExecutableSupport.LogParam()})");
			ClearAppliedStatus = true;
			Reason = "";
		}

		#endregion constructors

		#region methods

		/// <summary>
		/// Element name written by DoSaveXML.
		/// </summary>
		public const string XMLRef = "parallelToState";

		public string Reason { get; set; }

		/// <summary>
		/// Empty means every pending group is offered; otherwise only the group equal to this
		/// value.
		/// </summary>
		public string LimitGroup { get; set; }

		/// <summary>
		/// When true, the applied field is emptied once the last pending group completes.
		/// </summary>
		public bool ClearAppliedStatus { get; set; }

		/// <summary>
		/// States that this particular instance can move to.
		/// For each group in the pending field allowed by the limit group
		/// Add a new state if not already there based on Reason and group
		/// </summary>
		/// <returns></returns>
		public override List<String> GetNewStateList()
		{
			_logger.Trace($"GetNewStateList::");
			string reason = Reason;
			if (reason.Length <= 0)
				reason = ToStatus;

			// Empty entries are dropped, so "A,,B," yields A and B; spaces are not trimmed, so "
			// B" stays distinct from "B".
			string[] parallelPending = RulesetEntity.GetFieldValue(StateMachine.ParallelPendingField).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			List<String> result = new List<string>();
			foreach (string item in parallelPending)
			{
				if (LimitGroup.Equals("") || item.Equals(LimitGroup))
				{
					// The Contains check drops repeated groups: with reason "Review" and a prefix
					// of "(" and suffix of ")", pending "A,B,A" for a member of both gives
					// "Review(A)" and "Review(B)".
					if (RulesetEntity.SystemEntitySupport.IsInGroup(item) && !result.Contains(reason + RulesetEntity.RulesetContext.ParallelGroupPrefix + item + RulesetEntity.RulesetContext.ParallelGroupSuffix))
					{
						result.Add(reason + RulesetEntity.RulesetContext.ParallelGroupPrefix + item + RulesetEntity.RulesetContext.ParallelGroupSuffix);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// checks the start of the string to match the reason and the allowable group
		/// </summary>
		/// <param name="selectedStatus"></param>
		/// <returns></returns>
		public override bool IsToStatus(string selectedStatus)
		{
			_logger.Trace($"IsToStatus::selectedStatus({selectedStatus.LogParam()})");
			string[] parallelPending = RulesetEntity.GetFieldValue(StateMachine.ParallelPendingField).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			// An empty Reason falls back to ToStatus, the same label GetNewStateList offers.
			string reason = Reason;
			if (reason.Length <= 0)
				reason = ToStatus;
			if (selectedStatus.StartsWith(reason + RulesetEntity.RulesetContext.ParallelGroupPrefix))
			{
				// The group name is taken from the text between the context's prefix and suffix.
				string grpName = selectedStatus.GetTextBetween(RulesetEntity.RulesetContext.ParallelGroupPrefix, RulesetEntity.RulesetContext.ParallelGroupSuffix);

				// Only the group's presence in pending is checked here, not LimitGroup or
				// IsInGroup; IsAllowed then decides.
				if (parallelPending.Contains(grpName))
				{
					return IsAllowed();
				}
			}
			return false;
		}

		/// <summary>
		/// Move a member of the list from pending to applied.
		/// If pending is empty, State is completed.
		/// </summary>
		/// <param name="selectedStatus"></param>
		/// <exception cref="System.InvalidOperationException">No Pending value to move to Applied value.</exception>
		internal override void DoStateTransition(string selectedStatus)
		{
			_logger.Trace($"DoStateTransition::selectedStatus({selectedStatus.LogParam()})");
			_logger.DebugFormat("DoStateTransition: selectedStatus({0})", selectedStatus);
			// Both lists are read before any change so the new values can be built and written
			// together.
			var appliedVal = RulesetEntity.GetFieldValue(StateMachine.ParallelAppliedField);
			string pending = RulesetEntity.GetFieldValue(StateMachine.ParallelPendingField);
			var grpName = selectedStatus.GetTextBetween(
						RulesetEntity.RulesetContext.ParallelGroupPrefix,
						RulesetEntity.RulesetContext.ParallelGroupSuffix);
			string[] parallelPendingArray = pending.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			StringBuilder newPending = new StringBuilder();
			bool done = false;
			var septag = "";
			foreach (string item in parallelPendingArray)
			{
				// Only the first matching entry moves: pending "A,B,A" with applied "" and group A
				// gives pending "B,A" and applied "A".
				if (item.Equals(grpName) && !done)
				{
					if (appliedVal.Length <= 0)
						appliedVal = grpName;
					else
						appliedVal = appliedVal + "," + grpName;
					done = true;
				}
				else
				{
					newPending.Append(septag + item);
					septag = ",";
				}
			}
			// A group not in pending throws before either field is written, so both lists stay
			// unchanged.
			if (!done)
			{
				var e = new InvalidOperationException("No Pending value to move to Applied value.");
				_logger.Error(e.Message,e);
				throw e;
			}
			_logger.DebugFormat("DoStateTransition : Set Pending({0}) Set Applied({1})", newPending.ToString(), appliedVal);
			RulesetEntity.SetFieldValue(StateMachine.ParallelPendingField, newPending.ToString());
			RulesetEntity.SetFieldValue(StateMachine.ParallelAppliedField, appliedVal);
			// Completion is reached only when no group is left pending; the base transition to
			// ToStatus runs before the applied list is cleared.
			if (newPending.Length == 0)
			{
				_logger.Debug("DoStateTransition: ParalledComplete");
				base.DoStateTransition(ToStatus);
				if (ClearAppliedStatus)
				{
					RulesetEntity.SetFieldValue(StateMachine.ParallelAppliedField, "");
				}
				// DoPostTransitionList is true only on the completing transition, false for each
				// intermediate one.
				DoPostTransitionList = true;
			}
			else
			{
				DoPostTransitionList = false;
			}
		}

		//determine whether a new state matches this ToState instance
		internal override bool Matches(string newState)
		{
			_logger.Trace($"Matches::newState({newState.LogParam()})");
			string reason = Reason;
			if (reason.Length <= 0)
				reason = ToStatus;
			// Any label with this reason before the prefix matches, whatever group follows it.
			if (newState.GetTextBefore(RulesetEntity.RulesetContext.ParallelGroupPrefix).Equals(reason))
				return true;
			return false;
		}

		#endregion methods

		#region persistance

		[ExcludeFromCodeCoverage]
		public override void DoLoadXML(System.Xml.Linq.XElement passEl)
		{
			_logger.Trace($"DoLoadXML::passEl({passEl.LogParam()})");
			IXmlLineInfo info = passEl;
			this.fileLine = $"{info.LineNumber} : {info.LinePosition}";
			this.ToStatus = passEl.GetAttributeString("toStatus");
			this.Reason = passEl.GetAttributeString("reason");
			this.LimitGroup = passEl.GetAttributeString("limitGroup");
			var resultStr = passEl.GetAttributeString("clearAppliedStatus");
			// A missing or empty attribute means true; otherwise bool.Parse accepts "true" or
			// "false" in any case and throws FormatException on anything else.
			if (resultStr.Length <= 0)
				this.ClearAppliedStatus = true;
			else
				this.ClearAppliedStatus = bool.Parse(resultStr);

			uid = DiffHelper.GetUIDFromXml(passEl, this);
			foreach (var passSel in passEl.Elements())
			{
				if (passSel.Name.LocalName == "comments")
				{
					// The first child node is read as text, and line feeds are widened to CR LF.
					Comments = (passSel.FirstNode as XText).Value.Replace("\n", "\r\n");
				}
			}
			// A new executable support is created and loaded from the same element, replacing the
			// previous one.
			this.toStateExecutableSupport = new ToStateExecutableSupport();
			this.toStateExecutableSupport.RulesetEntity = this.RulesetEntity;
			this.toStateExecutableSupport.DoLoadXML(passEl);
		}

		string fileLine;

		public string FileLine
		{
			get => fileLine;
			private set => fileLine = value;
		}

		[ExcludeFromCodeCoverage]
		public override void DoSaveXML(XmlWriter writer, bool excludeUID)
		{
			_logger.Trace($"DoSaveXML::writer({writer.LogParam()})  excludeUID({excludeUID.LogParam()})");
			writer.WriteStartElement(ParallelToState.XMLRef);
			writer.WriteAttributeString("toStatus", this.ToStatus);
			writer.WriteAttributeString("reason", this.Reason);
			writer.WriteAttributeString("limitGroup", this.LimitGroup);
			// bool.ToString writes "True" or "False", which bool.Parse reads back in DoLoadXML.
			writer.WriteAttributeString("clearAppliedStatus", this.ClearAppliedStatus.ToString());
			if (!excludeUID)
				writer.WriteAttributeString("uid", this.UID);
			
			
			// The executable support writes its content inside this element, before any comments.
			this.ToStateExecutableSupport.DoSaveXML(writer, excludeUID);

			// Comments are written only when non-empty, inside a CDATA section.
			if (Comments.Length > 0)
			{
				writer.WriteStartElement("comments");
				writer.WriteCData(Comments);
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
		}

		#endregion

		#region diffs

		public override void DoCompare(object passedCompare, bool recursive = true)
		{
			_logger.Trace($"DoCompare::passedCompare({passedCompare.LogParam()})  recursive({recursive.LogParam()})");
			// Comparison is left entirely to the base class.
			base.DoCompare(passedCompare,recursive);
		}


		public override void GenerateDiffHash(bool recursive)
		{
			_logger.Trace($"GenerateDiffHash::recursive({recursive.LogParam()})");
			StringBuilder hashbase = new StringBuilder();
			// Reason, LimitGroup and ClearAppliedStatus join the base attributes, so a change to
			// any of them alters the hash.
			hashbase.Append(ToStatus);
			hashbase.Append(Display);
			hashbase.Append(Comments);
			hashbase.Append(Reason);
			hashbase.Append(LimitGroup);
			hashbase.Append(ClearAppliedStatus);

			// The child's hash is regenerated only when recursive and is not appended to this
			// hash.
			if (recursive)
				this.ToStateExecutableSupport.GenerateDiffHash(recursive);

			DiffHash = DiffHelper.InitHash(hashbase);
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
