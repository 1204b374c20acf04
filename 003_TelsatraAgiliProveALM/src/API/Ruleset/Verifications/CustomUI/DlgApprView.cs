/*
 * Modal dialog that lists ALM entities of the current module, limited to the selected folder or
 * test set where there is one, lets the user check rows, and drives each checked entity through
 * the ruleset's "Master" state machine to the state named by the chosen approver view. Setup must
 * run before the dialog is shown. It sets the module's base filter, its fixed id and name columns,
 * the saved column preference and the schema, and it throws UIActionResponseException for
 * selections it does not support. ResetList loads rows using the shared _filter and _tableFields.
 * btnApply_Click calls RunStateMachine for each checked row and logs the results.
 * ICustomUI.ShowDialog then restores the transaction variables and points the module's data object
 * back at the original item. Column choices and widths are saved per module as a user project
 * preference when the form closes.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
	public partial class DlgApprView : Form, ICustomUI
	{
		private IRulesetContext _rulesetContext = null;
		private TDConnection _otaTDConn = null;
		/// <summary>
		/// Module name from Setup. The TestSet non-folder branch replaces it with "Run", and every
		/// later switch dispatches on the replaced value.
		/// </summary>
		private string _almModule = null;
		private AbstractRulesetEntity _rulesetEntity = null;
		private IAlmHelper _almHelper = null;
		/// <summary>
		/// Filter entries fixed by Setup, such as the folder or test set restriction.
		/// btnFilter_Click rebuilds _filter from these, so user filters never remove them.
		/// </summary>
		private Dictionary<string, string> _baseFilter = new Dictionary<string, string>();
		/// <summary>
		/// Filter passed to GetApproverViewEntityList: the base entries plus whatever the filter
		/// dialog last returned.
		/// </summary>
		private Dictionary<string, string> _filter = new Dictionary<string, string>();
		/// <summary>
		/// Transaction variables captured at Setup. ICustomUI.ShowDialog writes them back after the
		/// state machine runs.
		/// </summary>
		private Dictionary<string, string> _transVars = new Dictionary<string, string>();
		/// <summary>
		/// OTA object selected when Setup ran: a folder, test set or defect, depending on
		/// _almModule. ICustomUI.ShowDialog casts it back to that type.
		/// </summary>
		private object _selectedItem = null;
		/// <summary>
		/// Columns shown in lvItems, in order, so entry i matches list column i. Setup's defaults
		/// and btnSelectFields_Click keep the id field first, and btnApply_Click reads that id from
		/// each row's Text.
		/// </summary>
		private List<TableField> _tableFields = new List<TableField>();
		private IModelFactory<IALMSchemaField> _schemaFieldFactory = null;
		private List<IALMSchemaField> _schema = null;
		/// <summary>
		/// The module's id and name fields. They always lead the column list and are passed to the
		/// field selector as excluded fields.
		/// </summary>
		private List<string> _excludeFields = null;
		/// <summary>
		/// Approver views as (Name, DisplayName) pairs. The combo shows DisplayName, or Name when
		/// DisplayName is empty, and lookups match the combo text against either one.
		/// </summary>
		private List<(string Name, string DisplayName)> AppViewNames = null;



		public DlgApprView()
		{
			InitializeComponent();

			// Selects "20". This fires cboMaxRecords_SelectedIndexChanged before Setup runs, and
			// the handler does nothing because no approval type is selected yet.
			cboMaxRecords.SelectedIndex = 1;
			_schemaFieldFactory = new ModelFactory<ALMSchemaField>();
		}

		public void Setup(Object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
		{
			// Transaction variables are copied before anything else, so ShowDialog can restore
			// exactly these values later.
			var varNames = rulesetContext.GetVariableNames(RulesetVarType.Transaction);
			foreach (var v in varNames)
			{
				_transVars.Add(v, rulesetContext.GetVariable(v, RulesetVarType.Transaction));
			}
			_otaTDConn = (TDConnection)otaTDConn;
			_rulesetContext = rulesetContext;
			_almModule = almModule;
			_rulesetEntity = (AbstractRulesetEntity)_rulesetContext.GetRulesetEntity(_almModule);

			// Each module branch below sets the filter, the selected item, the fixed columns, the
			// column list and the schema. The column list is either the saved preference or the
			// defaults: id at width 100 and name at width 300.
			var almSystemSupport = ((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).ALMSystemSupport;
			_tableFields.Clear();
			_almHelper = ((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).ALMSystemSupport.AlmHelper;

			switch (_almModule)
			{
				case "Req":
					var oReq = ((AlmReqData)_almHelper.AlmReqData).GetOtaReq();
					_filter.Add("RQ_FATHER_NAME", "^" + oReq.Path + "^");
					_selectedItem = oReq;
					_excludeFields = new List<string>() { "RQ_REQ_ID", "RQ_REQ_NAME" };
					var reqFldList = almSystemSupport.GetUserProjectPreference("AV-REQ-FIELDS");
					if (string.IsNullOrEmpty(reqFldList))
					{
						_tableFields.Add(new TableField() { FldName = "RQ_REQ_ID", ColWidth = 100 });
						_tableFields.Add(new TableField() { FldName = "RQ_REQ_NAME", ColWidth = 300 });
					}
					else
					{
						// A saved preference replaces the defaults completely. Saved fields no
						// longer in _schema are dropped by UpdateUI.
						_tableFields = JsonConvert.DeserializeObject<List<TableField>>(reqFldList);
					}
					_schema = almSystemSupport.AlmHelper.GetSortedSchema("REQ", _schemaFieldFactory, null);
					var showRQBM = almSystemSupport.RulesetContext.GetVariable("REQ_SHOW_RQBM");
					var reqBMStyle = true;
					// With REQ_SHOW_RQBM set to "N", RQ_RBT_ fields are dropped from the schema. A
					// saved column list that still names one loses that column in UpdateUI.
					if (showRQBM.ToUpper().Equals("N")) reqBMStyle = false;
					if (!reqBMStyle)
					{
						_schema = _schema.Where(o => !o.ALMFldName.StartsWith("RQ_RBT_")).
							ToList();
					}
					break;

				case "Resource":
					var resData = _almHelper.AlmResourceData;
					// Only a resource folder is accepted. Any other resource selection throws a
					// FailedShowMessage response.
					if (resData.IsFolder())
					{
						var oRes = ((AlmResourceData)resData).GetOtaResourceFolder();
						_filter.Add("RSC_FOLDER_NAME", "^" + oRes.Path + "^");
						_selectedItem = oRes;
						_excludeFields = new List<string>() { "RSC_ID", "RSC_NAME" };
						var resFldList = almSystemSupport.GetUserProjectPreference("AV-RESOURCE-FIELDS");
						if (string.IsNullOrEmpty(resFldList))
						{
							_tableFields.Add(new TableField() { FldName = "RSC_ID", ColWidth = 100 });
							_tableFields.Add(new TableField() { FldName = "RSC_NAME", ColWidth = 300 });
						}
						else
						{
							_tableFields = JsonConvert.DeserializeObject<List<TableField>>(resFldList);
						}
						_schema = _almHelper.GetSortedSchema("RESOURCES", _schemaFieldFactory, null);
					}
					else
					{
						throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "You can't run Appovers View from non Resource Folder");
					}
					break;

				case "Component":
					var compData = (AlmComponentData)_almHelper.AlmComponentData;
					// A component folder qualifies only when its ID is not int.MaxValue. Any other
					// selection is rejected.
					if (compData.IsFolder() && compData.GetOtaComponentFolder().ID != int.MaxValue)
					{
						var oComp = compData.GetOtaComponentFolder();
						_filter.Add("CO_FOLDER_ID", "^" + oComp.Path + "^");
						_selectedItem = oComp;
						_excludeFields = new List<string>() { "CO_ID", "CO_NAME" };
						var compFldList = almSystemSupport.GetUserProjectPreference("AV-COMPONENT-FIELDS");
						if (string.IsNullOrEmpty(compFldList))
						{
							_tableFields.Add(new TableField() { FldName = "CO_ID", ColWidth = 100 });
							_tableFields.Add(new TableField() { FldName = "CO_NAME", ColWidth = 300 });
						}
						else
						{
							_tableFields = JsonConvert.DeserializeObject<List<TableField>>(compFldList);
						}
						_schema = _almHelper.GetSortedSchema("COMPONENT", _schemaFieldFactory, null);
					}
					else
					{
						throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "You can't run Appovers View from non Component Folder");
					}
					break;
				case "Test":
					var testData = (AlmTestData)_almHelper.AlmTestData;
					if (testData.IsFolder())
					{
						try
						{
							// Reading AL_ITEM_ID acts as a check. If it throws, the folder is
							// treated as not being a Test Plan folder and the selection is
							// rejected.
							var itemId = testData.GetFieldValue("AL_ITEM_ID");
						}
						catch
						{
							throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "You can't run Appovers View from non Test Plan Folder");
						}

						var oTest = testData.GetOtaTestFolder();
						_filter.Add("TS_SUBJECT", "^" + oTest.Path + "^");
						_selectedItem = oTest;
						_excludeFields = new List<string>() { "TS_TEST_ID", "TS_NAME" };
						var tstFldList = almSystemSupport.GetUserProjectPreference("AV-TEST-FIELDS");
						if (string.IsNullOrEmpty(tstFldList))
						{
							_tableFields.Add(new TableField() { FldName = "TS_TEST_ID", ColWidth = 100 });
							_tableFields.Add(new TableField() { FldName = "TS_NAME", ColWidth = 300 });
						}
						else
						{
							_tableFields = JsonConvert.DeserializeObject<List<TableField>>(tstFldList);
						}
						_schema = _almHelper.GetSortedSchema("TEST", _schemaFieldFactory, null);
					}
					else
					{
						throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "You can't run Appovers View from non Test Plan Folder");
					}
					break;
				case "TestSet":
					var tstSetData = (AlmTestSetData)_almHelper.AlmTestSetData;
					if (tstSetData.IsFolder())
					{
						try
						{
							// Same check as the Test case, using CF_ITEM_ID to confirm a Test Lab
							// folder.
							var itemId = tstSetData.GetFieldValue("CF_ITEM_ID");
						}
						catch
						{
							throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "You can't run Appovers View from non Test Set Folder");
						}

						var oTstSet = tstSetData.GetOtaTestSetFolder();
						_filter.Add("CY_FOLDER_ID", "^" + oTstSet.Path + "^");
						_selectedItem = oTstSet;
						_excludeFields = new List<string>() { "CY_CYCLE_ID", "CY_CYCLE" };
						var run_tstSetFldList = almSystemSupport.GetUserProjectPreference("AV-TESTSET-FIELDS");
						if (string.IsNullOrEmpty(run_tstSetFldList))
						{
							_tableFields.Add(new TableField() { FldName = "CY_CYCLE_ID", ColWidth = 100 });
							_tableFields.Add(new TableField() { FldName = "CY_CYCLE", ColWidth = 300 });
						}
						else
						{
							_tableFields = JsonConvert.DeserializeObject<List<TableField>>(run_tstSetFldList);
						}
						_schema = _almHelper.GetSortedSchema("CYCLE", _schemaFieldFactory, null);
					}
					else
					{
						// A test set that is not a folder switches the dialog to that test set's
						// runs. The filter uses the test set ID, and the module becomes "Run" with
						// the Run ruleset entity, run columns and run schema.
						var oTest = tstSetData.GetOtaTestSet();

						_filter.Add("RN_CYCLE_ID", oTest.ID.ToString());
						_selectedItem = oTest;
						// From here on, ShowDialog, btnApply_Click, btnFilter_Click and
						// FormClosing all take their Run branches.
						_almModule = "Run";
						_rulesetEntity = (AbstractRulesetEntity)_rulesetContext.GetRulesetEntity("Run");
						_excludeFields = new List<string>() { "RN_RUN_ID", "RN_RUN_NAME" };
						var run_tstSetFldList = almSystemSupport.GetUserProjectPreference("AV-RUN-FIELDS");
						if (string.IsNullOrEmpty(run_tstSetFldList))
						{
							_tableFields.Add(new TableField() { FldName = "RN_RUN_ID", ColWidth = 100 });
							_tableFields.Add(new TableField() { FldName = "RN_RUN_NAME", ColWidth = 300 });
						}
						else
						{
							_tableFields = JsonConvert.DeserializeObject<List<TableField>>(run_tstSetFldList);
						}
						_schema = _almHelper.GetSortedSchema("RUN", _schemaFieldFactory, null);
					}
					break;
				// Defects get no base filter, so no folder restriction is added to _filter.
				case "Defect":
					var defData = (AlmDefectData)_almHelper.AlmDefectData;
					var oDef = defData.GetOtaDefect();
					_selectedItem = oDef;
					
					_almModule = "Defect";
					_excludeFields = new List<string>() { "BG_BUG_ID", "BG_SUMMARY" };
					var defFldList = almSystemSupport.GetUserProjectPreference("AV-DEFECT-FIELDS");
					if (string.IsNullOrEmpty(defFldList))
					{
						_tableFields.Add(new TableField() { FldName = "BG_BUG_ID", ColWidth = 100 });
						_tableFields.Add(new TableField() { FldName = "BG_SUMMARY", ColWidth = 300 });
					}
					else
					{
						_tableFields = JsonConvert.DeserializeObject<List<TableField>>(defFldList);
					}
					_schema = _almHelper.GetSortedSchema("BUG", _schemaFieldFactory, null);
					break;
			}
			// Keeps a copy of the Setup filter so btnFilter_Click can rebuild _filter from it.
			foreach (var k in _filter.Keys)
			{
				_baseFilter.Add(k, _filter[k]);
			}

			// Runs after the switch because _rulesetEntity may have been replaced by the Run
			// entity. UpdateUI then needs both _schema and _tableFields to be set.
			updateAppViewTypes();

			UpdateUI();
		}

		private void updateAppViewTypes()
		{
			// Captured before Items.Clear, so Apply More can restore the previous choice when it
			// refreshes the list of views.
			var currSelectedItem = cboAppViewType.Text;

			AppViewNames = ((IAlmRulesetEntity)_rulesetEntity).GetApproverViewNames();
			cboAppViewType.Items.Clear();
			foreach (var avn in AppViewNames)
			{
				// The combo is Sorted, so item positions differ from AppViewNames. For that reason
				// every lookup goes by text, never by index.
				cboAppViewType.Items.Add(string.IsNullOrEmpty(avn.DisplayName)?avn.Name:avn.DisplayName);
			}
			// Restores the old selection only if a view with that Name or DisplayName still
			// exists. Otherwise the combo stays empty.
			if (AppViewNames.Where(x => x.Name.Equals(currSelectedItem) || x.DisplayName.Equals(currSelectedItem)).Count() > 0)
			{ 
				cboAppViewType.Text = currSelectedItem;
			}
		}

		private void UpdateUI()
		{
			lvItems.Columns.Clear();
			// Drops any column whose field is missing from the schema, for example a saved
			// preference naming a field that is no longer there. This guarantees the First call
			// below finds a match.
			_tableFields.RemoveAll(tf => !_schema.Any(o => o.ALMFldName.Equals(tf.FldName)));

			foreach (var tf in _tableFields)
			{
				// The column header is the field's user label from the schema, and the width comes
				// from _tableFields.
				var colText = _schema.First(o => o.ALMFldName.Equals(tf.FldName)).ALMUserLabel;
				lvItems.Columns.Add(new ColumnHeader() { Text = colText, Width = tf.ColWidth });
			}
		}

		CustomDialogResult ICustomUI.ShowDialog()
		{
			// Modal call that returns when the form closes. Its DialogResult is not inspected, and
			// Success is returned in every case.
			var result = ShowDialog();
			// Clears local variables and restores the transaction variables captured in Setup,
			// replacing values set during the runs, such as NewState.
			_rulesetContext.ResetLocalVariables();
			foreach (var kv in _transVars)
			{
				_rulesetContext.SetVariable(kv.Key, kv.Value, RulesetVarType.Transaction);
			}
			// Points the module's data object back at the item selected when Setup ran, because
			// btnApply_Click moves it to each row with AlmSetup.
			switch (_almModule)
			{
				case "Req":
					((AlmReqData)_almHelper.AlmReqData).AlmOtaSetup((Req)_selectedItem);
					break;
				case "Resource":
					var resFldFId = ((QCResourceFolder)_selectedItem)["RFO_ID"].ToString();
					((AlmResourceData)_almHelper.AlmResourceData).AlmResourceFolderSetup(resFldFId);
					break;
				case "Component":
					var compFldFId = ((ComponentFolder)_selectedItem)["FC_ID"].ToString();
					((AlmComponentData)_almHelper.AlmComponentData).AlmComponentFolderSetup(compFldFId);
					break;
				case "Test":
					var tstPlanFldFId = ((TestFolder)_selectedItem)["AL_ITEM_ID"].ToString();
					((AlmTestData)_almHelper.AlmTestData).AlmTestFolderSetup(tstPlanFldFId);
					break;
				case "TestSet":
					var tstLabFldFId = ((TestLabFolder)_selectedItem)["CF_ITEM_ID"].ToString();
					((AlmTestSetData)_almHelper.AlmTestSetData).AlmTestLabFolderSetup(tstLabFldFId);
					break;
				// "Run" comes from the TestSet non-folder branch of Setup. Here _selectedItem is
				// the TestSet, and the test set data object is reset to its ID.
				case "Run":
					var tstSetId = ((TestSet)_selectedItem).ID.ToString();
					((AlmTestSetData)_almHelper.AlmTestSetData).AlmSetup(tstSetId);
					break;
				case "Defect":
					var defId = ((Bug)_selectedItem).ID.ToString();
					((AlmDefectData)_almHelper.AlmDefectData).AlmSetup(defId);
					break;
			}
			return CustomDialogResult.Success;
		}

		private void cboAppViewType_SelectedIndexChanged(object sender, EventArgs e)
		{
			ResetList();
		}

		private void ResetList()
		{
			lvItems.Items.Clear();

			// With no approval type chosen, the list stays empty.
			if (string.IsNullOrEmpty(cboAppViewType.Text)) return;

			var approverView = ((IAlmRulesetEntity)_rulesetEntity).GetApproverView(cboAppViewType.Text);
			var maxRecs = 20;
			// cboMaxRecords offers only numeric entries and one is selected in the constructor, so
			// this yields 10, 20, 50, 100 or 250.
			int.TryParse(cboMaxRecords.Text.ToString(), out maxRecs);

			var fields = new List<string>();
			// Fields are requested in _tableFields order, so each returned element lines up with
			// its column.
			fields.AddRange(_tableFields.Select(o => o.FldName).ToList());

			// The combo text may be a DisplayName. The lookup converts it back to the view's Name
			// before querying.
			var appViewItems = approverView.GetApproverViewEntityList(AppViewNames.FirstOrDefault(x => x.Name.Equals(cboAppViewType.Text) || x.DisplayName.Equals(cboAppViewType.Text)).Name, fields, _filter, maxRecs, 1);
			foreach (var avi in appViewItems)
			{
				// Element 0 becomes the row text, which is the first column and the id field. The
				// remaining elements become subitems in column order.
				var lvitem = lvItems.Items.Add(avi.Elements[0]);
				for (var i = 1; i < avi.Elements.Count(); i++)
				{
					lvitem.SubItems.Add(avi.Elements[i]);
				}
			}
		}

		private void btnApply_Click(object sender, EventArgs e)
		{

			// Nothing is processed unless at least one row is checked.
			if (lvItems.CheckedItems.Count == 0)
			{
				MessageBox.Show("You must have at least one record selected to apply.", "Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// Switches to the log panel and disables Close and Apply More until every checked row
			// has been processed.
			pnlSelect.Visible = false;
			lbResults.Items.Clear();
			btnClose.Enabled = false;
			btnApplyMore.Enabled = false;
			pnlLog.Visible = true;

			// Transitions always use the "Master" state machine. Its name is published as a global
			// variable, and the selected view's Name is set as the NewState transaction variable.
			var sm = "Master";
			var stateMachine = _rulesetEntity.GetStateMachine(sm);
			_rulesetContext.SetVariable("@StateMachineName@", sm, RulesetVarType.Global);
			_rulesetContext.SetVariable("NewState", AppViewNames.FirstOrDefault(x => x.Name.Equals(cboAppViewType.Text) || x.DisplayName.Equals(cboAppViewType.Text)).Name, RulesetVarType.Transaction);

			var approverView = ((IAlmRulesetEntity)_rulesetEntity).GetApproverView(cboAppViewType.Text);

			var field = new StringBuilder();
			var entityType = "";
			var count = 0;
			// Progress counts rows started. With 3 checked rows, Maximum is 3 and Value becomes 1,
			// 2 and 3, each set before its row runs, skipped rows included.
			pbStatus.Maximum = lvItems.CheckedItems.Count;
			foreach (ListViewItem lvi in lvItems.CheckedItems)
			{
				count++;
				pbStatus.Value = count;
				var id = lvi.Text;

				var currentState = "";
				switch (_almModule)
				{
					case "Req":
						var reqData = _almHelper.AlmReqData;
						// StashState saves the data object's current position so RecoverStash can
						// restore it after the row. AlmSetup then moves the object to the row's
						// id.
						reqData.StashState();
						reqData.AlmSetup(id);
						// A checked-out entity is logged as failed together with the user holding
						// it, and the state machine is not run for it.
						if (reqData.IsCheckedOut())
						{
							lbResults.Items.Add("Id <" + id + "> Failed...");
							lbResults.Items.Add("    Already Check Out by " + reqData.GetCheckedOutByUser());
							continue;
						}
  					    entityType = "Req";
						// The current state is read from the field that the entity's field mapping
						// assigns to the state machine's status field.
						currentState = reqData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "Resource":
						var resData = _almHelper.AlmResourceData;
						resData.StashState();
						resData.AlmSetup(id);
						if (resData.IsCheckedOut())
						{
							lbResults.Items.Add("Id <" + id + "> Failed...");
							lbResults.Items.Add("    Already Check Out by " + resData.GetCheckedOutByUser());
							continue;
						}
						entityType = "Resource";
						currentState = resData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "Component":
						var compData = _almHelper.AlmComponentData;
						compData.StashState();
						compData.AlmSetup(id);
						if (compData.IsCheckedOut())
						{
							lbResults.Items.Add("Id <" + id + "> Failed...");
							lbResults.Items.Add("    Already Check Out by " + compData.GetCheckedOutByUser());
							continue;
						}
						entityType = "Component";
						currentState = compData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "Test":
						var tstData = _almHelper.AlmTestData;
						tstData.StashState();
						tstData.AlmSetup(id);
						if (tstData.IsCheckedOut())
						{
							lbResults.Items.Add("Id <" + id + "> Failed...");
							lbResults.Items.Add("    Already Check Out by " + tstData.GetCheckedOutByUser());
							continue;
						}
						entityType = "Test";
						currentState = tstData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "TestSet":
						// TestSet, Run and Defect rows are not checked for checkout.
						var tstSetData = _almHelper.AlmTestSetData;
						tstSetData.StashState();
						tstSetData.AlmSetup(id);
						entityType = "TestSet";
						currentState = tstSetData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "Run":
						var runData = _almHelper.AlmRunData;
						runData.StashState();
						runData.AlmSetup(id);
						entityType = "Run";
						currentState = runData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
					case "Defect":
						var defData = _almHelper.AlmDefectData;
						defData.StashState();
						defData.AlmSetup(id);
						entityType = "Defect";
						currentState = defData.GetFieldValue(_rulesetEntity.FieldMapping.GetFieldName(stateMachine.StatusField));
						break;
				}
				var addlText = "";
				try
				{
					var currSelectedItem = cboAppViewType.Text;
					var appView = AppViewNames.FirstOrDefault(x => x.Name.Equals(currSelectedItem) || x.DisplayName.Equals(currSelectedItem));
					var svName = appView.Name;
					// The target state is the selected view's Name. addlText returns either the
					// post-processing messages or the reason for failure.
					var rc = RunStateMachine(_rulesetEntity.SystemEntitySupport, stateMachine, entityType, currentState, svName, out addlText);
					if (rc)
					{
						lbResults.Items.Add("Id <" + id + "> Complete...");
						if (!string.IsNullOrEmpty(addlText))
						{
							lbResults.Items.Add("    " + addlText);
						}
					}
					else
					{
						lbResults.Items.Add("Id <" + id + "> Failed...");
						if (!string.IsNullOrEmpty(addlText))
						{
							lbResults.Items.Add("    " + addlText);
						}
					}
				}
				catch (Exception ex)
				{
					// An exception from one row is logged with its full text, and the loop moves
					// on to the next row.
					lbResults.Items.Add("Id <" + id + "> Exception");
					lbResults.Items.Add("    " + ex.ToString());
				}

				// Repaints so the log shows progress while the loop still holds the UI thread.
				lbResults.Refresh();
				// Restores the data object position stashed before this row.
				switch (_almModule)
				{
					case "Req":
						var reqData = _almHelper.AlmReqData;
						reqData.RecoverStash();
						break;
					case "Resource":
						var resData = _almHelper.AlmResourceData;
						resData.RecoverStash();
						break;
					case "Component":
						var compData = _almHelper.AlmComponentData;
						compData.RecoverStash();
						break;
					case "Test":
						var tstData = _almHelper.AlmTestData;
						tstData.RecoverStash();
						break;
					case "TestSet":
						var tstSetData = _almHelper.AlmTestSetData;
						tstSetData.RecoverStash();
						break;
					case "Run":
						var runData = _almHelper.AlmRunData;
						runData.RecoverStash();
						break;
					case "Defect":
						var defData = _almHelper.AlmDefectData;
						defData.RecoverStash();
						break;
				}
			}
			btnClose.Enabled = true;
			btnApplyMore.Enabled = true;
			return;
		}

		/// <summary>
		/// Returns true when the transition ran, or when a UI action response was handled as TRUE.
		/// Returns false when the transition is not allowed, was cancelled, or failed with another
		/// response type. The loop repeats only when the handled response is CONTINUE.
		/// </summary>
		public bool RunStateMachine(ISystemEntitySupport systemEntitySupport, IStateMachine stateMachine, string entityType, string currentStatus, string selectedStatus, out string addlText)
		{
			bool returnValue;
			// Lock state before the run. After a failure or cancel, the entity is posted or
			// refreshed only if this run is what locked it.
			bool entityIsLocked = systemEntitySupport.IsLocked();

			while(true)
			{
				try
				{

					if (stateMachine.VerifyTransitionAllowed(currentStatus, selectedStatus))
					{
						stateMachine.RunStateMachine(currentStatus, selectedStatus);
						// Each post-processing message becomes an indented "Name : Description"
						// line in addlText. For example, two messages give two lines.
						if (_rulesetContext.GetPostProcessingMessageCount() > 0)
						{
							StringBuilder msgText = new StringBuilder();
							List<Telsatra.AgiliProve.Core.API.Models.PostProcessMessage> postProcessMessages = _rulesetContext.GetPostProcessingMessages();
							foreach (Core.API.Models.PostProcessMessage ppm in postProcessMessages)
							{
								msgText.AppendLine("  " + ppm.Name + " : " + ppm.Description);
							}
							addlText = msgText.ToString();
							postProcessMessages.Clear();
							returnValue = true;
							break;
						}
					}
					else
					{
						addlText = "Your account is not allowed to make the transition";
						returnValue = false;
						break;
					}

					// An allowed transition with no messages counts as success with empty text.
					addlText = "";
					returnValue = true;
				}
				catch (UIActionResponseException ex)
				{
					if ((ex.UIActionResponse.Status == UIActionResponseType.UnhandledException) ||
						(ex.UIActionResponse.Status == UIActionResponseType.FailedShowMessage))
					{
						// The system support decides how to handle the response, and it is given
						// this form's Name.
						switch (((IALMSystemSupport)_rulesetContext.SystemSupport).HandleUIActionResponse(ex, Name))
						{
							case HandleUIActionResult.TRUE:
								// TRUE posts the entity if this run left it locked, then reports
								// success.
								if (!entityIsLocked && systemEntitySupport.IsLocked())
								{
									systemEntitySupport.Post(entityType, false);
								}
								addlText = "";
								returnValue = true;
								break;
							case HandleUIActionResult.FALSE:
								// FALSE refreshes the entity if this run locked it, then reports
								// "Cancelled".
								if (!entityIsLocked && systemEntitySupport.IsLocked())
								{
									systemEntitySupport.Refresh();
								}
								addlText = "Cancelled";
								returnValue = false;
								break;
							case HandleUIActionResult.CONTINUE:
								// CONTINUE re-runs the whole try block, starting again from the
								// transition check.
								continue;
							default:
								throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
						}
					}
					else
					{
						// Other response types become a failure whose text is the error message
						// followed by the details.
						addlText = ex.UIActionResponse.ErrorMessage + " : " + ex.UIActionResponse.ErrorDetails;
						returnValue = false;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					// Refreshes the entity if this run locked it, then rethrows. btnApply_Click
					// logs the exception as a failed row.
					if (!entityIsLocked && systemEntitySupport.IsLocked())
					{
						systemEntitySupport.Refresh();
					}

					throw;
				}
				// Leaves the loop after any case that did not continue. The break statements
				// inside the switch exit only the switch.
				break;
			}

			return returnValue;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnApplyMore_Click(object sender, EventArgs e)
		{
			// Returns to the selection panel with a refreshed list of views. The previous choice
			// is kept if still offered, and the rows are reloaded.
			pnlLog.Visible = false;
			pnlSelect.Visible = true;
			updateAppViewTypes();
			ResetList();
		}

		private void btnToggleSelAll_Click(object sender, EventArgs e)
		{
			var checkAll = true;
			// If any row is checked, all rows are unchecked; otherwise all are checked. With 2 of
			// 5 rows checked, one click unchecks all five.
			if (lvItems.CheckedItems.Count > 0)
			{
				checkAll = false;
			}
			foreach (ListViewItem lvi in lvItems.Items)
			{
				lvi.Checked = checkAll;
			}
		}

		private void cboMaxRecords_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Reloads only once an approval type is selected. This keeps the constructor's
			// SelectedIndex assignment from loading anything.
			if (cboAppViewType.SelectedIndex >= 0) ResetList();
		}

		/// <summary>
		/// This relies on the column order matching _tableFields, as built by UpdateUI; columns
		/// without an entry there (the designer's placeholders) are skipped.
		/// </summary>
		private void lvItems_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
		{
			if (e.ColumnIndex >= _tableFields.Count) return;
			// The width is kept in _tableFields, so FormClosing saves it with the column
			// preference.
			_tableFields[e.ColumnIndex].ColWidth = lvItems.Columns[e.ColumnIndex].Width;
		}

		private void btnSelectFields_Click(object sender, EventArgs e)
		{
			// Only the optional fields are passed as the current selection. The id and name fields
			// go in separately as excluded fields.
			var exisitngFields = _tableFields.Where(o => !_excludeFields.Contains(o.FldName)).Select(o => o.FldName).ToList();
			var newFieldList = DlgApprViewSelectFields.ShowDialog(_schema, exisitngFields, _excludeFields);
			// A null result leaves the columns unchanged.
			if (newFieldList != null)
			{
				var newList = new List<TableField>();
				// The fixed fields go first so the id stays in column 0. Each keeps its previous
				// width, or 300 if it had no entry.
				foreach (var fld in _excludeFields)
				{
					var width = 300;
					var oldField = _tableFields.FirstOrDefault(p => p.FldName.Equals(fld));
					if (oldField != null)
					{
						width = oldField.ColWidth;
					}

					newList.Add(new TableField() { FldName = fld, ColWidth = width });
				}
				// The chosen fields follow in the order returned, keeping any known width. For
				// example, a kept field at width 150 stays 150, and a new one gets 300.
				foreach (var fld in newFieldList)
				{
					var width = 300;
					var oldField = _tableFields.FirstOrDefault(p => p.FldName.Equals(fld));
					if (oldField != null)
					{
						width = oldField.ColWidth;
					}
					newList.Add(new TableField() { FldName = fld, ColWidth = width });
				}
				_tableFields = newList;
				// Rebuilds the headers and then reloads the rows, so the new fields are fetched in
				// the new column order.
				UpdateUI();
				if (cboAppViewType.SelectedIndex >= 0) ResetList();
			}
		}

		private void btnFilter_Click(object sender, EventArgs e)
		{
			var fldNames = new List<string>();
			// The status and parallel pending fields come from the first state machine name, which
			// need not be the "Master" machine used by Apply.
			var sm = _rulesetEntity.GetStateMachine(_rulesetEntity.GetStateMachineNames().First());
			fldNames.Add(_rulesetEntity.FieldMapping.GetFieldName(sm.StatusField));
			fldNames.Add(_rulesetEntity.FieldMapping.GetFieldName(sm.ParallelPendingField));
			// Adds the module's folder or key field to the fields offered in the filter dialog.
			switch (_almModule)
			{
				case "Req":
					fldNames.Add("RQ_FATHER_NAME");
					break;
				case "Resource":
					fldNames.Add("RSC_FOLDER_NAME");
					break;
				case "Component":
					fldNames.Add("CO_FOLDER_ID");
					break;
				case "Test":
					fldNames.Add("TS_SUBJECT");
					break;
				case "TestSet":
					fldNames.Add("CY_FOLDER_ID");
					break;
				case "Run":
					fldNames.Add("RN_CYCLE_ID");
					break;
				case "Defect":
					fldNames.Add("BG_BUG_ID");
					break;
			}

			// The dialog receives the current filter. Its result replaces every entry that is not
			// a base entry.
			var filter = DlgApprView_Filter.ShowDialog(_otaTDConn, _rulesetEntity, _almModule, fldNames, _filter);

			// Base entries are added first, so they win over any dialog entry with the same key.
			_filter.Clear();
			foreach (var k in _baseFilter)
			{
				_filter.Add(k.Key, k.Value);
			}

			// The filter icon is shown whenever the dialog returned any entries.
			if ((filter != null) && (filter.Count > 0))
			{
				foreach (var k in filter)
				{
					if (!_filter.ContainsKey(k.Key)) _filter.Add(k.Key, k.Value);
				}
				picFilter.Visible = true;
			}
			else
			{
				picFilter.Visible = false;
			}
			ResetList();
		}

		private void DlgApprView_FormClosing(object sender, FormClosingEventArgs e)
		{
			try{

				// Saves columns and widths under the module's preference key, the same key Setup
				// reads. Any exception is swallowed, so a failed save does not stop the form from
				// closing.
				var systemSupport = ((IALMSystemEntitySupport)_rulesetEntity.SystemEntitySupport).ALMSystemSupport;
				switch (_almModule)
				{
					case "Req":
						systemSupport.SetUserProjectPreference("AV-REQ-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "Resource":
						systemSupport.SetUserProjectPreference("AV-RESOURCE-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "Component":
						systemSupport.SetUserProjectPreference("AV-COMPONENT-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "Test":
						systemSupport.SetUserProjectPreference("AV-TEST-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "TestSet":
						systemSupport.SetUserProjectPreference("AV-TESTSET-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "Run":
						systemSupport.SetUserProjectPreference("AV-RUN-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
					case "Defect":
						systemSupport.SetUserProjectPreference("AV-DEFECT-FIELDS", JsonConvert.SerializeObject(_tableFields));
						break;
				}
			}
			catch
			{

			}
		}
    }
}
