/*
 * Reads and writes the test-plan entities held by this object and manages their locks and version
 * control through the OTA connection in `_almHelper`. `SetFieldValue` picks the target entity by
 * field-name prefix. The "included in" and run checks build OTA filters and count the matching
 * rows. The version-control methods query the test's VCS object before acting. The hard-lock
 * methods change the LOCKS table directly with SQL after an ordinary OTA lock has created this
 * session's row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Mercury.TD.Client.Ota.QC9;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Linq.Expressions;
using Telsatra.AgiliProve.Core.API;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        #region ISystemEntitySupportSetFields Members

        public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");

            // Prefixes are tested in order, but none overlaps another: "TSC_NAME" does not match
            // "TS_" because its third character is 'C', so it falls through to the "TSC_" branch.
            if (fieldName.StartsWith("TS_"))
            {
                // A new, unsaved entity cannot take a schema-typed value, so the call throws
                // rather than writing to it; the same guard repeats for each prefix below.
                if (isNewTest)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaTest, value, schemaField);
                return;
            }

            if (fieldName.StartsWith("DS_"))
            {
                if (isNewDesignStep)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaDesignStep, value, schemaField);
                return;
            }

            if (fieldName.StartsWith("TSC_"))
            {
                if (isNewTestConfig)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaTestConfig, value, schemaField);
                return;
            }

            if (fieldName.StartsWith("TP_"))
            {
                if (isNewTestParam)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaTestParameter, value, schemaField);
                return;
            }

            if (fieldName.StartsWith("AL_"))
            {
                if (isNewTestFolder)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaTestFolder, value, schemaField);
                return;
            }

            // Reached for any name without one of the five known prefixes, so unknown fields are
            // rejected rather than ignored.
            ArgumentException argEx = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
            throw argEx;
        }

        #endregion

        #region ISystemEntity Members

        public bool TestConfigIncludedInTestSet()
        {
            _logger.Trace($"TestConfigIncludedInTestSet::");

            // With no test configuration loaded, the answer is false without querying the server.
            if (otaTestConfig == null) return false;

            TestSetFactory testSetFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
            TDFilter testSetFilter = testSetFactory.Filter;

            TestConfigFactory testConfigFactory = (TestConfigFactory)_almHelper.otaTDConn.TestConfigFactory;
            TDFilter testConfigFilter = (TDFilter)testConfigFactory.Filter;

            ITDFilter2 filter2 = (ITDFilter2)testConfigFilter;
            // The config filter is narrowed to this one configuration's ID; its Text is then used
            // as a cross filter, so the test-set list holds only sets that contain this
            // configuration.
            filter2["TSC_ID"] = otaTestConfig.ID.ToString();

            testSetFilter.SetXFilter("TESTSET-Test-config", true, testConfigFilter.Text);

            // NewList runs the query on the server; any non-empty result counts as inclusion.
            Mercury.TD.Client.Ota.QC9.List testSetList = testSetFilter.NewList();
            return (testSetList.Count > 0);
        }

        public bool TestHasRuns()
        {
            _logger.Trace($"TestHasRuns::");

            if (otaTest == null) return false;

            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;
            TDFilter runFilter = runFactory.Filter;

            ITDFilter2 filter2 = (ITDFilter2)runFilter;
            // Runs are matched on RN_TEST_ID against this object's Id, while the test-set check
            // below uses otaTest.ID.
            filter2["RN_TEST_ID"] = Id;

            Mercury.TD.Client.Ota.QC9.List runList = runFilter.NewList();
            return runList.Count > 0;
        }

        public bool TestIncludedInTestSet()
        {
            _logger.Trace($"TestIncludedInTestSet::");

            if (otaTest == null) return false;

            TestSetFactory testSetFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
            TDFilter testSetFilter = testSetFactory.Filter;

            TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            TDFilter testFilter = (TDFilter)testFactory.Filter;

            ITDFilter2 filter2 = (ITDFilter2)testFilter;
            // The same cross-filter pattern as the configuration check, keyed on the test's ID
            // through the "TESTSET-Test" relation.
            filter2["TS_TEST_ID"] = otaTest.ID.ToString();

            testSetFilter.SetXFilter("TESTSET-Test", true, testFilter.Text);

            Mercury.TD.Client.Ota.QC9.List testSetList = testSetFilter.NewList();
            return (testSetList.Count > 0);
        }

        public void VerifyFilter(Dictionary<string, string> filter)

        {
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");

            // The connection must exist and be connected to a project before the test-folder
            // factory can be used; each case throws its own message.
            if (_almHelper.otaTDConn == null)
                throw new System.InvalidOperationException("No TDConnection for Service");
            if (false == _almHelper.otaTDConn.Connected)
                throw new System.InvalidOperationException("Not connected to a project");

            TestFolderFactory otaTestFolderFactory = (TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
            Mercury.TD.Client.Ota.QC9.TestFolder otaTestFolder = otaTestFolderFactory.Root;
            // The search always starts at the root test folder, so the filter is checked against
            // the whole test tree.
            TestFolderFilteredItems(filter, otaTestFolder.ID);
        }

        #endregion

        #region COM/VCS

        public bool IsLocked()
        {
            _logger.Trace($"IsLocked::");
            // Any failure reading the lock state, including a null otaTest, is reported as not
            // locked.
            try
            {
                return otaTest.IsLocked;
            }
            catch
            {
                return false;
            }
        }

        public bool IsVersionControl()
        {
            _logger.Trace($"IsVersionControl::");
            return _almHelper.IsVersionControlEnabled();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace($"IsCheckedOut::");
            VCS vcs = null;
            // With version control off, or when the VCS read throws (logged as a warning), this
            // returns false, so callers treat the test as checked in.
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    vcs = GetTestVCS();
                    if (vcs != null) return vcs.IsCheckedOut;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message);
                }
            }
            return false;
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace($"GetCheckedOutByUser::");
            VCS vcs = null;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    vcs = GetTestVCS();
                    // Returns the VCS LockedBy value; an empty string means version control is
                    // off, there is no test, or the lookup failed.
                    if (vcs != null) return vcs.LockedBy;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message);
                }
            }
            return "";
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");

            VCS vcs = null;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    // Because IsCheckedOut returns false on errors too, a failed VCS lookup also
                    // takes this early return instead of attempting a check-in.
                    if (allowAlreadyCheckedIn == true)
                    {
                        if (IsCheckedOut() == false)
                        {
                            _logger.Info("Component is already checked in.");
                            return;
                        }
                    }

                    vcs = GetTestVCS();

                    // The test is posted before check-in so that pending field changes are saved
                    // before the VCS call.
                    otaTest.Post();

                    if (vcs != null)
                        ((IVCS2)vcs).CheckIn("", comment, true, true);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message);
                    // Unlike the query methods, failures here are logged and then rethrown to the
                    // caller.
                    throw;
                }
            }
            else
            {
                // Without version control a check-in reduces to saving the test.
                otaTest.Post();
            }
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");
            // An unsaved test has nothing to check out, so the out flag is cleared and no call is
            // made.
            if (isNewTest)
            {
                checkOutPerformed = false;
                return;
            }

            VCS vcs = null;
            checkOutPerformed = false;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    if (allowAlreadyCheckedOut == true)
                    {
                        if (IsCheckedOut() == true)
                        {
                            // The early return happens only when the current user holds the
                            // checkout, compared without regard to case; a checkout held by
                            // someone else still goes on to the CheckOut call.
                            if (GetCheckedOutByUser().Equals(_almHelper.UserId, StringComparison.OrdinalIgnoreCase))
                            {
                                _logger.Info("Component is already checked out by current user.");
                                return;
                            }
                        }
                    }

                    vcs = GetTestVCS();
                    if (vcs != null)
                    {
                        ((IVCS2)vcs).CheckOut("-1", comment, false, false, true);
                        // Set only after the VCS call returns, so callers can tell whether they
                        // need a matching check-in or undo.
                        checkOutPerformed = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message);
                    throw;
                }
            }
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");

            VCS vcs = null;
            if (_almHelper.IsVersionControlEnabled())
            {
                try
                {
                    // Mirrors CheckIn: with allowAlreadyCheckedIn set, a test that does not report
                    // as checked out is left alone.
                    if (allowAlreadyCheckedIn == true)
                    {
                        if (IsCheckedOut() == false)
                        {
                            _logger.Info("Component is already checked in.");
                            return;
                        }
                    }

                    vcs = GetTestVCS();
                    if (vcs != null) vcs.UndoCheckout(false);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex.Message);
                    throw;
                }
            }
        }

        public void LockObject()
        {
            _logger.Trace($"LockObject::");
            try
            {
                // No loaded test means there is nothing to lock, so the call silently does
                // nothing.
                if (otaTest == null)
                {
                    return;
                }

                // LockObject returns true when locking refreshed the test's data; that case is
                // only logged here.
                if (otaTest.LockObject())
                    _logger.Debug("LockObject refreshed data TestId(" + Id + ")");
            }
            catch (Exception ex)
            {
                _logger.Error("LockObject threw an exception", ex);
                throw;
            }
        }

        public void UnlockObject()
        {
            _logger.Trace($"UnlockObject::");
            try
            {
                if (otaTest == null)
                {
                    return;
                }

                // Any exception from unlocking is logged and rethrown.
                otaTest.UnLockObject();
            }
            catch (Exception ex)
            {
                _logger.Error("LockObject threw an exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null when no test is loaded; every VCS caller checks for null before using the
        /// result.
        /// </summary>
        VCS GetTestVCS()
        {
            _logger.Trace($"GetTestVCS::");
            VCS vcs = null;
            if (otaTest != null)
            {
                vcs = otaTest.VCS;
            }
            return vcs;
        }

        #endregion

        #region HardLock


        public void AddHardLock()
        {
            _logger.Trace($"AddHardLock::");

            // The ordinary lock comes first, because the UPDATE below only matches a LOCKS row
            // that carries this project session's ID.
            otaTest.LockObject();

            // The matching row is moved to the fixed marker user and session 0, so it no longer
            // belongs to the session that created it.
            string sql = "UPDATE LOCKS SET LK_USER = 'AgiliProve HardLock', lk_Lock_time = '2057,11,11,11,11,11', lk_session_id=0 " +
                         "Where LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' " +
                         "AND LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' " +
                         "AND LK_OBJECT_TYPE = 'TEST'";

            Command almCommand = (Command)_almHelper.otaTDConn.Command;
            almCommand.CommandText = sql;
            almCommand.Execute();

            // The test is refreshed so its cached lock state reflects the changed row.
            otaTest.Refresh();
        }

        public void RemoveHardLock()
        {
            _logger.Trace($"RemoveHardLock::");

            string userName = _almHelper.otaTDConn.UserName;
            // Reassigns this test's lock row to the connected user and current session regardless
            // of who holds it; the match is on object key and type only, not on the marker user.
            string sql = "Update Locks set LK_USER = '" + EscapeSqlLiteral(userName) + "', " +
                         "LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' " +
                         "where LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' " +
                         "and LK_OBJECT_TYPE = 'TEST'";

            Command almCommand = (Command)_almHelper.otaTDConn.Command;
            almCommand.CommandText = sql;
            almCommand.Execute();
        }

        public bool IsHardLocked()
        {
            _logger.Trace($"IsHardLocked::");

            // An unsaved test has no lock row, so the query is skipped.
            if (isNewTest) return false;

            string sql = "SELECT LK_USER, LK_SESSION_ID from LOCKS where LK_OBJECT_KEY = '" +
                         EscapeSqlLiteral(Id) + "' AND LK_OBJECT_TYPE = 'TEST'";

            Command almCommand = (Command)_almHelper.otaTDConn.Command;
            almCommand.CommandText = sql;

            Recordset rSet = (Recordset)almCommand.Execute();
            // Only the current row of the recordset is read; the lock counts as hard only if
            // LK_USER equals the marker exactly, case included.
            if (rSet.RecordCount > 0)
            {
                string lockUser = rSet.get_FieldValue("LK_USER").ToString();
                if (lockUser.Equals("AgiliProve HardLock"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. a'b
        /// becomes a''b; null returns null, which the string concatenation above turns into an
        /// empty literal ''.
        /// </summary>
        static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion


    }
}
