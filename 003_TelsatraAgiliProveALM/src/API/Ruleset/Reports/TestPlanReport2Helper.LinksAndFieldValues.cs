 /*
  * Builds text for a test plan report, either a description of the entity on the "linked by" side
  * of a link, or a named field of a test, design step, run or run step turned into a string. The
  * link description runs a fixed series of runtime type checks on the linked-by entity, and the
  * first one that matches picks both the label and the properties written out. Every field read
  * goes through the same field-to-string helper, reached through _TRO's test system entity
  * support.
  */
 using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
  internal partial class TestPlanReport2Helper
  {
    /// <summary>
    /// Retrieves the Link has a valid Linked By Entity (eg. for ReqBug-Requirements, TestBug-Test, etc.)
    /// </summary>
    /// <param name="otaLink">Ota Link</param>
    /// <returns>Returns valid Linked-By For String</returns>
    private string GetLinkedByInfo(Link otaLink)
    {
      // The checks run in this order and the first match wins, so order only matters if an entity
      // would pass more than one check. An entity that matches none of them yields an empty
      // string, not null.
      if (CheckReqBugLink(otaLink))
      {
        // Req <---> Defect Link
        Req entity = otaLink.LinkedByEntity as Req;
        return $"Linked by Req: {entity.ID}|{entity.Name}";
      }
      else if (CheckTestBugLink(otaLink))
      {
        // Test <--->  Defect Link
        Test entity = otaLink.LinkedByEntity as Test;
        return $"Linked by Test: {entity.ID}|{entity.Name}";
      }
      else if (CheckTestSetBugLink(otaLink))
      {
        // Test Set <--->  Defect Link
        TestSet entity = otaLink.LinkedByEntity as TestSet;
        return $"Linked by TestSet: {entity.ID}|{entity.Name}";
      }
      else if (CheckRunBugLink(otaLink))
      {
        // Run <--->  Defect Link
        Run entity = otaLink.LinkedByEntity as Run;
        return $"Linked by Run: {entity.ID}|{entity.Name}";
      }
      else if (CheckStepBugLink(otaLink))
      {
        // Run Step <--->  Defect Link
        Step entity = otaLink.LinkedByEntity as Step;
        // A run step is identified together with its parent run, so the output looks like "Linked
        // by Run Step: Run Id[5] Step Id[12] | name".
        return $"Linked by Run Step: Run Id[{entity.Run.ID}] Step Id[{entity.ID}] | {entity.Name}";
      }
      else if (CheckTestCyclBugLink(otaLink))
      {
        // Test Instance <--->  Defect Link
        TSTest entity = otaLink.LinkedByEntity as TSTest;
        return $"Linked by Test Instance: {entity.ID}|{entity.Name}";
      }
      else if (CheckBugBugLink(otaLink))
      {
        // Defect <--->  Defect Link
        Bug entity = otaLink.LinkedByEntity as Bug;
        // Defects print Summary where the other entity types print Name.
        return $"Linked by Defect: {entity.ID}|{entity.Summary}";
      }
      else
        return "";
    }

    /// <summary>
    /// Each of these checks looks only at the runtime type of LinkedByEntity. Despite the names,
    /// nothing here checks what sits on the other end of the link.
    /// </summary>
    internal static bool CheckReqBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is Req;
    }

    internal static bool CheckBugBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is Bug;
    }
    internal static bool CheckRunBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is Run;
    }
    internal static bool CheckStepBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is Step;
    }
    internal static bool CheckTestBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is Test;
    }
    internal static bool CheckTestCyclBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is TSTest;
    }
    internal static bool CheckTestSetBugLink(Link otaLink)
    {
      return otaLink.LinkedByEntity is TestSet;
    }
    /// <summary>
    /// The four GetFieldValue overloads are identical apart from the entity type they read from.
    /// </summary>
    private string GetFieldValue(IALMSchemaField schemaField, Test otaTest)
    {
      // The value is fetched through the entity's indexer by its ALM field name. Typing it as
      // dynamic lets whatever value type comes back be passed straight to the helper, along with
      // the schema field.
      dynamic fldVal = otaTest[schemaField.ALMFldName];
      return ((IALMSystemEntitySupport)_TRO.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(fldVal, schemaField);
    }
    private string GetFieldValue(IALMSchemaField schemaField, DesignStep otaDesStep)
    {
      dynamic fldVal = otaDesStep[schemaField.ALMFldName];
      return ((IALMSystemEntitySupport)_TRO.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(fldVal, schemaField);
    }
    private string GetFieldValue(IALMSchemaField schemaField, Run otaRun)
    {
      dynamic fldVal = otaRun[schemaField.ALMFldName];
      return ((IALMSystemEntitySupport)_TRO.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(fldVal, schemaField);
    }
    private string GetFieldValue(IALMSchemaField schemaField, Step otaStep)
    {
      dynamic fldVal = otaStep[schemaField.ALMFldName];
      return ((IALMSystemEntitySupport)_TRO.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(fldVal, schemaField);
    }
  }
}
