/*
 * Creates new ALM requirements one at a time from a modal form, either as children of a parent
 * document requirement or as top-level requirements. Setup must run before ShowDialog: it reads
 * the ruleset parameters and document configuration, decides between child and top-level mode, and
 * fills the type list. ShowDialog makes this form the helper's virtual field source, opens a blank
 * OTA requirement under the current one, shows the form, and afterwards restores the previous
 * source and requirement. Choosing a type rebuilds the field panel, and each successful Create
 * posts the requirement and opens a fresh blank one, so several can be made in one session.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI.ReqDocSupport;
using System.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
  public partial class DlgDocNewReq : Form, ICustomUI, IVirtualFieldSupport
  {
    ModelFactory<ALMSchemaField> _almSchemaFieldFactory = new ModelFactory<ALMSchemaField>();
    /// <summary>
    /// Holds the helper's virtual field source only while ShowDialog runs, so it can be put back
    /// afterwards.
    /// </summary>
    IVirtualFieldSupport _origVirtFieldSupport = null;

    TDConnection _otaTDConn = null;
    ReqFactory _otaReqFactory = null;
    Req _origOtaReq = null;
    /// <summary>
    /// The unsaved requirement being filled in; GetFieldValue and SetFieldValue read and write it,
    /// and each successful Create replaces it with a new blank one.
    /// </summary>
    Req _newOtaReq = null;
    /// <summary>
    /// The requirement current in the helper when Setup runs; every new requirement gets its ID as
    /// ParentId.
    /// </summary>
    Req _otaCreateFromReq = null;
    /// <summary>
    /// Only set in child mode; its document ID, type and approval status are read from it.
    /// </summary>
    Req _otaParentDocReq = null;
    String _addlFields = "";
    IRulesetContext _rulesetContext = null;
    String _almModule = null;
    Dictionary<String,String> _parameters = null;
    String _parentReqId = "";
    /// <summary>
    /// Set by IsParentReqType, which also fills _parentReqId through its out parameter.
    /// </summary>
    bool _childReq = false;
    IAlmRulesetEntity _reqRulesetEntity = null;
    String _reqDocTypeFieldName = null;
    String _reqDocIdFieldName = null;
    String _reqDocAlmIdFieldName = null;
    /// <summary>
    /// The id-generation variable name wrapped in '#', so a name X becomes "#X#" and is resolved
    /// through ParseTokens on Create.
    /// </summary>
    String _docGenIdToken = null;
    String _approvalStatusFieldName = null;
    List<string> _validDocApprovalStatuses = new List<string>();
    String _docType = null;
    List<String> _reqTypes = null;
    ReqDocumentConfig _docConfig = null;
    IAlmHelper _almHelper = null;

    // UI Components
    PnlFields ucFields = null; 


    /// <summary>
    /// Constructor for Dialog Class
    /// </summary>
    public DlgDocNewReq()
		{
			// _almHelper is still null at this point, so the fields panel receives its helper
			// later, in Setup, through SetAlmHelper.
			InitializeComponent();
			//
			// UI Controls
			//
			ucFields = new PnlFields(_almHelper);
			// Anchored on all sides and sized to pnlFields, so it follows pnlFields when the type
			// handlers move and resize it.
			ucFields.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			ucFields.BorderStyle = BorderStyle.FixedSingle;
			ucFields.Location = new System.Drawing.Point(0, 0);
			ucFields.Name = "ucFields";
			ucFields.Size = new System.Drawing.Size(pnlFields.Width, pnlFields.Height);
			ucFields.TabIndex = 4;
			this.pnlFields.Controls.Add(ucFields);
		}

    /// <summary>
    /// Every parameter key read here must exist, because the dictionary indexer throws on a missing
    /// key.
    /// </summary>
    public void Setup(object otaTDConn, IRulesetContext rulesetContext, 
      String almModule, Dictionary<String,String> parameters)
    {
      // Defaults to Cancel, so closing from the title bar makes ShowDialog report Failure.
      this.DialogResult = DialogResult.Cancel;

      _otaTDConn = (TDConnection)otaTDConn;
      this.ucFields._otaTDConn = _otaTDConn;
      _rulesetContext = rulesetContext;
      _almHelper = ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper;
      this.ucFields.SetAlmHelper(_almHelper);
      _almModule = almModule;
      _parameters = parameters;
      _reqTypes = _almHelper.GetReqTypes();
      String docTypeConfigVar = _parameters["REQ_DOC_CONFIG_VAR"];
      // The parameter names a ruleset variable; that variable's value is the serialized document
      // configuration.
      this._docConfig = DocumentConfigHelper.DeserializeDocumentConfig(_rulesetContext.GetVariable(docTypeConfigVar));

      String idGenVar = _parameters["REQ_DOC_ID_GEN_VAR"];
      _docGenIdToken = "#"+idGenVar+"#";
      _otaReqFactory = (ReqFactory)_otaTDConn.ReqFactory;
      _reqRulesetEntity = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity("Req");

      _otaCreateFromReq = ((AlmReqData)_almHelper.AlmReqData).GetOtaReq();

      // Child mode is chosen when the current requirement has a parent of type "Document";
      // _parentReqId then names that parent.
      this._childReq = _almHelper.AlmReqData.IsParentReqType("Document", _otaCreateFromReq.ID.ToString(), out _parentReqId);

      // Ruleset mapping for Document specific fields
      _reqDocTypeFieldName = _reqRulesetEntity.FieldMapping.GetFieldName(parameters["reqDocTypeField"]);
      _reqDocIdFieldName = _reqRulesetEntity.FieldMapping.GetFieldName(parameters["reqDocIdField"]);
      _reqDocAlmIdFieldName = _reqRulesetEntity.FieldMapping.GetFieldName(parameters["reqDocAlmIdField"]);
      _approvalStatusFieldName = _reqRulesetEntity.FieldMapping.GetFieldName(parameters["approvalStatusField"]);

      // Empty entries are removed, so "Approved,,Draft" yields two statuses and an empty string is
      // never a valid status.
      _validDocApprovalStatuses = parameters["validDocApprovalStatuses"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

      // Child Requirement
      if(_childReq==true)
      {
        this.Text = "New Child Requirement";

        _otaParentDocReq = (Req)_otaReqFactory[_parentReqId];

        // A missing status becomes "", which can never be in the list, so a parent without an
        // approval status always blocks creation.
        if (!_validDocApprovalStatuses.Contains(_otaParentDocReq[_approvalStatusFieldName]?.ToString() ?? ""))
        {
          throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "Parent Document has invalid Approval Status");
        }

        this._docType = _otaParentDocReq[_reqDocTypeFieldName];
        this.txtReqName.Text = "";

        // First throws if no configured document type matches the parent's type.
        this._addlFields = _docConfig.DocTypes.Where(o => o.DocTypeName.Equals(_docType)).First().AddlFields;

        var match = _docConfig.DocTypes.Where(o => o.DocTypeName.Equals(_docType)).First();

        // In child mode only the child types configured for the parent's document type can be
        // chosen.
        var selectRange = match.ChildTypes.Select(o => o.Name).ToArray();

        this.cboReqType.Items.AddRange(selectRange);

      }
      // Any other Req Type
      else
      {
        this.Text = "New Top Level Requirement";
        this.txtReqName.Text = "";

        // A "*" entry allows every requirement type the helper reports.
        if(_docConfig.TopLevelReqTypes.Contains("*")==true)
        {
          // In this case the Configuration of the Ruleset is such that all Top Level Req Types are Valid
          this.cboReqType.Items.AddRange(_reqTypes.ToArray());
        }
        else
        {
          // Only list Top Level Req Types as defined in Ruleset
          this.cboReqType.Items.AddRange(_docConfig.TopLevelReqTypes.ToArray());
        }
      }
      
    }

    /// <summary>
    /// The save, swap, show and restore order matters: fields and ruleset calls made while the form
    /// is open act on the new requirement, and the helper returns to the original one afterwards.
    /// </summary>
    CustomDialogResult ICustomUI.ShowDialog()
    {
      _origVirtFieldSupport = _almHelper.AlmReqData.VirtualFieldSupport;
      _origOtaReq = ((AlmReqData)_almHelper.AlmReqData).GetOtaReq();

      _almHelper.AlmReqData.VirtualFieldSupport = this;

      // Create a new OTA Req
      _newOtaReq = (Req) _otaReqFactory.AddItem(System.DBNull.Value);
      // Every requirement created in this session goes under the requirement that was current at
      // Setup.
      _newOtaReq.ParentId = _otaCreateFromReq.ID;

      // Resets the helper's requirement data to an empty state before the ruleset entity starts a
      // new record.
      _almHelper.AlmReqData.AlmSetup("",false);

      _reqRulesetEntity.SystemEntitySupport.New(null);
      DialogResult dlgResult = DialogResult.Cancel;
      try
      {
        // An exception from the form is only shown, so the restore below still runs.
        dlgResult = this.ShowDialog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }

      _almHelper.AlmReqData.VirtualFieldSupport = _origVirtFieldSupport;
      ((AlmReqData)_almHelper.AlmReqData).AlmOtaSetup(_origOtaReq);

      _origVirtFieldSupport = null;
      _origOtaReq = null;

      // The Close button sets OK, so the result is Success whenever that button ends the dialog,
      // whether or not anything was created.
      if(dlgResult == DialogResult.OK)
      {
        return CustomDialogResult.Success;
      }

      return CustomDialogResult.Failure;
    }

    private void cboReqType_SelectedIndexChanged(object sender, EventArgs e)
    {
      String reqType = this.cboReqType.Text;

      // Empty text comes from SelectedIndex = -1 after a successful create; the panel is cleared
      // and the document-type row hidden.
      if (reqType.Length == 0)
      {
        ucFields.ResetFields();
        this.lblDocType.Visible = false;
        this.cboDocType.Visible = false;

        // With designer sizes, top = 28 + 20 + 7 = 55 and the fields panel height is 524 - 62 =
        // 462.
        int top = this.txtReqName.Top + this.txtReqName.Height + 7;
        this.pnlFields.Top = top;
        this.pnlFields.Height = this.panel1.Height - (top + 7);

        return;
      }
      if (reqType.Equals("Document"))
      {
        List<IALMSchemaField> almSchemaFields = _almHelper.GetSortedSchemaReqType(reqType, _almSchemaFieldFactory, null);

        // Vet field names against existing AlmReq data structure
        IALMSchemaField field = almSchemaFields.First(fld => fld.ALMFldName == _reqDocTypeFieldName);

        String fldVal = _almHelper.AlmReqData.GetFieldValue(field.ALMFldName);

        // The document-type row is shown and rebuilt only when the stored value is empty or
        // differs from the combo text.
        if ((fldVal.Length == 0) || (cboDocType.Text.Equals(fldVal) != true))
        {
          this.lblDocType.Visible = true;
          this.cboDocType.Visible = true;

          this.cboDocType.Items.Clear();
          var requirementDocTypes = _docConfig.DocTypes.Select(o => o.DocTypeName).ToArray();

          String selDocType = _almHelper.AlmReqData.GetFieldValue(field.ALMFldName);
          this.cboDocType.Items.AddRange(requirementDocTypes);
          // If the text matches an item, the selection changes and cboDocType_SelectedIndexChanged
          // can run SetupFields before this handler's own call.
          this.cboDocType.Text = selDocType;

          int top = this.cboDocType.Top + this.cboDocType.Height + 7;
          this.pnlFields.Top = top;
          this.pnlFields.Height = this.panel1.Height - (top + 7);

        }
      }
      else
      {
        this.lblDocType.Visible = false;
        this.cboDocType.Visible = false;

        int top = this.txtReqName.Top + this.txtReqName.Height + 7;
        this.pnlFields.Top = top;
        this.pnlFields.Height = this.panel1.Height - (top + 7);

        this.cboDocType.Items.Clear();
        // Clears the document type on the new requirement so a switch away from "Document" leaves
        // no stale value.
        this._newOtaReq[_reqDocTypeFieldName] = "";
      }

      SetupFields();
    }

    /// <summary>
    /// Rebuilds the panel for the selected type: configured additional fields first, then the
    /// comment field, then any remaining required schema fields.
    /// </summary>
    private void SetupFields()
    {
      String reqType = this.cboReqType.Text;
      _newOtaReq.TypeId = reqType;

      List<IALMSchemaField> almSchemaFields = _almHelper.GetSortedSchemaReqType(reqType, _almSchemaFieldFactory, null);
      ucFields.ResetFields();

      List<String> fldsAdded = new List<string>();

      // Name and type come from the dialog's own controls, so they are marked as added to keep
      // them out of the panel.
      fldsAdded.Add("RQ_REQ_NAME");
      fldsAdded.Add("RQ_TYPE_ID");

      // Child Requirements
      if (_childReq)
      {
        ReqDocumentType parentDocType = _docConfig.DocTypes.Where(o => o.DocTypeName.Equals(_docType)).FirstOrDefault();

        ReqDocumentChildType childDocType = parentDocType.ChildTypes.Where(o => o.Name.Equals(reqType)).FirstOrDefault();

        // UI Support for Child Fields
        if (childDocType != null)
        {
          // A comma-separated list; names missing from the schema are skipped, and those found are
          // forced to required.
          var addlFields = childDocType.AddlFields.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          foreach (string fieldName in addlFields)
          {
            IALMSchemaField field = almSchemaFields.FirstOrDefault(fld => fld.ALMFldName == fieldName);

            if (field != null)
            {
              field.IsRequired = true;
              ucFields.AddField(field, _almHelper.AlmReqData.GetFieldValue(field.ALMFldName));
              fldsAdded.Add(fieldName);
            }
          }
        }
      }
      // Document Requirement
      else if (cboDocType.Visible == true)
      {
        ReqDocumentType docType = _docConfig.DocTypes.Where(o => o.DocTypeName.Equals(cboDocType.Text)).FirstOrDefault();
        if (docType != null)
        {
          var addlFields = docType.AddlFields.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          foreach (string fieldName in addlFields)
          {
            IALMSchemaField field = almSchemaFields.FirstOrDefault(fld => fld.ALMFldName == fieldName);

            if (field != null)
            {
              field.IsRequired = true;
              ucFields.AddField(field, _almHelper.AlmReqData.GetFieldValue(field.ALMFldName));
              fldsAdded.Add(fieldName);
            }
          }
        }
      }

      // Always add Comment Field
      {
        var almFldName = "RQ_REQ_COMMENT";

        // First throws if the type's schema lacks RQ_REQ_COMMENT.
        IALMSchemaField field = almSchemaFields.Where(fld => fld.ALMFldName == almFldName).First();

        ucFields.AddField(field, _almHelper.AlmReqData.GetFieldValue(almFldName));
        fldsAdded.Add(almFldName);
      }


      // fldsAdded stops a required field already shown above from being added twice.
      foreach (IALMSchemaField field in almSchemaFields)
      {
        String fldValResolved = _almHelper.AlmReqData.GetFieldValue(field.ALMFldName);
        if (field.IsRequired == true && fldsAdded.Contains(field.ALMFldName) == false)
        {
          ucFields.AddField(field, fldValResolved);
        }
      }
      ucFields.AutoUpdateSplitter();
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
      // Name and type are checked before anything is written to the new requirement.
      if (String.IsNullOrEmpty(txtReqName.Text))
      {
        MessageBox.Show("You must enter a requriement name", "Operation Prevented", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      if (String.IsNullOrEmpty(cboReqType.Text))
      {
        MessageBox.Show("You must select a requirement type", "Operation Prevented", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // Retrieve data from fields added to Panel
      // Populates a Name/Value dictionary of data.


      _newOtaReq.Name = txtReqName.Text;
      _newOtaReq.TypeId = cboReqType.Text;
      Dictionary<String, String> dData = ucFields.CollectData();

      foreach (var iKVP in dData)
      {
        // Empty values are skipped, leaving any value already on the requirement in place.
        if (!String.IsNullOrEmpty(iKVP.Value)) _newOtaReq[iKVP.Key] = iKVP.Value;
      }

      // Handle special case user inputs
      if (_childReq == true)
      {
        var docType = _docConfig.DocTypes.Where(o => o.DocTypeName.Equals(_docType)).FirstOrDefault();

        var reqType = _newOtaReq.TypeId;

        var childDocType = docType.ChildTypes.Where(o => o.Name.Equals(reqType)).FirstOrDefault();
        if (childDocType != null)
        {
          // Vet mandatory fields and data.
          var requiredFields = childDocType.AddlFields.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          foreach (string fieldName in requiredFields)
          {
            String fldVal = dData[fieldName];
            // A configured child field counts as missing when its value is null or empty.
            if(fldVal == null || fldVal != null && fldVal.Length <= 0)
            {
              // Mandatory data field is missing value.
              MessageBox.Show("Field <" + fieldName + "> must have a value.", "Exception");
              return;
            }
          }
        }

        // A child inherits the parent's document ID and type, and stores the parent's ALM ID.
        _newOtaReq[_reqDocIdFieldName] = _otaParentDocReq[_reqDocIdFieldName]?.ToString() ?? "";
        _newOtaReq[_reqDocTypeFieldName] = _otaParentDocReq[_reqDocTypeFieldName]?.ToString() ?? "";
        _newOtaReq[_reqDocAlmIdFieldName] = _otaParentDocReq.ID.ToString();
      }
      else
      {
        if (cboReqType.Text.Equals("Document"))
        {
          try
          {
            // A Document requirement is posted once with its type before its document ID is
            // generated, and checked out when version control is on.
            _newOtaReq[_reqDocTypeFieldName] = this.cboDocType.Text;
            object fldVal01 = _newOtaReq[_reqDocTypeFieldName]?.ToString() ?? "";
            if (String.IsNullOrEmpty((string)fldVal01))
            {
              MessageBox.Show("You must select a document type", "Operation Prevented", MessageBoxButtons.OK, MessageBoxIcon.Error);
              return;
            }

            _newOtaReq.Post();

            if(_almHelper.IsVersionControlEnabled())
            {
              ((AlmReqData)_almHelper.AlmReqData).AlmOtaSetup(_newOtaReq);

              Boolean vcLog;
              _almHelper.AlmReqData.CheckOut("Document Creation", true, out vcLog);

            }
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message, "Exception");
            // On failure the ruleset entity is reset to a new record before returning.
            _reqRulesetEntity.SystemEntitySupport.New(null);
            return;
          }

          String docId = _rulesetContext.ParseTokens(_docGenIdToken);
          // If the token resolves to nothing or comes back unchanged as "#X#", a new GUID is used
          // as the document ID.
          if (String.IsNullOrEmpty(docId) || docId.Equals(_docGenIdToken)) docId = System.Guid.NewGuid().ToString();
          _newOtaReq[_reqDocIdFieldName] = docId;
        }
      }
      
      try
      {
        // Attempt to create the Requirement
        try
        {
          // After the first Post the helper is pointed at the new ID and the ruleset entity moved
          // to it; the second Post stores any values set on the requirement after that move.
          _newOtaReq.Post();

          _almHelper.AlmReqData.AlmSetup(_newOtaReq.ID.ToString());
          _reqRulesetEntity.SystemEntitySupport.MoveTo(null);
          _newOtaReq.Post();

        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "Exception");
          _reqRulesetEntity.SystemEntitySupport.New(null);
          return;
        }

        this.lblReqCreated.Text = string.Format("Requirement Created: [{0}] {1}", _newOtaReq.ID, _newOtaReq.Name);
        this.lblReqCreated.Visible = true;
        // The designer sets the timer to 3000 ms, so the message disappears after about three
        // seconds.
        this.tmrHideLabel.Enabled = true;

        // Opens the next blank requirement under the same parent so the dialog can create another
        // one straight away.
        _newOtaReq = (Req)_otaReqFactory.AddItem(System.DBNull.Value);
        _newOtaReq.ParentId = _otaCreateFromReq.ID;

        _almHelper.AlmReqData.AlmSetup("", false);

        _reqRulesetEntity.SystemEntitySupport.New(null);

        this.ucFields.ResetFields();
        // Raises cboReqType_SelectedIndexChanged with empty text, which resets the panel and
        // layout.
        this.cboReqType.SelectedIndex = -1;
        this.txtReqName.Text = "";
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #region Virtual Field Support
    /// <summary>
    /// Reads from the unsaved requirement; a null value comes back as "".
    /// </summary>
    public string GetFieldValue(string fieldName)
    {
      return _newOtaReq[fieldName]?.ToString() ?? "";
    }

    public void SetFieldValue(string fieldName, string fieldValue)
    {
      _newOtaReq[fieldName] = fieldValue;
    }

    /// <summary>
    /// The required-flag and UI-layout calls of the interface do nothing in this dialog.
    /// </summary>
    public void ClearFieldReqd(string fldName, bool ignoreError = true)
    {
    }

    public void SetFieldReqd(string fldName, bool ignoreError = true)
    {
    }

    public void UpdateFieldUiInformation(string oderingFields, string hideFields, string listFields, string reqdFields)
    {
    }


    #endregion

    /// <summary>
    /// Hides the message, then stops the timer so it acts once per creation.
    /// </summary>
    private void tmrHideLabel_Tick(object sender, EventArgs e)
    {
      this.lblReqCreated.Visible = false;
      this.tmrHideLabel.Enabled = false;
    }

    /// <summary>
    /// Stores the chosen document type on the new requirement before rebuilding the fields, so the
    /// panel uses the new type's additional fields.
    /// </summary>
    private void cboDocType_SelectedIndexChanged(object sender, EventArgs e)
    {
      _newOtaReq[_reqDocTypeFieldName] = this.cboDocType.Text;
      SetupFields();
    }
  }
}
