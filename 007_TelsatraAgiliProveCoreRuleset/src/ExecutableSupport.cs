using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Telsatra.AgiliProve.Core.Ruleset
{
  /// <summary>
  /// The execution support contains those parts that behave the same between a pass and a flow.
  /// </summary>
  [AnalyzeLogging]
  public class ExecutableSupport : IExecutableSupport, IPersist, IDiff
  {
    #region LogAttribute

    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

    #endregion
    #region IRulesetEntity Members

    public IRulesetEntity RulesetEntity { get; set; }

    #endregion //IRulesetEntity Members
    #region IUnique Members

    public string Name { get; set; }

    #endregion
    #region ILabel Members

    public string UserLabel { get; set; }

    #endregion

    #region Flags

    /// <summary>
    /// Should we run the rules
    /// </summary>
    public bool DoRules { get; set; } = true;

    /// <summary>
    /// Should we run the verifications
    /// </summary>
    public bool DoVerifications { get; set; } = true;

    /// <summary>
    /// Should we run the consequences
    /// </summary>
    public bool DoConsequences { get; set; } = true;
    #endregion

    #region Constructors

    /// <summary>
    /// For instantiating a new empty Executable
    /// (rule, verification, consequence)
    /// </summary>
    /// <param name="name">A Unique string identifier for this pass</param>
    public ExecutableSupport(string name, IRulesetEntity rulesetEntity)
    {
      _logger.Trace("<constructor>ExecutableSupport::name(" + name.LogParam() + ")  rulesetEntity(" + rulesetEntity.LogParam() + ")");
      Name = name;

      RulesetEntity = rulesetEntity;

      // Every new instance gets its own UID. Two objects built apart will not compare until the
      // UID is loaded from the same XML.
      UID = DiffHelper.NewUID();
    }

    #endregion

    #region Rule Methods

    /// <summary>
    /// Will check all rules and look for a passed rule
    /// </summary>
    /// <param name="defaultValue">The value to return if no rule has passed</param>
    /// <returns></returns>
    public bool CheckRules(bool defaultValue)
    {
      _logger.Trace("CheckRules::defaultValue(" + defaultValue.LogParam() + ")");
      // Rules are checked in list order, and the first rule that passes decides the result by its
      // Allow value. With no rules, or none passing, the default is returned.
      foreach (IRule rule in Rules)
      {
        if (rule.CheckPass()) return rule.Allow;
      }
      return defaultValue;
    }

    #endregion //Rule Methods
    #region ISaveLoadXML Members
    public List<IRule> Rules { get; set; } = new List<IRule>();
    public List<IVerification> Verifications { get; set; } = new List<IVerification>();
    public List<IConsequence> Consequences { get; set; } = new List<IConsequence>();
    private string fileLine;

    /// <summary>
    /// Execute the verifications in order
    /// </summary>
    public void ExecuteVerifications()
    {
      _logger.Trace("ExecuteVerifications::");
      foreach (IVerification verification in Verifications)
      {
        verification.DoVerification();
      }
    }

    /// <summary>
    /// Run the consequences
    /// </summary>
    public void ExecuteConsequences()
    {
      _logger.Trace("ExecuteConsequences::");
      ConsequenceUtil.RunCsqs(Consequences);
    }

    /// <summary>
    ///  Run a pass: the verifications and consequences.
    /// </summary>
    public void Execute()
    {
      _logger.Trace("Execute::");

      //Run the verifications
      ExecuteVerifications();

      //Run the consequences
      ExecuteConsequences();
    }

    /// <summary>
    /// Clear a pass: the rules, verifications and consequences.
    /// </summary>
    public void Clear()
    {
      _logger.Trace("Clear::");
      Rules.Clear();
      Verifications.Clear();
      Consequences.Clear();
    }

    [ExcludeFromCodeCoverage]
    public void DoLoadXML(XElement passEl)
    {
      _logger.Trace("DoLoadXML::passEl(" + passEl.LogParam() + ")");

      IXmlLineInfo file = passEl;
      // The line and position are kept as "line : position" text so errors can point back to the
      // source. Both are 0 when the XML was loaded without line info.
      fileLine = string.Format("{0} : {1}", file.LineNumber, file.LinePosition);

      UserLabel = passEl.GetAttributeString("userLabel");

      // The UID from the XML replaces the one made in the constructor, so compares between loaded
      // rule sets can match by UID.
      UID = DiffHelper.GetUIDFromXml(passEl, this);

      // Child elements with other names are ignored. Repeated sections add to the same lists,
      // because nothing is cleared before loading.
      foreach (XElement current in passEl.Elements())
      {
        switch (current.Name.LocalName)
        {
          case "rules":
            PersistHelper.LoadRules(current, Rules, RulesetEntity);
            break;
          case "verifications":
            PersistHelper.LoadVerifications(current, Verifications, RulesetEntity);
            break;
          case "consequences":
            PersistHelper.LoadConsequences(current, Consequences, RulesetEntity);
            break;
        }
      }
    }

    public string FileLine { get { return fileLine; } private set { fileLine = value; } }

    /// <summary>
    /// Save this pass to the XML.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void DoSaveXML(XmlWriter writer, bool excludeUID)
    {
      _logger.Trace("DoSaveXML::writer(" + writer.LogParam() + ")  excludeUID(" + excludeUID.LogParam() + ")");
      writer.WriteAttributeString("userLabel", UserLabel);

      // With excludeUID, the uid attribute is left out, so loading again gives new UIDs from the
      // constructor unless GetUIDFromXml finds one some other way.
      if (!excludeUID) writer.WriteAttributeString("uid", UID);
      //Save the rules.
      if (Rules.Count > 0) PersistHelper.SaveRules(writer, Rules, excludeUID);
      //Save the verifications
      if (Verifications.Count > 0) PersistHelper.SaveVerifications(writer, Verifications, excludeUID);
      //Save the consequences
      if (Consequences.Count > 0) PersistHelper.SaveConsequences(writer, Consequences, excludeUID, "consequences");
   }

    #endregion //ISaveLoadXML Members

    #region IDiff Members

    ExecutableSupport compareObject;

    /// <summary>
    /// Compare with another ExecutableSupport(Pass or Flow)
    /// </summary>
    /// <param name="passedCompare">What to compare against</param>
    /// <param name="recursive">Should we also check our children for differences</param>
    public void DoCompare(object passedCompare, bool recursive = true)
    {
      _logger.Trace("DoCompare::passedCompare(" + passedCompare.LogParam() + ")  recursive(" + recursive.LogParam() + ")");

      // A null argument reuses the object from the last compare, so a repeat call needs no new
      // argument. With no earlier compare it marks this side as different and returns.
      if (passedCompare == null)
      {
        if (compareObject != null)
          passedCompare = compareObject;
        else
        {
          IsDiff = true;
          return;
        }
      }

      if (passedCompare is ExecutableSupport)
      {
        IsDiff = true;

        ExecutableSupport comp = (ExecutableSupport)passedCompare;
        // The compare object is stored before the UID check, so it stays set even when the check
        // throws.
        compareObject = comp;
        if (!comp.UID.Equals(UID))
          throw new CantCompareRulesetsException("UID's of ExecutableSupport's don't match");

        // Only this side's hash decides IsDiff here, and the hash does not change IsDiff on the
        // other side unless they differ. Both hashes must come from GenerateDiffHash before this,
        // or a null DiffHash throws.
        if (!comp.DiffHash.Equals(DiffHash))
        {
          IsDiff = true;
          comp.IsDiff = true;
        }
        else
          IsDiff = false;

        // Only children on this side are looked up by UID in the other side. A child that exists
        // only on the other side is not seen here.
        if (recursive)
        {
          //Compare the rules
          foreach (IRule rule in Rules)
          {
            IRule compRule = comp.Rules.FirstOrDefault(m => m.UID.Equals(rule.UID));
            if (compRule != null)
              rule.DoCompare(compRule, recursive);
            else
              IsDiff = true;
          }

          //Compare the verifications
          foreach (IVerification verification in Verifications)
          {
            IVerification compVerify = comp.Verifications.FirstOrDefault(m => m.UID.Equals(verification.UID));
            if (compVerify != null)
              verification.DoCompare(compVerify, recursive);
            else
              IsDiff = true;
          }

          //Compare the consequences
          foreach (IConsequence consequence in Consequences)
          {
            IConsequence compCons = comp.Consequences.FirstOrDefault(m => m.UID.Equals(consequence.UID));
            if (compCons != null)
              consequence.DoCompare(compCons, recursive);
            else
              IsDiff = true;
          }
        }
      }
      else
        throw new CantCompareRulesetsException("Trying to compare ExecutableSupport to non-ExecutableSupport");
    }

    /// <summary>
    /// Taken from the xml when loaded, otherwise a new one is generated on construction
    /// </summary>
    public string UID { get; private set; }

    /// <summary>
    /// When we are comparing ExecutableSupports we give them hashes so we do not have to check all the values
    /// </summary>
    public string DiffHash { get; private set; }

    /// <summary>
    /// Generate the hash for this ExecutableSupport object
    /// </summary>
    /// <param name="recursive">Also create a hash for all children</param>
    public void GenerateDiffHash(bool recursive)
    {
      _logger.Trace("GenerateDiffHash::recursive(" + recursive.LogParam() + ")");
      StringBuilder builder = new StringBuilder();

      // Name and UserLabel are joined with nothing between them, so "ab" + "c" gives the same text
      // as "a" + "bc".
      builder.Append(Name);
      builder.Append(UserLabel);

      // Only the UIDs of the children go into this hash, not their contents. A change inside a
      // child shows up through the child's own hash in the recursive compare, not here. The order
      // of the lists also changes the hash.
      foreach (IRule rule in Rules)
      {
        builder.Append(rule.UID);
        if (recursive) rule.GenerateDiffHash(recursive);
      }

      foreach (IConsequence cons in Consequences)
      {
        builder.Append(cons.UID);
        if (recursive) cons.GenerateDiffHash(recursive);
      }

      foreach (IVerification verify in Verifications)
      {
        builder.Append(verify.UID);
        if (recursive) verify.GenerateDiffHash(recursive);
      }

      // The text is built in the order rules, consequences, verifications. Keep this order stable
      // or hashes made by older runs will not match.
      DiffHash = DiffHelper.InitHash(builder);
    }

    /// <summary>
    /// Does this object have differences
    /// </summary>
    public bool IsDiff { get; private set; }

    /// <summary>
    /// This determines what type of difference this is
    /// </summary>
    /// <returns>The Type of Difference</returns>
    public virtual DiffType GetDiffType()
    {
      _logger.Trace("GetDiffType::");
      // No compare object counts as Different, so calling this before DoCompare never returns
      // None.
      if (IsDiff || !HasCompareObject())
        return DiffType.DIFFERENT;

      foreach (IRule rule in Rules)
      {
        // Child or None is found again by UID lookup against the stored compare object. A missing
        // match or any child whose type is not None makes this Child, and the first such child
        // ends the search.
        if (compareObject.Rules.FirstOrDefault(m => m.UID.Equals(rule.UID)) != null)
        {
          if (rule.GetDiffType() == DiffType.SAME)
            continue;
          return DiffType.CHILD_DIFF;
        }
        else
        {
          return DiffType.CHILD_DIFF;
        }
      }

      foreach (IVerification verification in Verifications)
      {
        if (compareObject.Verifications.FirstOrDefault(m => m.UID.Equals(verification.UID)) != null)
        {
          if (verification.GetDiffType() == DiffType.SAME)
            continue;
          return DiffType.CHILD_DIFF;
        }
        else
        {
          return DiffType.CHILD_DIFF;
        }
      }

      foreach (IConsequence consequence in Consequences)
      {
        if (compareObject.Consequences.FirstOrDefault(m => m.UID.Equals(consequence.UID)) != null)
        {
          if (consequence.GetDiffType() == DiffType.SAME)
            continue;
          return DiffType.CHILD_DIFF;
        }
        else
        {
          return DiffType.CHILD_DIFF;
        }
      }

      return DiffType.SAME;
    }

    /// <summary>
    /// The thing we were compared to (so we don't have to do the compare again)
    /// </summary>
    public virtual IDiff CompareObject
    {
      get
      {
        return compareObject;
      }
    }

    /// <summary>
    /// Does this thing have a compare object?
    /// </summary>
    /// <returns>if it has a compare object</returns>
    public bool HasCompareObject()
    {
      _logger.Trace("HasCompareObject::");
      return compareObject != null;
    }

    /// <summary>
    /// Clear the compareObject
    /// </summary>
    public void ClearCompareObject()
    {
      _logger.Trace("ClearCompareObject::");
      // The children are cleared too, so a later GetDiffType on a child cannot use a stale compare
      // from a compare that was dropped.
      compareObject = null;
      //Clear all the children
      foreach (IRule rule in Rules)
      {
        rule.ClearCompareObject();
      }
      foreach (IConsequence cons in Consequences)
      {
        cons.ClearCompareObject();
      }
      foreach (IVerification verify in Verifications)
      {
        verify.ClearCompareObject();
      }
    }

    #endregion
  }
}
