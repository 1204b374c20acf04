/*
 * Writes field values for a run, its current step or the test instance the run belongs to,
 * choosing by field-name prefix between a virtual field store and the live objects. It also
 * handles locking: hard locks are made by rewriting the run's row in the LOCKS table with direct
 * SQL, next to the plain object lock and unlock calls. Check-out operations are rejected because
 * runs are not version controlled. The methods share the selection state isNewRun, isNewStep,
 * otaRun and otaStep, which StashState and RecoverStash save and restore as one snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// The prefix picks the target: RN_ goes to the run, ST_ to the step and TC_ to the test
        /// instance. Any other name is logged and raised as an ArgumentException. For a new run or
        /// step, the value is kept only in VirtualFieldSupport.
        /// </summary>
        public void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")");
            // agili:functionGetCode SetFieldValue

            if (fieldName.StartsWith("RN_"))
            {
                if (isNewRun)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("Run");
                    // The virtual store wins only when it holds this same run, meaning its
                    // RN_RUN_ID text equals otaRun.ID as a string (ID 42 matches "42"). Otherwise
                    // the write goes through the run's field indexer. The null check keeps
                    // GetFieldValue from being called on a missing store.
                    if ((VirtualFieldSupport != null) && otaRun.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("RN_RUN_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        ((IRun4)otaRun)[fieldName] = value;
                    }
                }
            }

            else if (fieldName.StartsWith("ST_"))
            {
                if (isNewStep)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("Step");
                    // This is the same rule as for runs, but the match is on ST_ID against the
                    // selected step's ID.
                    if ((VirtualFieldSupport != null) && otaStep.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("ST_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        ((IStep2)otaStep)[fieldName] = value;
                    }
                }
            }

            else if (fieldName.StartsWith("TC_"))
            {
                // The test instance is fetched fresh by the run's TestInstanceID, changed and
                // posted at once, so it is saved separately from the run. There is no new-run
                // branch here, so otaRun must already be set.
                string testInstanceID = otaRun.TestInstanceID.ToString();
                TSTestFactory testFactory = _almHelper.otaTDConn.TSTestFactory;
                TSTest test = testFactory[testInstanceID];
                ((ITSTest4)test)[fieldName] = value;
                test.Post();
            }
            else
            {
                var argumentException = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, nameof(fieldName));
                _logger.Error(argumentException.Message, argumentException);
                throw argumentException;
            }
            // agili:functionGetCode SetFieldValue
        }

        /// <summary>
        /// Conversion from the string is left to _almHelper.SetFieldStringRepresentation with the
        /// given schema field. This overload has no virtual-store path, so a new run or step raises
        /// ArgumentException. An unknown prefix is thrown without being logged.
        /// </summary>
        public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");
            if (fieldName.StartsWith("RN_"))
            {
                if (isNewRun)
                {
                    throw (new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item"));
                }
                else
                {
                    _almHelper.SetFieldStringRepresentation(otaRun, value, schemaField);
                }
            }

            else if (fieldName.StartsWith("ST_"))
            {
                if (isNewStep)
                {
                    throw (new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item"));
                }
                else
                {
                    _almHelper.SetFieldStringRepresentation(otaStep, value, schemaField);
                }
            }

            else if (fieldName.StartsWith("TC_"))
            {
                string testInstanceID = otaRun.TestInstanceID.ToString();
                TSTestFactory testFactory = _almHelper.otaTDConn.TSTestFactory;
                TSTest test = testFactory[testInstanceID];
                _almHelper.SetFieldStringRepresentation(test, value, schemaField);
                // Post saves the test instance right away, as in the two-argument overload.
                test.Post();
            }
            else
            {
                var argumentException = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, nameof(fieldName));
                throw argumentException;
            }
        }

        /// <summary>
        /// A filter is turned into a TDFilter and a run list is built from it. Any exception from
        /// GetTDFilter or NewList reaches the caller. With a null filter, only the RUN_UI_COLUMNS
        /// variable is read.
        /// </summary>
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace("VerifyFilter::filter(" + filter.LogParam() + ")");

            // agili:functionGetCode VerifyFilter

            var runListItems = new List<IRunListItem>();
            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;

            string[] columnNameListSplit = RulesetContext.GetVariable("RUN_UI_COLUMNS").Split(',');

            if (filter != null)
            {
                TDFilter tdFilter = GetTDFilter(filter);
                List runs = tdFilter.NewList();
            }

            // agili:functionGetCode VerifyFilter
        }

        /// <summary>
        /// The order matters. LockObject first gives this session a lock row, then the UPDATE
        /// rewrites that row with the marker user 'AgiliProve HardLock' and session id 0.
        /// IsHardLocked looks for that exact user string. Refresh then reloads the run.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            // agili:functionGetCode AddHardLock

            otaRun.LockObject();

            // Only the row with this connection's session id, this run key and type RUN is
            // changed. If LockObject left no such row, the UPDATE affects nothing and no error is
            // raised.
            string sql = "UPDATE LOCKS " + "SET LK_USER = 'AgiliProve HardLock', " + "lk_Lock_time = '2057,11,11,11,11,11', " + "lk_session_id=0 " + "Where LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId + "' " + "AND LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' " + "AND LK_OBJECT_TYPE = 'RUN'";

            Command tdCommand = _almHelper.otaTDConn.Command;
            tdCommand.CommandText = sql;

            tdCommand.Execute();

            otaRun.Refresh();
            // agili:functionGetCode AddHardLock
        }

        /// <summary>
        /// The lock row is not deleted. It is handed to the current user and session id, and it
        /// matches any RUN lock for this Id whoever holds it now, hard lock or not.
        /// </summary>
        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            // agili:functionGetCode RemoveHardLock

            string sql = "Update Locks set LK_USER = '" + EscapeSqlLiteral(_almHelper.otaTDConn.UserName) + "', LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId + "' " + "where LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' and LK_OBJECT_TYPE = 'RUN'";
            Command tdCommand = _almHelper.otaTDConn.Command;
            tdCommand.CommandText = sql;
            tdCommand.Execute();
            // agili:functionGetCode RemoveHardLock
        }

        /// <summary>
        /// A new run returns false without querying. Otherwise only the current record's LK_USER is
        /// read and compared exactly, case included, with the marker written by AddHardLock.
        /// </summary>
        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            // agili:functionGetCode IsHardLocked
            if (isNewRun)
                return false;
            string sql = "SELECT LK_USER, LK_SESSION_ID from LOCKS where LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "'" + " AND LK_OBJECT_TYPE = 'RUN'";
            Command tdCommand = _almHelper.otaTDConn.Command;
            tdCommand.CommandText = sql;
            Recordset rs = tdCommand.Execute();

            if (rs.RecordCount > 0)
            {
                string lockedUser = rs.get_FieldValue("LK_USER").ToString();
                if (lockedUser.Equals("AgiliProve HardLock"))
                {
                    return true;
                }
            }

            return false;
            // agili:functionGetCode IsHardLocked
        }

        /// <summary>
        /// This is delegated to _almHelper, so the answer comes from the connection and does not
        /// depend on this run.
        /// </summary>
        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");
            // agili:functionGetCode IsVersionControl
            return this._almHelper.IsVersionControlEnabled();
            // agili:functionGetCode IsVersionControl
        }

        /// <summary>
        /// Returns an empty string for every run without querying anything.
        /// </summary>
        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");
            // agili:functionGetCode GetCheckedOutByUser

            return "";
            // agili:functionGetCode GetCheckedOutByUser
        }

        // Runs are not version controlled: as for test sets, the check-out operations throw.
        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            throw (new InvalidOperationException("IsCheckedOut is not valid for RunSystemEntitySupport"));
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace("CheckOut::comment(" + comment.LogParam() + ")  allowAlreadyCheckedOut(" + allowAlreadyCheckedOut.LogParam() + ")");
            throw (new InvalidOperationException("CheckOut is not valid for RunSystemEntitySupport"));
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace("CheckIn::comment(" + comment.LogParam() + ")  allowAlreadyCheckedIn(" + allowAlreadyCheckedIn.LogParam() + ")");
            throw (new InvalidOperationException("CheckIn is not valid for RunSystemEntitySupport"));
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + allowAlreadyCheckedIn.LogParam() + ")");
            throw (new InvalidOperationException("UndoCheckOut is not valid for RunSystemEntitySupport"));
        }

        /// <summary>
        /// Any exception while reading IsLocked, such as one from a null otaRun, is reported as not
        /// locked instead of being thrown.
        /// </summary>
        public bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            // agili:functionGetCode IsLocked

            try
            {
                return otaRun.IsLocked;
            }
            catch
            {
                return false;
            }
            // agili:functionGetCode IsLocked
        }

        /// <summary>
        /// When no run is selected, nothing happens. A true result from LockObject is only logged.
        /// Exceptions are logged and rethrown with throw;, which keeps the original stack trace.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace("LockObject::");
            // agili:functionGetCode LockObject

            try
            {
                if (otaRun == null)
                {
                    return;
                }

                if (otaRun.LockObject())
                    _logger.Debug("LockObject refreshed data RunId(" + Id + ")");
            }
            catch (System.Exception ex)
            {
                _logger.Error("LockObject threw an exception", ex);
                throw;
            }
            // agili:functionGetCode LockObject
        }

        /// <summary>
        /// This mirrors LockObject: nothing happens when no run is selected, and failures are
        /// logged and rethrown.
        /// </summary>
        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            // agili:functionGetCode UnlockObject

            try
            {
                if (otaRun == null)
                {
                    return;
                }

                otaRun.UnLockObject();
            }
            catch (System.Exception ex)
            {
                _logger.Error("LockObject threw an exception", ex);
                throw;
            }
            // agili:functionGetCode UnlockObject
        }

        /// <summary>
        /// There is only one stash slot, so a second call overwrites the first snapshot. Calls are
        /// meant to pair with RecoverStash around work that changes the run or step selection.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");

            Stash_isNewRun = isNewRun;
            Stash_isNewStep = isNewStep;
            Stash_otaRun = otaRun;
            Stash_otaStep = otaStep;
        }

        /// <summary>
        /// All four fields are restored together, so the new-item flags stay matched with the
        /// objects they describe.
        /// </summary>
        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");

            isNewRun = Stash_isNewRun;
            isNewStep = Stash_isNewStep;
            otaRun = Stash_otaRun;
            otaStep = Stash_otaStep;
        }

        /// <summary>
        /// Builds a name/value field from entityFieldFactory. Every call gets a new instance from
        /// GetNew.
        /// </summary>
        private IEntityField GetNewEntityField(string name, string value)
        {
            _logger.Trace("GetNewEntityField::name(" + name.LogParam() + ")  value(" + value.LogParam() + ")");

            // agili:functionGetCode GetNewEntityField
            IEntityField newField = entityFieldFactory.GetNew();
            newField.Name = name;
            newField.Value = value;
            return newField;
            // agili:functionGetCode GetNewEntityField
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, for example it's
        /// becomes it''s. A null stays null and concatenates as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
