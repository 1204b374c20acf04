/*
 * Manages locks on the component's LOCKS row and saves and restores its working state.
 * IsHardLocked, AddHardLock and RemoveHardLock query the LOCKS table directly by component Id, and
 * a hard lock is a row whose LK_USER holds the marker 'AgiliProve HardLock'. StashState copies
 * four flags and four OTA references into Stash_ fields, and RecoverStash later copies them back.
 */
using System;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            try
            {
                // With no OTA component loaded there is nothing to unlock, so the call returns
                // without error.
                if (this.otaComponent == null)
                    return;
                otaComponent.UnLockObject();
            }

            catch (Exception e)
            {
                _logger.Error("LockObject threw an exception", e);
                // The exception is logged and then rethrown unchanged, so callers still see the
                // failure.
                throw;
            }

        }
        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            // A component that is not yet saved can have no row in LOCKS.
            if (this.isNewComponent) return false; // nuovo componente
            string sQuery = ("SELECT LK_USER, LK_SESSION_ID from LOCKS where LK_OBJECT_KEY = '" + EscapeLockQueryValue(this.Id) + "' AND LK_OBJECT_TYPE = 'COMPONENT'");
            Command otaCommand = (_almHelper.otaTDConn.Command);
            otaCommand.CommandText = (sQuery);
            Recordset lockRecord = otaCommand.Execute();
            // Only the first returned record is checked, so a second lock row for the same
            // component is never read.
            if (lockRecord.RecordCount > 0)
            {
                String _LkUser = lockRecord.FieldValue["LK_USER"].ToString();
                if (_LkUser.Equals("AgiliProve HardLock")) //<----HARD LOCK AgiliProve
                {
                    return true;
                }
            }
            return false;
        }

        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            // The OTA lock must be taken first, because the UPDATE finds the new row by this
            // session's id.
            this.otaComponent.LockObject();
            // Setting the row to the marker user, a fixed lock time and session 0 detaches it from
            // this session.
            String query = "UPDATE LOCKS SET LK_USER = 'AgiliProve HardLock', lk_Lock_time = '2057,11,11,11,11,11', lk_session_id=0 Where LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' AND LK_OBJECT_KEY = '" + EscapeLockQueryValue(this.Id) + "' AND LK_OBJECT_TYPE = 'COMPONENT'";
            Command lockCmd = (_almHelper.otaTDConn.Command);
            lockCmd.CommandText = (query);
            lockCmd.Execute();
            // Refresh reloads the component so it reflects the changed lock row.
            this.otaComponent.Refresh();
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            // This matches any lock row for the component, hard or not, and gives it back to the
            // current user and session.
            string query = ("Update Locks set LK_USER = '" + EscapeLockQueryValue(_almHelper.otaTDConn.UserName) + "', LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' where LK_OBJECT_KEY = '" + EscapeLockQueryValue(this.Id) + "' and LK_OBJECT_TYPE = 'COMPONENT'");
            Command delLockCmd = _almHelper.otaTDConn.Command;
            delLockCmd.CommandText = (query);
            delLockCmd.Execute();
        }

        private static string EscapeLockQueryValue(string value)
        {
            // Single quotes are doubled for the SQL literal, so O'Brien becomes O''Brien; null
            // stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        public void StashState()
        {
            _logger.Trace("StashState::");
            this.Stash_isNewComponentFolder = this.isNewComponentFolder;
            this.Stash_isNewComponent = this.isNewComponent;
            this.Stash_isNewComponentStep = this.isNewComponentStep;
            this.Stash_isNewComponentParam = this.isNewComponentParam;

            this.Stash_otaComponentFolder = this.otaComponentFolder;
            // Only the references are saved, so changes made to the same objects after stashing
            // are not undone.
            this.Stash_otaComponent = this.otaComponent;
            this.Stash_otaComponentStep = this.otaComponentStep;
            this.Stash_otaComponentParam = this.otaComponentParam;
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            this.isNewComponentFolder = this.Stash_isNewComponentFolder;
            this.isNewComponent = this.Stash_isNewComponent;
            this.isNewComponentStep = this.Stash_isNewComponentStep;
            this.isNewComponentParam = this.Stash_isNewComponentParam;

            this.otaComponentFolder = this.Stash_otaComponentFolder;
            // Calling this without a prior StashState puts back whatever the Stash_ fields hold.
            this.otaComponent = this.Stash_otaComponent;
            this.otaComponentStep = this.Stash_otaComponentStep;
            this.otaComponentParam = this.Stash_otaComponentParam;
        }

    }
}
