/*
 * Reads and changes state for an ALM resource or resource folder held as OTA COM objects, covering
 * field writes, version control, locks and a hard lock recorded in the project's LOCKS table.
 * Field names choose the target: the "RSC_" prefix goes to the resource and "RFO_" to the folder,
 * and a new item or a matching virtual-field store takes writes in place of the COM object. The
 * version-control methods first check whether control is enabled and then work through
 * IsCheckedOut, GetCheckedOutByUser and the resource's VersionControl object. The hard-lock
 * methods run SQL through the connection's Command object and expect LockObject to run around them
 * in a set order.
 */
namespace Telsatra.AgiliProve.ALM.Data.COM
{
    using Telsatra.AgiliProve.ALM.API.Exceptions;
    using Telsatra.AgiliProve.ALM.API.Interfaces;
    using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
    using Telsatra.Analyzer.Log;
    using log4net;
    using Mercury.TD.Client.Ota.QC9;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class AlmResource.
    /// Implements the <see cref="Telsatra.AgiliProve.ALM.Data.COM.IAlmResourceData" />
    /// Implements the <see cref="Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable" />
    /// </summary>
    /// <seealso cref="Telsatra.AgiliProve.ALM.Data.COM.IAlmResourceData" />
    /// <seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable" />
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Set a field value.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentException">SetFieldValue : Invalid field name  + fieldName</exception>
        public void SetFieldValue(string fieldName, string value)
        {
            // Both arguments are logged through LogParam before any checks, so the trace shows
            // even names that are later rejected.
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})");
            if (fieldName.StartsWith("RSC_"))
            {
                // A resource that was never posted has no COM record, so the write can only go to
                // the virtual field store.
                if (isNewResource)
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                else
                {
                    // Called before otaResource is dereferenced; it checks that a resource is
                    // selected.
                    verifyEntitySelected("Resource");
                    // Virtual fields take the write only when they belong to this same resource.
                    // For example, ID 42 with a stored RSC_ID of "42" writes to the store, while
                    // any other value writes through the IQCResource2 indexer.
                    if (VirtualFieldSupport != null && otaResource.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("RSC_ID")))
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    else
                        ((IQCResource2)otaResource)[fieldName] = value;
                }
            }
            else if (fieldName.StartsWith("RFO_"))
            {
                // Same routing as the resource branch, keyed on the folder's new-item flag and its
                // RFO_ID.
                if (isNewResourceFolder)
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                else
                {
                    verifyEntitySelected("ResourceFolder");
                    if (VirtualFieldSupport != null && otaResourceFolder.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("RFO_ID")))
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    else
                        ((IQCResourceFolder)otaResourceFolder)[fieldName] = value;
                }
            }
            else
            {
                // Any name without either prefix is logged as an error and then thrown, so callers
                // must pass fully prefixed column names.
                var ae = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
                _logger.Error(ae.Message, ae);
                throw ae;
            }
        }

        /// <summary>
        /// Sets the field value.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        /// <param name="schemaField">The schema field.</param>
        /// <exception cref="ArgumentException"></exception>
        public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            // This overload formats the value through the schema field with the ALM helper and
            // never uses virtual fields.
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");
            if (fieldName.StartsWith("RSC_"))
            {
                // A new resource has no COM object to format against, so the call is rejected.
                if (isNewResource)
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                else
                    _almHelper.SetFieldStringRepresentation(otaResource, value, schemaField);
            }
            else if (fieldName.StartsWith("RFO_"))
            {
                // The folder branch follows the same rule: a folder that was never posted cannot
                // take a schema-based write.
                if (isNewResourceFolder)
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                else
                    _almHelper.SetFieldStringRepresentation(otaResourceFolder, value, schemaField);
            }

            else
            {
                // Names without a known prefix are thrown here without logging, unlike in the
                // two-argument overload.
                var ae = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw ae;
            }
        }

        /// <summary>
        /// Unlocks the object.
        /// </summary>
        public void UnlockObject()
        {
            // Only the resource is unlocked, never the folder. If otaResource is null, the call
            // throws a NullReferenceException.
            _logger.Trace($"UnlockObject::");
            otaResource.UnLockObject();
        }

        /// <summary>
        /// Verifies the filter syntax.  Errors with ALMException.
        /// </summary>
        /// <param name="filter">List of key value search pairs.  FilterList or FilterField filter Condition</param>
        /// <exception cref="ALMException">Various</exception>
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            // Verification means checking the connection and then running the filtered folder
            // query. Errors from either step reach the caller.
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");
            // A missing connection object and a closed project are reported as separate
            // InvalidOperationException messages.
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            // The returned items are not used; the filter counts as valid when this call returns
            // without throwing.
            IResourceTreeItems verifiedItems = ResourceFolderFilteredItems(filter, -1);
        }

        /// <summary>
        /// Binds an existing OTA resource and marks it as not new, so later field writes and
        /// version calls go to this object. Folder state is left unchanged.
        /// </summary>
        public void AlmOtaSetup(QCResource otaResource)
        {
            // The incoming resource is logged before it replaces the current reference.
            _logger.Trace($"AlmOtaSetup::otaResource({otaResource.LogParam()})");
            isNewResource = false;
            this.otaResource = otaResource;
        }
        /// <summary>
        /// Determines whether is version control.
        /// </summary>
        /// <returns>If version controlled.</returns>
        public bool IsVersionControl()
        {
            // The answer depends only on the project's settings through the helper, not on this
            // resource.
            _logger.Trace($"IsVersionControl::");
            return _almHelper.IsVersionControlEnabled();
        }

        /// <summary>
        /// Determines whether is currently checked out.
        /// </summary>
        /// <returns>If versioned and checked out.</returns>
        public bool IsCheckedOut()
        {
            // The status field is compared in lower case, so "Checked_Out" counts as checked out.
            // Any read failure is logged as a warning and reported as false.
            _logger.Trace($"IsCheckedOut::");
            if (_almHelper.IsVersionControlEnabled())
                try { return GetFieldValue("RSC_VC_STATUS").ToLower().Equals("checked_out"); }
                catch (Exception e) { _logger.Warn(e.Message); }
            return false;
        }

        /// <summary>
        /// Gets the checked out by user id.
        /// </summary>
        /// <returns>Empty string or user id of person with checked out.</returns>
        public string GetCheckedOutByUser()
        {
            _logger.Trace($"GetCheckedOutByUser::");
            // When version control is off, or the field read throws, the result is an empty string
            // rather than null.
            if (_almHelper.IsVersionControlEnabled())
                try { return GetFieldValue("RSC_VC_CHECKOUT_USER_NAME"); }
                catch (Exception e) { _logger.Warn(e.Message); }
            return "";
        }

        /// <summary>
        /// Checks out.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="allowAlreadyCheckedOut">if set to <c>true</c> [allow already checked out].</param>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            // checkOutPerformed tells the caller whether this call created the checkout, so it
            // knows whether to undo it later.
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");

            // New resources are not under version control yet, so nothing is checked out and the
            // flag stays false.
            if (isNewResource)
            {
                checkOutPerformed = false;
                return;
            }

            VersionControl vc = null;
            // The out parameter is set before any exit, so when version control is off the method
            // returns with false and does nothing.
            checkOutPerformed = false;

            if (_almHelper.IsVersionControlEnabled())
                try
                {
                    // When a checkout by the current user is allowed, the user names are compared
                    // ignoring case. A checkout held by another user falls through to vc.CheckOut.
                    if (allowAlreadyCheckedOut)
                        if (IsCheckedOut() && GetCheckedOutByUser().Equals(_almHelper.UserId, StringComparison.OrdinalIgnoreCase))
                        {
                            _logger.Info("Req is already checked out by current user.");
                            // This early return leaves checkOutPerformed false because the
                            // existing checkout was not created here.
                            return;
                        }
                    vc = GetResourceVerCtrl();
                    vc.CheckOut(comment);
                    // The flag is set only after vc.CheckOut returns, so a failed checkout leaves
                    // it false while the exception is rethrown.
                    checkOutPerformed = true;
                }
                catch (Exception e)
                {
                    _logger.Warn(e.Message);
                    throw;
                }
        }


        /// <summary>
        /// Checks in.  Fields must be updated before calling.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <param name="allowAlreadyCheckedIn">if set to <c>true</c> [allow already checked in].</param>
        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            // Field changes must already be set on otaResource, because this method posts them as
            // part of the check-in.
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            VersionControl vc = null;
            if (_almHelper.IsVersionControlEnabled())
                try
                {
                    // With allowAlreadyCheckedIn set, a resource that is not checked out returns
                    // quietly instead of failing at vc.CheckIn.
                    if (allowAlreadyCheckedIn)
                        if (!IsCheckedOut())
                        {
                            _logger.Info("Req is already checked in.");
                            return;
                        }
                    vc = GetResourceVerCtrl();
                    // Posting before vc.CheckIn saves the pending field changes into the version
                    // being checked in.
                    otaResource.Post();
                    vc.CheckIn(comment);
                }
                catch (Exception e)
                {
                    _logger.Warn(e.Message);
                    throw;
                }
            else
                otaResource.Post(); //Only the post when not version controlled.  otherwise post results in redundant version
        }

        /// <summary>
        /// Undoes the check out.
        /// </summary>
        /// <param name="allowAlreadyCheckedIn">if set to <c>true</c> [allow already checked in].</param>
        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            VersionControl vc = null;
            // When version control is off, this method does nothing.
            if (_almHelper.IsVersionControlEnabled())
                try
                {
                    // With the flag set, a resource that is not checked out returns early instead
                    // of failing at vc.UndoCheckout.
                    if (allowAlreadyCheckedIn)
                        if (!IsCheckedOut())
                        {
                            _logger.Info("Req is already checked in.");
                            return;
                        }
                    vc = GetResourceVerCtrl();
                    vc.UndoCheckout();
                }
                catch (Exception e)
                {
                    _logger.Warn(e.Message);
                    throw;
                }
        }

        /// <summary>
        /// Determines whether is object locked from other users.
        /// </summary>
        /// <returns>System.Boolean</returns>
        public bool IsLocked()
        {
            _logger.Trace($"IsLocked::");
            // Any exception, such as a null otaResource, is reported as unlocked rather than
            // passed to the caller.
            try
            {
                return otaResource.IsLocked;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Locks the object for editing.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace($"LockObject::");
            try
            {
                // An unbound resource is skipped without error, unlike UnlockObject.
                if (otaResource == null)
                    return;

                // A true result from LockObject is only logged at debug level; the method returns
                // nothing either way.
                if (otaResource.LockObject())
                    _logger.Debug($"LockObject refreshed data ReqId({Id})");
            }
            catch (Exception gex)
            {
                _logger.Error("LockObject threw an exception", gex);
                throw;
            }
        }

        /// <summary>
        /// Determines whether is artifact HardLocked (lock that is not overridden).
        /// </summary>
        /// <returns>System.Boolean</returns>
        public bool IsHardLocked()
        {
            _logger.Trace($"IsHardLocked::");
            //See if a alternate HardLock lock exist
            if (isNewResource)
                return false;
            // Id is escaped so that a quote stays inside the string literal. Only the LK_USER of
            // the recordset's current row is checked.
            string commandText = "SELECT LK_USER, LK_SESSION_ID from LOCKS where LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' AND LK_OBJECT_TYPE = 'RESOURCES'";
            Mercury.TD.Client.Ota.QC9.Command otaComm = _almHelper.otaTDConn.Command as Mercury.TD.Client.Ota.QC9.Command;
            otaComm.CommandText = commandText;
            Recordset otaLockRecords1 = otaComm.Execute() as Recordset;
            // With no lock row, or a row owned by an ordinary user, the result is false.
            if (otaLockRecords1.RecordCount > 0)
            {
                string locker = otaLockRecords1.FieldValue["LK_USER"].ToString();
                // Only the exact marker user name, compared with case, counts as a hard lock.
                if (locker.Equals("AgiliProve HardLock"))
                {
                    return true;//Express there exist a hard lock
                }
            }
            return false;//Express there isn't a hard lock
        }

        /// <summary>
        /// Adds the alternate HardLock.  LockObject should be called immediately before this call.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace($"AddHardLock::");
            //Override current lock
            otaResource.LockObject();
            // The row is matched by the current ProjectSessionId, object key and type. It is then
            // given the marker user, a fixed lock time and session id 0, which detaches it from
            // this session.
            string commandText = "UPDATE LOCKS SET LK_USER = 'AgiliProve HardLock', lk_Lock_time = '2057,11,11,11,11,11', lk_session_id=0 Where LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' AND LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' AND LK_OBJECT_TYPE = 'RESOURCES'";
            Mercury.TD.Client.Ota.QC9.Command otaComm = _almHelper.otaTDConn.Command as Mercury.TD.Client.Ota.QC9.Command;
            otaComm.CommandText = commandText;
            otaComm.Execute();

            // Refresh reloads the resource after the direct table change.
            otaResource.Refresh();
        }

        /// <summary>
        /// Removed the alternate HardLock.  LockObject should be called immediately after this call.
        /// </summary>
        public void RemoveHardLock()
        {
            _logger.Trace($"RemoveHardLock::");
            // This UPDATE matches on object key and type only, so whoever owns the row, it is
            // handed back to the connected user and session.
            string commandText =
                "Update Locks set LK_USER = '" + EscapeSqlLiteral(_almHelper.otaTDConn.UserName) + "', LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId + "' where LK_OBJECT_KEY = '" + EscapeSqlLiteral(Id) + "' and LK_OBJECT_TYPE = 'RESOURCES'";
            Mercury.TD.Client.Ota.QC9.Command otaComm = _almHelper.otaTDConn.Command as Mercury.TD.Client.Ota.QC9.Command;
            otaComm.CommandText = commandText;
            otaComm.Execute();
        }

        /// <summary>
        /// Each single quote is doubled, so O'Brien becomes O''Brien. Null input returns null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The stash has a single slot, so a second StashState overwrites the first. The COM
        /// objects are kept by reference.
        /// </summary>
        public void StashState()
        {
            _logger.Trace($"StashState::");
            Stash_isNewResource = isNewResource;
            Stash_otaResource = otaResource;
            Stash_isNewResourceFolder = isNewResourceFolder;
            Stash_otaResourceFolder = otaResourceFolder;
        }
        /// <summary>
        /// The stash is not cleared after restoring, so RecoverStash can return to the same state
        /// more than once.
        /// </summary>
        public void RecoverStash()
        {
            _logger.Trace($"RecoverStash::");
            isNewResource = Stash_isNewResource;
            otaResource = Stash_otaResource;
            isNewResourceFolder = Stash_isNewResourceFolder;
            otaResourceFolder = Stash_otaResourceFolder;
        }
    }
}
