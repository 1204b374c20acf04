/*
 * Lets scripts work on resources through the ALM support held by the shared AP_Global object:
 * checking resources in and out, reading and writing fields, reading folder hierarchies and
 * testing signatures. Many methods come in pairs. One form acts on whatever resource the support
 * object is currently set to. The other takes an id, calls StashState, moves to that entity, does
 * the work, then calls RecoverStash so the caller's current resource is put back. When _autoLog is
 * set, most methods write an "AL:" line through AP_Helper.LogData after the work is done.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
  public class ScriptResource
  {
    /// <summary>
    /// Set once by the constructor. Every member reaches the ALM support, the auto-log flag and the
    /// logger through it, so a null here only fails on the first method call.
    /// </summary>
    private AP_Global _AP_Global = null;

    public ScriptResource(AP_Global apGlobal)
    {
      _AP_Global = apGlobal;
    }

    public void CheckIn(string comment)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      // Check-in happens only when the resource is checked out, so calling this on a resource that
      // is not checked out does nothing. The log line is still written.
      if (resourceSys.IsCheckedOut())
        resourceSys.CheckIn(comment, true);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.CheckIn()");
    }

    public void CheckIn(string resourceId, string comment)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      // Saves the current position before AlmOtaSetup moves to resourceId. RecoverStash at the end
      // restores it. There is no try/finally, so an exception in between leaves the support set to
      // resourceId.
      resourceSys.StashState();
      resourceSys.AlmOtaSetup(resourceId);

      if (resourceSys.IsCheckedOut())
        resourceSys.CheckIn(comment, true);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.CheckIn()");

      resourceSys.RecoverStash();
    }

    public bool CheckOut(string comment)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      bool wasCheckedOut = false;
      // The result is whatever CheckOut reports through its out parameter. The local's initial
      // false is used only if CheckOut does not assign it.
      resourceSys.CheckOut(comment, true, out wasCheckedOut);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.CheckOut(comment) = {wasCheckedOut}");

      return wasCheckedOut;
    }

    public bool CheckOut(string resourceId, string comment)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      resourceSys.StashState();
      resourceSys.AlmOtaSetup(resourceId);

      bool wasCheckedOut = false;
      resourceSys.CheckOut(comment, true, out wasCheckedOut);

      // This logs the same text as the one-argument overload, so the log does not show which
      // resource was checked out.
      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.CheckOut(comment) = {wasCheckedOut}");

      resourceSys.RecoverStash();

      return wasCheckedOut;
    }

    public void ClearFieldReqd(string fldName, bool ignoreError = true)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;
      // Passes straight through with no logging. ignoreError defaults to true here and is
      // forwarded unchanged.
      resourceSys.ClearFieldReqd(fldName, ignoreError);
    }

    public void SetFieldReqd(string fldName, bool ignoreError = true)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;
      resourceSys.SetFieldReqd(fldName, ignoreError);
    }

    public string GetFieldValue(string fieldName)
    {
      string retVal = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetFieldValue(fieldName);
      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.GetFieldValue(\"" + fieldName + "\") = '" + retVal + "'");

      return retVal;
    }

    public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
    {
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetParentFolderFields(fieldNames);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetParentFolderFields(# of Fields: {fieldNames.Count}) = # of Folders: {retval.Count}");

      return retval;
    }

    public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(string resourceId, List<string> fieldNames)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;
      resourceSys.StashState();
      resourceSys.AlmOtaSetup(resourceId);

      var retval = resourceSys.GetParentFolderFields(fieldNames);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetParentFolderFields(# of Fields: {fieldNames.Count}) = # of Folders: {retval.Count}");

      resourceSys.RecoverStash();

      return retval;
    }

    public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
    {
      // depth defaults to 0 and is forwarded unchanged to the support call.
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetChildFolderFields(# of Fields: {fieldNames.Count}) = # of Resource Folders: {retval.Count}");

      return retval;
    }

    public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(string folderId, List<string> fieldNames, int depth = 0)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;
      resourceSys.StashState();
      // This uses the folder setup call instead of AlmOtaSetup, so folderId names a resource
      // folder, not a resource.
      resourceSys.AlmOtaResourceFolderSetup(folderId);

      // This reaches the same ResourceSystemEntitySupport property again rather than using
      // resourceSys. The stash and recover calls around it act on the object held in resourceSys.
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetChildFolderFields(# of Fields: {fieldNames.Count}) = # of Resource Folders: {retval.Count}");

      resourceSys.RecoverStash();

      return retval;
    }

    public Dictionary<string, Dictionary<string, string>> GetChildResourceFields(List<string> fieldNames, int depth = 0)
    {
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetChildResourceFields(fieldNames, depth);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetChildResourceFields(# of Fields: {fieldNames.Count}) = # of Resources: {retval.Count}");

      return retval;
    }

    public Dictionary<string, string> GetResourceFields(string resourceId, List<string> fieldNames)
    {
      // resourceId is parsed with Int32.Parse, so a non-numeric id throws a FormatException before
      // the support is called. For example, "42" becomes 42. No stash is needed because the id is
      // passed directly.
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetResourceFields(Int32.Parse(resourceId), fieldNames);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetResourceFields(# of Fields: {fieldNames.Count}) for Resource {resourceId}");

      return retval;
    }

    public Dictionary<string, string> GetResourceFieldsForVersion(string resourceId, string version, List<string> fieldNames)
    {
      // Both the resource id and the version go through Int32.Parse, so either one being
      // non-numeric throws before any lookup.
      var retval = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.GetResourceFieldsForVersion(Int32.Parse(resourceId), Int32.Parse(version), fieldNames);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.GetResourceFieldsForVersion(# of Fields: {fieldNames.Count}) for Resource {resourceId} / {version}");

      return retval;
    }

    public bool IsCheckedOut()
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      bool retVal = resourceSys.IsCheckedOut();

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.IsCheckedOut() = {retVal}");

      return retVal;

    }

    public bool IsCheckedOut(string resourceId)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      resourceSys.StashState();
      resourceSys.AlmOtaSetup(resourceId);

      bool retVal = resourceSys.IsCheckedOut();

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData($"AL:  Resource.IsCheckedOut() = {retVal}");

      resourceSys.RecoverStash();

      return retVal;
    }

    public void MoveToFolder(string resourceId, string folderId)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      resourceSys.MoveToFolder(resourceId, folderId);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.MoveToFolder(\"" + resourceId + "\", \"" + folderId + "\")");
    }

    public string ParseTokens(string data)
    {
      // Token parsing goes through the ruleset entity named "Resource" instead of the resource
      // support object.
      string retVal = _AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Resource").ParseTokens(data);
      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.ParseTokens(\"" + data + "\") = '" + retVal + "'");

      return retVal;
    }

    public bool SetFieldValue(string fieldName, string newValue, bool force = false)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      // force skips the FieldCanChange check. This overload neither posts nor logs, so the value
      // is only set on the current entity. The return value tells whether the write was attempted.
      if (force || resourceSys.FieldCanChange(fieldName, newValue))
      {
        resourceSys.SetFieldValue(fieldName, newValue);
        return true;
      }

      return false;
    }

    public bool SetFieldValue(string resourceId, string fieldName, string newValue, bool force = false)
    {
      bool wasStashed = false;

      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      // The comment token is resolved only under version control. Otherwise the unparsed token is
      // kept, but it is not used, because check-out and check-in run only under version control.
      bool usingVersionControl = resourceSys.IsVersionControl();
      string versionControlComment = "#ScriptVersionControlComment#";
      if (usingVersionControl)
        versionControlComment = resourceSys.RulesetContext.ParseTokens("#ScriptVersionControlComment#");

      // The stash is taken only when the current "Resource" id differs from resourceId as a
      // string, so "7" and "07" count as different. Only a stash taken here is recovered below.
      if (!resourceSys.GetEntityId("Resource").Equals(resourceId))
      {
        resourceSys.StashState();
        wasStashed = true;
      }

      // AlmOtaSetup runs even when resourceId already is the current resource.
      resourceSys.AlmOtaSetup(resourceId);

      if (force || resourceSys.FieldCanChange(fieldName, newValue))
      {
        bool checkedOut = false;
        if (usingVersionControl)
        {
          // checkedOut is filled by this call. It decides below whether this method also checks
          // the resource back in.
          resourceSys.CheckOut(versionControlComment, true, out checkedOut);

        }
        resourceSys.SetFieldValue(fieldName, newValue);
        // Post saves the new value before any check-in. This keeps the change inside the check-out
        // window.
        resourceSys.Post("Resource");

        // The check-in is done only when version control is on and CheckOut reported true through
        // checkedOut.
        if (usingVersionControl && checkedOut)
          resourceSys.CheckIn(versionControlComment, true);

        if (wasStashed)
          resourceSys.RecoverStash();

        return true;
      }
      else
      {
        // The refused path also restores the stash, so both exits leave the caller's position as
        // it was.
        if (wasStashed)
          resourceSys.RecoverStash();

        return false;
      }
    }

    public void UndoCheckOut()
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      // Unlike CheckIn, there is no IsCheckedOut guard. The call goes straight to the support with
      // true.
      resourceSys.UndoCheckOut(true);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.UndoCheckOut()");
    }

    public void UndoCheckOut(string resourceId)
    {
      IResourceSystemEntitySupport resourceSys = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport;

      resourceSys.StashState();
      resourceSys.AlmOtaSetup(resourceId);

      resourceSys.UndoCheckOut(true);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.UndoCheckOut()");

      resourceSys.RecoverStash();
    }

    public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
    {
      // activeSigsOnly and ignoreMeanings are forwarded unchanged to HasSignature. ignoreMeanings
      // is passed as a single string.
      bool retVal = _AP_Global._ALMSystemSupport.ResourceSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

      if (_AP_Global._autoLog)
        _AP_Global.AP_Helper.LogData("AL:  Resource.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + retVal.ToString() + "'");

      return retVal;
    }
  }
}
