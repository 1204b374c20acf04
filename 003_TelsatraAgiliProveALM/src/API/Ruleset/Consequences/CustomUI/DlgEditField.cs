/*
 * Lets a user edit a chosen set of fields of the current ruleset entity and writes the edited
 * values back when Apply is pressed. The constructor picks a field schema by the entity's module
 * name, binds each requested FieldInfo to that schema, reads its current value and passes both to
 * an embedded PnlEditFields panel. The panel reports through ApplySetEnabled whether Apply should
 * be enabled. On Apply, each collected name/value pair is written through the system entity
 * support when the name is in the schema, or straight to the ruleset entity otherwise, and the
 * dialog closes with OK.
 */
#region " Imports "
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using static Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI.PnlEditFields;
using IRulesetContext = Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IRulesetContext;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Exceptions;

using Mercury.TD.Client.Ota.QC9;
#endregion

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI
{
	/*----- class DlgEditField -----*/

	public class DlgEditField : Form
	{
		#region " Vars, Properties "

		private IAlmHelper _almHelper = null;
		private PnlEditFields ucFields = null;
		private Panel pnlFieldsHolder;
		private Button btnApply;
		private Button btnCancel;
		private IALMSystemSupport _almSystemSupport = null;
		private IRulesetEntity _rulesetEntity = null;

		TDConnection _otaTDConn = null;
		private IRulesetContext _rulesetContext = null;
		private string _almModule = null;       // Req, Comp, Res, Test, TestSet, Run, Defect
		private Dictionary<string, object> _parameters = null;
		/// <summary>
		/// Schema chosen in the constructor from the module name; it is used to set up every field
		/// and to route each write in btnApply_Click.
		/// </summary>
		private List<IALMSchemaField> _almSchema = null;
		private string _fieldChange = "";		// "To original value", "Ruleset/script changes", "Operator changes"

		private System.ComponentModel.IContainer components = null;

		#endregion

		#region " Constructor "

		/// <summary>
		/// parameters must hold a "FieldChange" entry and a "Fields" entry of type
		/// List&lt;FieldInfo&gt;; a missing key throws KeyNotFoundException and a wrong type throws
		/// InvalidCastException.
		/// </summary>
		public DlgEditField(IALMSystemSupport almSystemSupport, IRulesetEntity rulesetEntity, Dictionary<string, object> parameters)
		{
			// Must run first: pnlFieldsHolder is created here, and its size is used below to size
			// the field panel.
			InitializeComponent();
			_almSystemSupport = almSystemSupport;
			_almHelper = almSystemSupport.AlmHelper;
			_rulesetEntity = rulesetEntity;
			_otaTDConn = _almSystemSupport.AlmHelper.otaTDConn;		// CS16895-1
			
			_rulesetContext = rulesetEntity.RulesetContext;
			_almModule = _rulesetEntity.Name;			// Req, Comp, Res, Test, TestSet, Run, Defect
			_parameters = parameters;

			// Module names not listed here leave _almSchema null. Resource, Component and Test
			// take the first schema of the returned list, Req asks for the "Undefined" schema, and
			// the other three pass their own module name.
			switch (_almModule)
			{
				case ("Req"):
					_almSchema = _almSystemSupport.RequirementSystemEntitySupport.GetSchema("Undefined");
					break;

				case ("Resource"):
					_almSchema = _almSystemSupport.ResourceSystemEntitySupport.GetResourceSchemas()[0];
					break;

				case ("Component"):
					_almSchema = _almSystemSupport.ComponentSystemEntitySupport.GetSchemas()[0];
					break;

				case ("Test"):
					_almSchema = _almSystemSupport.TestSystemEntitySupport.GetTestSchemas()[0];
					break;

				case ("TestSet"):
					_almSchema = _almSystemSupport.TestSetSystemEntitySupport.GetSchema(_almModule);
					break;

				case ("Run"):
					_almSchema = _almSystemSupport.RunSystemEntitySupport.GetSchema(_almModule);
					break;

				case ("Defect"):
					_almSchema = _almSystemSupport.DefectSystemEntitySupport.GetSchema(_almModule);
					break;
			}

			ucFields = new PnlEditFields(_rulesetContext);
			ucFields._rulesetEntity = _rulesetEntity;
			ucFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			ucFields.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			ucFields.Location = new System.Drawing.Point(0, 0);
			ucFields.Name = "ucFields";
			ucFields.Size = new System.Drawing.Size(pnlFieldsHolder.Width, pnlFieldsHolder.Height);
			ucFields.TabIndex = 4;

			ucFields._otaTDConn = _otaTDConn;
			ucFields._almModule = _almModule;

			// Subscribed before any field is added, so that the UpdateApplyEnabled call at the end
			// can reach btnApply.
			ucFields.ApplySetEnabled += UcFields_ApplySetEnabled;
			_fieldChange = parameters["FieldChange"].ToString();
			ucFields._fieldChange = _fieldChange;

			List<FieldInfo> fields = (List<FieldInfo>)_parameters["Fields"];
			foreach (FieldInfo fld in fields)
			{
				string fldValue = "";
				// Binds the field to its schema entry; almSchemaField is read right after this, so
				// Setup has to come first.
				fld.Setup(_almSchema);

				// For fields of ALMType 4, the connection's IgnoreHtmlFormat flag is raised for
				// this one read only and lowered again, so reads of other types run with it off.
				if (fld.almSchemaField.ALMType == 4)
				{
					_otaTDConn.IgnoreHtmlFormat = true;
					fldValue = ((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).GetFieldValue(fld.almSchemaField.ALMFldName, fld.almSchemaField);
					_otaTDConn.IgnoreHtmlFormat = false;
				}
				else
				{
					fldValue = ((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).GetFieldValue(fld.almSchemaField.ALMFldName, fld.almSchemaField);
				}

				// Stored before AddField so the field carries its starting value into the panel.
				fld.OriginalValue = fldValue;
				ucFields.AddField(fld, fldValue);
			}

			pnlFieldsHolder.Controls.Add(ucFields);

			ucFields.UpdateApplyEnabled();          // Apply Enabled depends on change
		}

		/// <summary>
		/// Passes the panel's enable or disable decision straight to the Apply button.
		/// </summary>
		private void UcFields_ApplySetEnabled(object sender, bool e)
		{
			btnApply.Enabled = e;
		}

		#endregion

		#region " Event Handlers "

		/*----- method btnApply_Click() -- Used to apply the data in the User Interface to... ----------*/

		private void btnApply_Click(object sender, EventArgs e)
		{
			// Keys are field names, matched against ALMFldName below; values are the edited
			// strings.
			Dictionary<string, string> editedData = ucFields.CollectData();

			foreach (KeyValuePair<string, string> kvp in editedData)
			{
				string value = kvp.Value;
				// Exact, case-sensitive name match against the schema; names not found fall
				// through to the ruleset entity's own SetFieldValue.
				IALMSchemaField schemaField = _almSchema.FirstOrDefault(o => o.ALMFldName.Equals(kvp.Key));

				if (schemaField != null)
				{
					switch (schemaField.ALMType)
					{
						case (8):                       // Text
							// Non-empty values of this type are reduced with GetTextBefore(" : ")
							// before saving; null or empty values are saved as they are.
							if (!(string.IsNullOrEmpty(value)))
								value = value.GetTextBefore(" : ");
							break;

						default:
							break;
					}

					((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).SetFieldValue(kvp.Key, value, schemaField);
				}
				else
				{
					_rulesetEntity.SetFieldValue(kvp.Key, value);
				}
			}
			
			// OK is set before closing so a caller reading DialogResult knows the values were
			// written.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/*----- method btnCancel_Click() -- Used to handle click events for the Cancel button ----------*/

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Cancel writes nothing back; it differs from Apply only in the result it sets.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		#endregion

		#region " Designer "

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pnlFieldsHolder = new System.Windows.Forms.Panel();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pnlFieldsHolder
			// 
			this.pnlFieldsHolder.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlFieldsHolder.Location = new System.Drawing.Point(2, 3);
			this.pnlFieldsHolder.Name = "pnlFieldsHolder";
			this.pnlFieldsHolder.Size = new System.Drawing.Size(795, 392);
			this.pnlFieldsHolder.TabIndex = 0;
			// 
			// btnApply
			// 
			this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnApply.Location = new System.Drawing.Point(632, 415);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.TabIndex = 1;
			this.btnApply.Text = "Apply";
			this.btnApply.UseVisualStyleBackColor = true;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(713, 415);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// DlgEditField
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.pnlFieldsHolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "DlgEditField";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DlgEditField";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
