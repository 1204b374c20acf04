/*
 * Routes field writes and version-control actions for a component and its steps, parameters and
 * folders. The field-name prefix (CO_, CS_, FP_, FC_) chooses the entity. Values for new entities,
 * or for an entity whose ID matches the one held in VirtualFieldSupport, go to that virtual store.
 * Other values are written straight to the selected OTA object. Check-out, check-in and undo act
 * on the object returned by GetComponentVerCtrl, only when _almHelper reports version control
 * enabled, and check-in posts otaComponent first.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using ACPI = Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

// Additional Usings
using System.ComponentModel.Design;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	#region Component

	public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
	{
		#region IAlmComponentData Members

		/// <summary>
		/// The first matching prefix picks the entity, so "CS_DESCRIPTION" goes to the step branch.
		/// For a new entity the value lives only in VirtualFieldSupport. A name with none of the
		/// four prefixes is logged and thrown as an ArgumentException.
		/// </summary>
		public void SetFieldValue(string fieldName, string value)
		{
			_logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")");
			if (fieldName.StartsWith("CO_")) // Component
			{
				if (isNewComponent)
				{
					VirtualFieldSupport.SetFieldValue(fieldName, value);
				}
				else
				{
					// Runs before otaComponent is read, so its ID and indexer are only used once a
					// component is selected.
					verifyEntitySelected("Component");
					// The IDs are compared as strings. If otaComponent.ID is 42 and the virtual
					// store's CO_ID is "42", the write goes to the virtual store. Otherwise it is
					// set on the OTA object.
					if ((VirtualFieldSupport != null) && (otaComponent.ID.ToString() == VirtualFieldSupport.GetFieldValue("CO_ID")))
					{
						VirtualFieldSupport.SetFieldValue(fieldName, value);
					}
					else
					{
						otaComponent[fieldName] = value;
					}

				}
			}
			else if (fieldName.StartsWith("CS_")) // ComponentStep
			{
				if (isNewComponentStep)
				{
					VirtualFieldSupport.SetFieldValue(fieldName, value);
				}
				else
				{
					verifyEntitySelected("ComponentStep");
					// Same routing as for components, keyed on CS_STEP_ID.
					if ((VirtualFieldSupport != null) && (otaComponentStep.ID.ToString() == VirtualFieldSupport.GetFieldValue("CS_STEP_ID")))
					{
						VirtualFieldSupport.SetFieldValue(fieldName, value);
					}
					else
					{
						otaComponentStep[fieldName] = value;
					}

				}
			}
			else if (fieldName.StartsWith("FP_")) // ComponentParam
			{
				if (isNewComponentParam)
				{
					VirtualFieldSupport.SetFieldValue(fieldName, value);
				}
				else
				{
					verifyEntitySelected("ComponentParam");
					// Same routing, keyed on FP_ID.
					if ((VirtualFieldSupport != null) && (otaComponentParam.ID.ToString() == VirtualFieldSupport.GetFieldValue("FP_ID")))
					{
						VirtualFieldSupport.SetFieldValue(fieldName, value);
					}
					else
					{
						otaComponentParam[fieldName] = value;
					}

				}
			}
			else if (fieldName.StartsWith("FC_")) // ComponentFolder
			{
				if (isNewComponentFolder)
				{
					VirtualFieldSupport.SetFieldValue(fieldName, value);
				}
				else
				{
					verifyEntitySelected("ComponentFolder");
					// Same routing, keyed on FC_ID.
					if ((VirtualFieldSupport != null) && (otaComponentFolder.ID.ToString() == VirtualFieldSupport.GetFieldValue("FC_ID")))
					{
						VirtualFieldSupport.SetFieldValue(fieldName, value);
					}
					else
					{
						otaComponentFolder[fieldName] = value;
					}

				}
			}
			else
			{
				ArgumentException ex = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
				_logger.Error(ex.Message, ex);
				throw ex;
			}


		}

		/// <summary>
		/// Unlike the two-argument overload, this never uses the virtual store. New entities are
		/// rejected outright, and string conversion against the schema field is left to
		/// _almHelper.SetFieldStringRepresentation. An unknown prefix is thrown without being
		/// logged.
		/// </summary>
		public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
		{
			_logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");
			if (fieldName.StartsWith("CO_")) // Component
			{
				if (isNewComponent)
				{
					throw new System.ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");

				}
				_almHelper.SetFieldStringRepresentation(otaComponent, value, schemaField);
			}
			else if (fieldName.StartsWith("CS_")) // ComponentStep
			{
				if (isNewComponentStep)
				{
					throw new System.ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");

				}
				_almHelper.SetFieldStringRepresentation(otaComponentStep, value, schemaField);
			}
			else if (fieldName.StartsWith("FP_")) // ComponentParam
			{
				if (isNewComponentParam)
				{
					throw new System.ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");

				}
				_almHelper.SetFieldStringRepresentation(otaComponentParam, value, schemaField);
			}
			else if (fieldName.StartsWith("FC_")) // ComponentFolder
			{
				if (isNewComponentFolder)
				{
					throw new System.ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");

				}
				_almHelper.SetFieldStringRepresentation(otaComponentFolder, value, schemaField);
			}
			else
			{
				ArgumentException ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
				throw ex;
			}

		}
		/// <summary>
		/// Needs a live, connected TDConnection. The filter is then run as a folder query starting
		/// at the root component folder. The returned items are not used, so any exception raised
		/// by that query is what reaches the caller.
		/// </summary>
		public void VerifyFilter(Dictionary<string, string> filter)
		{
			_logger.Trace("VerifyFilter::filter(" + filter.LogParam() + ")");
			if (_almHelper.otaTDConn == null)
				throw new InvalidOperationException("No TDConnection for Service");
			if (_almHelper.otaTDConn.Connected == false)
				throw new System.InvalidOperationException("Not connected to a project");
			var x = ComponentFolderFilteredItems(filter, _almHelper.otaTDConn.ComponentFolderFactory.Root().ID);
		}
		public bool IsVersionControl()
		{
			_logger.Trace($"IsVersionControl::");
			return _almHelper.IsVersionControlEnabled();
		}
		/// <summary>
		/// The CO_VC_STATUS value is lower-cased before being compared with "checked_out". Disabled
		/// version control gives false. So does any exception while reading the field, which is
		/// logged as a warning.
		/// </summary>
		public bool IsCheckedOut()
		{
			_logger.Trace($"IsCheckedOut::");
			if (_almHelper.IsVersionControlEnabled())

			{
				try
				{
					string c = GetFieldValue("CO_VC_STATUS");
					return c.ToLower().Equals("checked_out");
				}

				catch (Exception e)
				{
					_logger.Warn(e.Message);
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives an empty string when version control is disabled or when reading
		/// CO_VC_CHECKOUT_USER_NAME throws.
		/// </summary>
		public string GetCheckedOutByUser()
		{
			_logger.Trace($"GetCheckedOutByUser::");
			if (_almHelper.IsVersionControlEnabled())
			{
				try
				{
					string c = GetFieldValue("CO_VC_CHECKOUT_USER_NAME");
					return c;
				}

				catch (Exception e)
				{
					_logger.Warn(e.Message);
					return "";
				}
			}
			return "";
		}

		/// <summary>
		/// checkOutPerformed is false for a new component, when version control is disabled, or
		/// when the early return below is taken. It becomes true only after the check-out call
		/// returns without throwing. Failures are logged and rethrown.
		/// </summary>
		public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
		{
			_logger.Trace("CheckOut::comment(" + comment.LogParam() + ")  allowAlreadyCheckedOut(" + allowAlreadyCheckedOut.LogParam() + ")");

			if (isNewComponent)
			{
				checkOutPerformed = false;
				return;
			}

			VersionControl componentVerCtrl = null;
			checkOutPerformed = false;
			if (_almHelper.IsVersionControlEnabled())
			{
				try
				{
					// Only when already-checked-out is allowed: if the check-out user name matches
					// _almHelper.UserId ignoring case, nothing is done. A check-out held by a
					// different user falls through and is attempted.
					if ((allowAlreadyCheckedOut) && (IsCheckedOut()))
					{
						// If user checked out the id, it is the same is as the user id of teh current user
						if (GetCheckedOutByUser().Equals(_almHelper.UserId, StringComparison.OrdinalIgnoreCase))
						{
							_logger.Info("Component is already checked out by current user.");
							return;
						}
					}
					componentVerCtrl = GetComponentVerCtrl();
					componentVerCtrl.CheckOut(comment);

					// If fails above, will generate an exception
					checkOutPerformed = true;
				}

				catch (Exception e)
				{
					_logger.Warn(e.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// With version control, pending otaComponent changes are posted before CheckIn so they
		/// form part of the checked-in version. Without it, the changes are just posted.
		/// </summary>
		public void CheckIn(string comment, bool allowAlreadyCheckedIn)
		{
			_logger.Trace("CheckIn::comment(" + comment.LogParam() + ")  allowAlreadyCheckedIn(" + allowAlreadyCheckedIn.LogParam() + ")");

			VersionControl componentVerCtrl = null;
			if (_almHelper.IsVersionControlEnabled())
			{
				try
				{
					// When allowAlreadyCheckedIn is set, an item that is not checked out is left
					// alone rather than passed to CheckIn.
					if ((allowAlreadyCheckedIn) && (!IsCheckedOut()))
					{
						_logger.Info("Component is already checked in.");
						return;
					}
					componentVerCtrl = GetComponentVerCtrl();
					this.otaComponent.Post();
					componentVerCtrl.CheckIn(comment);
				}

				catch (Exception e)
				{
					_logger.Warn(e.Message);
					throw;
				}
			}
			else
			{
				this.otaComponent.Post();
			}

		}

		/// <summary>
		/// Discards the current check-out through the version-control object. Nothing happens when
		/// version control is disabled. Errors are logged and rethrown.
		/// </summary>
		public void UndoCheckOut(bool allowAlreadyCheckedIn)
		{
			_logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + allowAlreadyCheckedIn.LogParam() + ")");

			VersionControl componentVerCtrl = null;
			if (_almHelper.IsVersionControlEnabled())
			{
				try
				{
					if ((allowAlreadyCheckedIn) && (!IsCheckedOut()))
					{
						_logger.Info("Req is already checked in.");
						return;
					}
					componentVerCtrl = GetComponentVerCtrl();
					componentVerCtrl.UndoCheckout();
				}

				catch (Exception e)
				{
					_logger.Warn(e.Message);
					throw;
				}
			}

		}

		#endregion IAlmComponentData Members

		#region ISystemEntitySupport Members

		/// <summary>
		/// Any exception while reading IsLocked, including a null otaComponent, is swallowed and
		/// reported as unlocked.
		/// </summary>
		public bool IsLocked()
		{
			_logger.Trace("IsLocked::");
			try
			{
				return otaComponent.IsLocked;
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
				if (otaComponent == null)
				{
					// new component
					return;
				}

				// A true result is only logged, as a data refresh for this Id. Exceptions from
				// locking are logged as errors and rethrown.
				var lockrslt = otaComponent.LockObject();
				if (lockrslt)
					_logger.Debug("LockObject refreshed data ReqId(" + this.Id + ")");
			}
			catch (Exception e)
			{
				_logger.Error("LockObject threw an exception", e);
				throw;
			}
		}
		#endregion ISystemEntitySupport Members
	}

	#endregion Component

}
