/*
 * Adds version control, locking and tree-walking support to a requirement wrapper over the OTA
 * client connection held in _almHelper. Check-out, check-in and undo-check-out run only when
 * version control is enabled for the project, and they use IsCheckedOut and GetCheckedOutByUser to
 * skip work that is already done. Lock calls go straight to the wrapped otaReq, and hard locks are
 * rejected. StashState and RecoverStash save and restore the current otaReq and isNewReq pair. Two
 * private recursive helpers collect field values for a requirement's descendants or its chain of
 * ancestors into one dictionary keyed by requirement ID.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");
            // Both checks run before the query, so a missing or closed connection fails with a
            // clear message. Any failure of the filter itself comes from GetReqTreeChildrenFilter
            // and reaches the caller.
            if (_almHelper.otaTDConn == null)
            {
                throw new InvalidOperationException("No TDConnection for Service");
            }
            if (!_almHelper.otaTDConn.Connected)
            {
                throw new InvalidOperationException("Not connected to a project");
            }

            List<IReqTreeItem> children = GetReqTreeChildrenFilter(0, filter);
        }

        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");

            return _almHelper.IsVersionControlEnabled();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    // Any failure reading the field, such as a null value, is caught below and
                    // logged as a warning, and the method then returns false.
                    string status = GetFieldValue("RQ_VC_STATUS");
                    // The comparison ignores case, so a status of "Checked_Out" also counts as
                    // checked out.
                    return status.ToLower().Equals("checked_out");
                }
                catch (Exception e) { _logger.Warn(e.Message); }
            }
            return false;
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");

            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    string user = GetFieldValue("RQ_VC_CHECKOUT_USER_NAME");
                    return user;
                }
                catch (Exception e) { _logger.Warn(e.Message); }
            }
            // The empty string stands for "nobody" both when version control is off and when the
            // field could not be read.
            return "";
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");
            // A requirement that has not been created on the server has nothing to check out, so
            // checkOutPerformed stays false.
            if (isNewReq)
            {
                checkOutPerformed = false;
                return;
            }

            VersionControl verCtrl = null;
            checkOutPerformed = false;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    // This early return also leaves checkOutPerformed false, so the caller can
                    // tell that it should not check the requirement in or undo the check-out
                    // afterwards. If another user holds the check-out, the code goes on to
                    // verCtrl.CheckOut.
                    if (allowAlreadyCheckedOut && IsCheckedOut() && GetCheckedOutByUser().Equals(_almHelper.UserId, StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Info("Req is already checked out by current user.");
                        return;
                    }
                    verCtrl = GetReqVerCtrl();
                    verCtrl.CheckOut(comment);
                    checkOutPerformed = true;
                }
                catch (Exception e) { _logger.Warn(e.Message); throw; }
            }
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            VersionControl verCtrl = null;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    if (allowAlreadyCheckedIn && !IsCheckedOut())
                    {
                        _logger.Info("Req is already checked in.");
                        return;
                    }
                    //--- must post pending changes to req before check in
                    verCtrl = GetReqVerCtrl();
                    // Pending field edits are posted first, so the checked-in version includes
                    // them.
                    otaReq.Post();
                    verCtrl.CheckIn(comment);
                }
                catch (Exception e) { _logger.Warn(e.Message); throw; }
            }
            else
            {
                // Without version control, checking in is just saving pending changes.
                otaReq.Post();
            }
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            VersionControl verCtrl = null;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    // With allowAlreadyCheckedIn false, the undo is attempted even when the
                    // requirement is not checked out, and any error from the server is logged and
                    // rethrown.
                    if (allowAlreadyCheckedIn && !IsCheckedOut())
                    {
                        _logger.Info("Req is already checked in.");
                        return;
                    }
                    verCtrl = GetReqVerCtrl();
                    verCtrl.UndoCheckout();
                }
                catch (Exception e) { _logger.Warn(e.Message); throw; }
            }
        }

        public bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            try
            {
                // Any exception, including one caused by a null otaReq, is treated as "not
                // locked".
                return otaReq.IsLocked;
            }
            catch
            {
                return false;
            }
        }

        public void LockObject()
        {
            _logger.Trace("LockObject::");
            try
            {
                if (otaReq == null)
                {
                    return;
                }
                // The debug line is written only when LockObject returns true.
                if (otaReq.LockObject())
                    _logger.Debug($"LockObject refreshed data ReqId({Id})");
            }
            catch (Exception e)
            {
                _logger.Error("LockObject threw an exception", e);
                throw;
            }
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            try
            {
                if (otaReq == null)
                {
                    return;
                }
                otaReq.UnLockObject();
            }
            catch (Exception e)
            {
                _logger.Error("LockObject threw an exception", e);
                throw;
            }
        }

        public void UnLockObject()
        {
            _logger.Trace("UnLockObject::");
            try
            {
                if (otaReq == null)
                {
                    return;
                }
                otaReq.UnLockObject();
            }
            catch (Exception e)
            {
                _logger.Error("UnLockObject threw an exception", e);
                throw;
            }
        }

        /// <summary>
        /// All three hard-lock members throw NotSupportedException without doing anything, so
        /// callers must not rely on them for requirements.
        /// </summary>
        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void StashState()
        {
            _logger.Trace("StashState::");
            // Only the otaReq reference and the new-requirement flag are saved. Edits made later
            // through that same object are not undone by RecoverStash.
            Stash_isNewReq = isNewReq;
            Stash_otaReq = otaReq;
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            // Without an earlier StashState, this restores whatever the stash fields currently
            // hold.
            isNewReq = Stash_isNewReq;
            otaReq = Stash_otaReq;
        }

        /// <summary>
        /// depth 0 collects only direct children, and depth n collects n more levels below them.
        /// Any negative depth is passed on unchanged, so the whole subtree is walked. For example,
        /// depth 1 from requirement 5 collects 5's children and their children. retVal.Add throws
        /// if an ID is already present.
        /// </summary>
        private void CollectChildFieldValues(Dictionary<string, Dictionary<string, string>> retVal, ReqFactory otaReqFactory, List<string> fieldNames, int reqId, int depth = 0)
        {
            _logger.Trace($"CollectChildFieldValues::retVal({retVal.LogParam()})  otaReqFactory({otaReqFactory.LogParam()})  fieldNames({fieldNames.LogParam()})  reqId({reqId.LogParam()})  depth({depth.LogParam()})");
            List oList = otaReqFactory.GetChildrenList(reqId);
            int oCount = oList.Count;
            // The index runs from 1 through Count inclusive, matching how oList is indexed here.
            for (int i = 1; i <= oCount; i++)
            {
                Req cOtaReq = (Req)oList[i];
                // Each child is refreshed so that the values read below come from the server, not
                // from a cached copy.
                cOtaReq.Refresh();
                Dictionary<string, string> vals = new Dictionary<string, string>();
                foreach (string FLDNAM in fieldNames)
                {
                    // Unlike the parent walk, a field that cannot be read is not caught here, and
                    // the whole collection fails.
                    vals.Add(FLDNAM, _almHelper.GetFieldStringRepresentation(cOtaReq[FLDNAM]));
                }
                retVal.Add(cOtaReq.ID.ToString(), vals);
                if (depth > 0)
                {
                    CollectChildFieldValues(retVal, otaReqFactory, fieldNames, cOtaReq.ID, depth - 1);
                }
                else
                {
                    if (depth < 0)
                    {
                        if (oList.Count != 0)
                        {
                            CollectChildFieldValues(retVal, otaReqFactory, fieldNames, cOtaReq.ID, depth);
                        }
                    }
                }
            }
        }

        private void CollectParentFieldValues(Dictionary<string, Dictionary<string, string>> retVal, ReqFactory otaReqFactory, List<string> fieldNames, int parentReqId)
        {
            _logger.Trace($"CollectParentFieldValues::retVal({retVal.LogParam()})  otaReqFactory({otaReqFactory.LogParam()})  fieldNames({fieldNames.LogParam()})  parentReqId({parentReqId.LogParam()})");
            // Each ancestor is refreshed before it is read, so the values come from the server.
            Req parentReq = otaReqFactory[parentReqId];
            parentReq.Refresh();

            Dictionary<string, string> vals = new Dictionary<string, string>();
            foreach (string FLDNAM in fieldNames)
            {
                try
                {
                    vals.Add(FLDNAM, _almHelper.GetFieldStringRepresentation(parentReq[FLDNAM]));
                }
                catch
                {
                    // A field that cannot be read on this requirement is recorded as an empty
                    // string, so every entry has the same keys.
                    vals.Add(FLDNAM, "");
                }
            }
            retVal.Add(parentReq.ID.ToString(), vals);
            // The record for parentReqId is added before this check, so the requirement with ID 0
            // is included and ends the walk. For example, starting at 42 with parent 7 whose
            // parent is 0 adds 42, then 7, then 0.
            if (parentReqId != 0)
                CollectParentFieldValues(retVal, otaReqFactory, fieldNames, parentReq.ParentId);
        }
    }
}
