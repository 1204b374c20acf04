/*
 * Copies the test instances of an ALM test set from OTA COM objects into entity models and
 * supplies the test set's part of the lock interface. GetTSTests walks each test instance, reads
 * every schema field and each attachment, and appends one entity per instance to the caller's test
 * set entity. Check-out and hard-lock members throw, while the soft lock members act on the
 * current otaTestSet field. StashState and RecoverStash save and restore the current OTA object
 * references and new-entity flags in one slot, and CloneTestSet duplicates the current test set
 * through clipboard copy-paste.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using System.Runtime.InteropServices;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Get TSTests of ALM TestSet entity
        /// </summary>
        /// <param name="testSetEntity">test set entity</param>
        /// <param name="otaTestSet">TestSet ota object</param>
        public void GetTSTests(ITestSetEntity testSetEntity, TestSet otaTestSet)
        {
            _logger.Trace("GetTSTests::testSetEntity(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(testSetEntity) + ")  otaTestSet(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(otaTestSet) + ")");

            // The same field list is applied to every test instance, so it is fetched once before
            // the loop.
            List<IALMSchemaField> FieldList = GetSchema("TSTest");

            // go through the Actual TestSet and enumerate the TSTests, for each TSTest in quicktList
            // get the data and push to other list
            TSTestFactory tstFactory = (TSTestFactory)otaTestSet.TSTestFactory;
            List tstList = tstFactory.NewList("[force_refresh]");

            // The OTA list is indexed from 1, so the loop runs from 1 through Count inclusive.
            for (int j = 1; j <= tstList.Count; j++)
            {
                TSTest tsTest = tstList[j];

                ITSTestEntity TSTestEntity = new TSTestEntity();

                // int.Parse is outside any try, so a non-numeric ID ends the whole call, leaving
                // earlier instances already added to testSetEntity.
                TSTestEntity.AlmId = int.Parse(tsTest.ID);
                TSTestEntity.Name = tsTest.Name;

                TSTestEntity.Fields = new List<IEntityField>();
                foreach (IALMSchemaField field in FieldList)
                {
                    // Any failure while reading or converting one field, including a null
                    // representation reaching value.Length, drops only that field and moves on to
                    // the next.
                    try
                    {
                        object fieldValue = tsTest[field.ALMFldName];
                        string value = _almHelper.GetFieldStringRepresentation(fieldValue, field.ALMType);

                        // Empty representations are not added, so Fields holds only fields that
                        // carry a value.
                        if (value.Length > 0)
                        {
                            try
                            {
                                // A failure while building the entity field is logged as a warning
                                // with its name and value instead of being silently skipped like
                                // read failures.
                                TSTestEntity.Fields.Add(GetNewEntityField(field.ALMFldName, value));
                            }
                            catch (Exception e)
                            {
                                _logger.WarnFormat("Problem adding field to TSTest: FieldName({0}) Value ({1})", field.ALMFldName, value);
                                _logger.Warn("Exception", e);
                            }
                        }
                    }
                    catch
                    {

                    }
                }

                AttachmentFactory af = (AttachmentFactory)tsTest.Attachments;
                // Every attachment of the instance is copied, with size and modification time kept
                // as strings.
                List aList = af.NewList("");
                for (int k = 1; k <= aList.Count; k++)
                {
                    Telsatra.AgiliProve.ALM.API.Interfaces.IALMAttachment attachEntity = new ALMAttachment();
                    Attachment ota_attachment = aList[k];

                    attachEntity.Name = ota_attachment[0];
                    attachEntity.Size = ota_attachment.FileSizeEx.ToString();
                    attachEntity.Modified = ota_attachment.LastModified.ToString();
                    attachEntity.IsImage = ImageHelper.IsImage(attachEntity.Name);
                    TSTestEntity.Attachments.Add(attachEntity);
                }

                // The entity is added only after its fields and attachments are filled, so an
                // exception in the attachment loop leaves this instance out.
                testSetEntity.TSTests.Add(TSTestEntity);
            }
        }

        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");
            return _almHelper.IsVersionControlEnabled();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            // Check-out operations throw for a test set whatever IsVersionControl reports, so
            // callers must not route test sets through the check-out path.
            throw (new InvalidOperationException("IsCheckedOut is not valid for TestSetSystemEntitySupport"));
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");
            // Returns an empty string rather than throwing, unlike the other check-out members.
            return "";
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace("CheckOut::comment(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedOut(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(allowAlreadyCheckedOut) + ")");
            throw (new InvalidOperationException("CheckOut is not valid for TestSetSystemEntitySupport"));
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace("CheckIn::comment(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedIn(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            throw (new InvalidOperationException("CheckIn is not valid for TestSetSystemEntitySupport"));
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + Telsatra.Analyzer.Log.Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            throw (new InvalidOperationException("UndoCheckOut is not valid for TestSetSystemEntitySupport"));
        }

        /// <summary>
        /// Any exception, including the one raised when otaTestSet is null, is reported as not
        /// locked.
        /// </summary>
        public bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            try
            {
                return otaTestSet.IsLocked;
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
                // With no current test set the call does nothing and raises no error.
                if (otaTestSet == null) return;
                bool success = otaTestSet.LockObject();
                // A false result from LockObject is not passed to the caller; only a successful
                // lock is logged.
                if (success)
                {
                    _logger.Debug("LockObject refreshed data TestSetId(" + this.Id + ")");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("LockObject threw an exception",ex);
                // The bare throw rethrows the original exception with its stack trace after
                // logging.
                throw;
            }
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            try
            {
                // Like LockObject, a missing test set makes this a silent no-op.
                if (otaTestSet == null) return;
                otaTestSet.UnLockObject();
            }
            catch (Exception ex)
            {
                _logger.Error("LockObject threw an exception", ex);
                throw;
            }
        }

        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            // Hard-lock members throw NotSupportedException, which callers can tell apart from the
            // InvalidOperationException used by the check-out members.
            throw (new NotSupportedException("Hard Lock is not supported for Test Set"));
        }

        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            throw (new NotSupportedException("Hard Lock is not supported for Test Set"));
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            throw (new NotSupportedException("Hard Lock is not supported for Test Set"));
        }

        /// <summary>
        /// There is a single stash slot, so a second call before RecoverStash overwrites the first
        /// saved state.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");
            Stash_otaTestLabFolder = otaTestLabFolder;
            Stash_otaTestSet = otaTestSet;
            Stash_otaTSTest = otaTSTest;

            Stash_isNewTestLabFolder = isNewTestLabFolder;
            Stash_isNewTestSet = isNewTestSet;
            Stash_isNewTSTest = isNewTSTest;
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            otaTestLabFolder = Stash_otaTestLabFolder;
            otaTestSet = Stash_otaTestSet;
            otaTSTest = Stash_otaTSTest;

            isNewTestLabFolder = Stash_isNewTestLabFolder;
            isNewTestSet = Stash_isNewTestSet;
            isNewTSTest = Stash_isNewTSTest;

            // The saved references are cleared after restoring but the saved flags are not, so a
            // second RecoverStash without a new StashState sets the three OTA fields to null while
            // reapplying the old flags.
            Stash_otaTestLabFolder = null;
            Stash_otaTestSet = null;
            Stash_otaTSTest = null;
        }

        /// <summary>
        /// Returns the ID, as a string, of the copy made of the current test set, which is pasted
        /// into the same folder as the original.
        /// </summary>
        private string CloneTestSet()
        {
            _logger.Trace("CloneTestSet::");

            if (otaTestSet == null)
            {
                InvalidOperationException e = new InvalidOperationException("No test set selected for clone.");
                    _logger.Warn(e.Message, e);
                throw e;
            }

            string testSetName = otaTestSet.Name;

            // Copy data from TestSet
            TestLabFolderFactory folderFactory = _almHelper.otaTDConn.TestLabFolderFactory;
            TestLabFolder folder = folderFactory[otaTestSet.FolderId];
            TestSetFactory setFactory = (TestSetFactory)folder.TestSetFactory;
            ISupportCopyPaste clipBoardFactory = (ISupportCopyPaste)setFactory;
            // The test set is serialized to a clipboard string through the factory's copy-paste
            // interface, and that string is then pasted into the folder the original came from.
            string clipBoard = clipBoardFactory.CopyToClipBoard(otaTestSet.ID.ToString(), 0, "");


            // Paste the TestSet
            try
            {
                clipBoardFactory.PasteFromClipBoard(clipBoard, folder.ID.ToString(), 0, -1);
            }
            catch (COMException ce)
            {
                // This one COM error code is tolerated and the method goes on to look up the copy;
                // every other COM error is wrapped and thrown.
                if (ce.ErrorCode != -2147220422)
                {
                    InvalidOperationException e = new InvalidOperationException("Error creating test set clone.", ce);
                    _logger.Error(e.Message, e);
                    throw e;
                }
            }

            // Find the new test set id
            TDFilter filter = (TDFilter)setFactory.Filter;
            // The name is quoted with a trailing wildcard, so for a set named Regression the
            // filter value is "Regression*", which matches the original and any name that starts
            // with it.
            filter["CY_CYCLE"] = "\"" + testSetName + "*\"";
            filter.set_Order("CY_CYCLE_ID", 1);
            filter.set_OrderDirection("CY_CYCLE_ID", 1);

            List list = filter.NewList();
            try
            {
                // The first row after the ID ordering is taken as the clone; an empty list throws
                // here and reaches the catch below.
                TestSet tstest = (TestSet)list[1];
                if (tstest.ID.ToString() == otaTestSet.ID.ToString())
                    throw new InvalidOperationException("Only the original test set was found.");
                string newTestSetName = tstest.ID.ToString();
                return newTestSetName;
            }
            catch (Exception e)
            {
                InvalidOperationException e2 = new InvalidOperationException("Could not find cloned test set.", e);
                _logger.Error(e2.Message, e2);
                throw e2;
            }

        }
    }
}
