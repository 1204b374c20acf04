/*
 * Shows the analysis outcome from ImportWizard.AnalyzeData as a two-column list and can copy it to
 * the clipboard. UpdateUIItems walks the top-level items and passes each item's SubEntities to
 * UpdateSubEntities. btnCopy_Click repeats the same walk into a StringBuilder through
 * UpdateSubEntitiesStringBuilder. Both walks read chkHideSuccessful for every item and share a
 * hidden counter passed by ref, so hidden steps add to the top-level total. The checkbox handler
 * just reruns UpdateUIItems, so the list always matches the current checkbox state.
 */
using System;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.UI;
using BravoTia.AgiliProve.ExcelAddin;
using System.Text;
using System.Collections.Generic;
using log4net;
using MethodInfo = System.Reflection.MethodBase;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using Newtonsoft.Json;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{	
	[AnalyzeLogging]
	public partial class ucAnalyzeResults : UserControl
	{
		static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        private DlgImportWizard ImportWizard;

		/// <summary>
		/// The list is built at construction and reads ImportWizard.AnalyzeData.Type, so
		/// AnalyzeData must already be set when this control is created.
		/// </summary>
		public ucAnalyzeResults(DlgImportWizard iw)
		{
			_logger.Trace("<constructor>ucAnalyzeResults::iw(" + iw.LogParam() + ")");
			InitializeComponent();

            ImportWizard = iw;
            UpdateUIItems();
        }

        /// <summary>
        /// Rebuilds the list from AnalyzeData, at construction and on each toggle of Hide
        /// Successful. A successful item gives one operation line, and its AnalyzeInfo lines stay
        /// pink and visible even when hiding. Next is enabled whatever the outcome.
        /// </summary>
        private void UpdateUIItems()
        {
			_logger.Trace("UpdateUIItems::");
			int hiddenCount = 0;
            // The type name comes from the ImportType value and is used in every operation line;
            // sub-entities receive it as mainItemType and add " Step" to it.
            string excelType = Enum.GetName(typeof(ImportType), ImportWizard.AnalyzeData.Type);
            
            // Clearing first makes each call a full rebuild, so toggling the checkbox never
            // duplicates rows.
            lvResults.Items.Clear();
            foreach(ExcelBaseEntity item in ImportWizard.AnalyzeData.Items)
            {
                if(item.AnalyzeSuccess)
                {
                    if(chkHideSuccessful.Checked)
                    {
                        // No row is added here; the counter only feeds the "N Hidden" label.
                        hiddenCount++;
                    }
                    else
                    {
                        // The first column reads "[sheet] row", e.g. "[Sheet1] 12" for row 12 of
                        // Sheet1, and info lines for the same item use the same text.
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        string listItemText = "";

                        // Any ImportOperation value other than these three leaves listItemText
                        // empty, so the row shows only its first column.
                        switch(item.ImportOperation)
                        {
                            case ImportOperation.Update:
                                listItemText = "     Will attempt to update " + excelType + " [ " + item.SystemId + " ]";
                                break;

                            case ImportOperation.Create:
                                listItemText = "     Will attempt to insert " + excelType;
                                break;

							case ImportOperation.Skip:
								listItemText = "     Will skip " + excelType;
								break;
						}

                        lvItem.SubItems.Add(listItemText);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : " + listItemText;

                        this.lvResults.Items.Add(lvItem);
                    }

                    // Info lines are indented by ten spaces against five for the operation line,
                    // so they read as children of it.
                    foreach(string info in item.AnalyzeInfo)
                    {
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        lvItem.SubItems.Add("          " + info);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : " + info;
                        lvItem.BackColor = System.Drawing.Color.LightPink;
                        this.lvResults.Items.Add(lvItem);
                    }

                    // Steps are walked only for successful items; a failed parent shows its
                    // AnalyzeInfo lines and none of its sub-entities.
                    if(item.SubEntities.Count > 0)
                    {
                        // Through ref, hidden steps add to this method's hiddenCount; e.g. with
                        // hiding on, 2 successful items with 3 successful steps each give "8
                        // Hidden".
                        UpdateSubEntities(item.SubEntities, ref hiddenCount, excelType);
                    }
                }
                else
                {
                    foreach(string info in item.AnalyzeInfo)
                    {
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        // Failure info lines are added without the indent used for success info,
                        // but with the same pink background.
                        lvItem.SubItems.Add(info);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : "  + info;
                        lvItem.BackColor = System.Drawing.Color.LightPink;
                        this.lvResults.Items.Add(lvItem);
                    }
                }
            }

            // The label appears only while hiding and is invisible otherwise, so it never shows a
            // stale count.
            if(chkHideSuccessful.Checked)
            {
                this.lblSuccessCount.Text = string.Format("{0} Hidden", hiddenCount);
                this.lblSuccessCount.Visible = true;
            }
            else
            {
                this.lblSuccessCount.Visible = false;
            }
            ImportWizard.AllowNextButton(true);
        }

        /// <summary>
        /// Mirrors the top-level branch for steps, with two differences: AnalyzeInfo of successful
        /// steps is never listed, and failure info lines keep the default background rather than
        /// pink. Sub-entities of steps are not walked.
        /// </summary>
        private void UpdateSubEntities(List<ExcelBaseEntity> subItems, ref int hiddenCount, string mainItemType)
        {
			_logger.Trace("UpdateSubEntities::subItems(" + subItems.LogParam() +")  hiddenCount(" + hiddenCount.LogParam() +")  mainItemType(" + mainItemType.LogParam() +")");
			foreach (ExcelBaseEntity item in subItems)
            {
                if(item.AnalyzeSuccess)
                {
                    if(chkHideSuccessful.Checked)
                    {
                        hiddenCount++;
                    }
                    else
                    {
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        string listItemText = "";

                        switch(item.ImportOperation)
                        {
                            case ImportOperation.Update:
                                // Step lines add " Step" to the parent's type name, e.g. "<type>
                                // Step [ 42 ]" for SystemId 42.
                                listItemText = "     Will attempt to update " + mainItemType + " Step [ " + item.SystemId + " ]";
                                break;

                            case ImportOperation.Create:
                                listItemText = "     Will attempt to insert " + mainItemType + " Step";
                                break;

							case ImportOperation.Skip:
								listItemText = "     Will skip " + mainItemType + " Step";
								break;
						}

                        lvItem.SubItems.Add(listItemText);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : " + listItemText;

                        this.lvResults.Items.Add(lvItem);
                    }
                }
                else
                {
                    foreach(string info in item.AnalyzeInfo)
                    {
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        lvItem.SubItems.Add(info);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : "  + info;
                        this.lvResults.Items.Add(lvItem);
                    }
                }
            }
        }

        private void chkHideSuccessful_CheckedChanged(object sender, EventArgs e)
        {
			_logger.Trace("chkHideSuccessful_CheckedChanged::sender(" + sender.LogParam() +")  e(" + e.LogParam() +")");
			// Rerunning UpdateUIItems both refilters and recounts; nothing is cached between
			// toggles.
			UpdateUIItems();
        }

        /// <summary>
        /// Ctrl+Shift+click copies all of AnalyzeData as indented JSON, ignoring Hide Successful;
        /// TypeNameHandling.Auto writes $type where an object's runtime type differs from the
        /// declared one, such as a subclass held in a List&lt;ExcelBaseEntity&gt;. A plain click
        /// copies a fixed-width text report instead.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
			_logger.Trace("btnCopy_Click::sender(" + sender.LogParam() +")  e(" + e.LogParam() +")");
			// Each modifier bit is tested separately, so Shift and Control must both be held, and
			// an extra key such as Alt does not block the JSON path.
			if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                Clipboard.SetText(JsonConvert.SerializeObject(ImportWizard.AnalyzeData, Formatting.Indented, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                }));
                MessageBox.Show("Data on clipboard");
                return;
            }
            int hiddenCount = 0;
            string excelType = Enum.GetName(typeof(ImportType), ImportWizard.AnalyzeData.Type);
            StringBuilder sb = new StringBuilder();

            // The underline starts with 25 '=' characters, matching PadRight(25) below, so
            // descriptions begin at column 26 when the first field fits. Longer fields are not cut
            // and push the description to the right.
            sb.AppendLine("Excel Row                 Description");
            sb.AppendLine("========================= ===============================================================");

            foreach(ExcelBaseEntity item in ImportWizard.AnalyzeData.Items)
            {
                if(item.AnalyzeSuccess)
                {
                    if(chkHideSuccessful.Checked)
                    {
                        hiddenCount++;
                    }
                    else
                    {
                        // The main row uses "sheet-row", e.g. "Sheet1-12" padded to 25 characters,
                        // while the info and step lines below carry only the row number.
                        sb.Append((item.ExcelSheetName + "-" + item.ExcelRow.ToString()).PadRight(25, ' '));
                        ListViewItem lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        string listItemText = "";

                        switch(item.ImportOperation)
                        {
                            case ImportOperation.Update:
                                listItemText = "     Will attempt to update " + excelType + " [ " + item.SystemId + " ]";
                                break;

                            case ImportOperation.Create:
                                listItemText = "     Will attempt to insert " + excelType;
                                break;

							case ImportOperation.Skip:
								listItemText = "     Will skip " + excelType;
								break;
						}

                        sb.AppendLine(listItemText);

                        // Unlike the list view, the info lines of successful items sit inside the
                        // else branch here, so hiding successful items also leaves them out of the
                        // copy.
                        foreach(string info in item.AnalyzeInfo)
                        {
                            sb.Append(item.ExcelRow.ToString().PadRight(25, ' '));
                            sb.AppendLine("          " + info);
                        }
                    }

                    if(item.SubEntities.Count > 0)
                    {
                        // hiddenCount is shared by ref as in the list view, so the footer total
                        // includes hidden steps.
                        UpdateSubEntitiesStringBuilder(sb, item.SubEntities, ref hiddenCount, excelType);
                    }
                }
                else
                {
                    foreach(string info in item.AnalyzeInfo)
                    {
                        sb.Append(item.ExcelRow.ToString().PadRight(25, ' '));
                        sb.AppendLine(info);
                    }
                }
            }

            // The footer is added only while hiding, e.g. a blank line and then "8 Successful
            // Hidden".
            if(chkHideSuccessful.Checked)
            {
                sb.AppendLine();
                sb.AppendLine(string.Format("{0} Successful Hidden", hiddenCount));
            }
            // The text always holds at least the two header lines, so it is never empty when
            // placed on the clipboard.
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Text counterpart of UpdateSubEntities: a successful step gives one padded operation line
        /// and a failed step one line per AnalyzeInfo entry. The info of successful steps is not
        /// written.
        /// </summary>
        private void UpdateSubEntitiesStringBuilder(StringBuilder sb, List<ExcelBaseEntity> subItems, ref int hiddenCount, string mainItemType)
        {
			_logger.Trace("UpdateSubEntitiesStringBuilder::sb(" + sb.LogParam() + ")  subItems(" + subItems.LogParam() + ")  hiddenCount(" + hiddenCount.LogParam() + ")  mainItemType(" + mainItemType.LogParam() + ")");
			foreach (ExcelBaseEntity item in subItems)
            {
                if(item.AnalyzeSuccess)
                {
                    if(chkHideSuccessful.Checked)
                    {
                        hiddenCount++;
                    }
                    else
                    {
                        sb.Append(item.ExcelRow.ToString().PadRight(25, ' '));
                        string listItemText = "";
                        switch(item.ImportOperation)
                        {
                            case ImportOperation.Update:
                                listItemText = "     Will attempt to update " + mainItemType + " Step [ " + item.SystemId + " ]";
                                break;

                            case ImportOperation.Create:
                                listItemText = "     Will attempt to insert " + mainItemType + " Step";
                                break;

							case ImportOperation.Skip:
								listItemText = "     Will skip " + mainItemType + " Step";
								break;
						}

                        sb.AppendLine(listItemText);
                    }
                }
                else
                {
                    foreach(string info in item.AnalyzeInfo)
                    {
                        sb.Append(item.ExcelRow.ToString().PadRight(25, ' '));
                        sb.AppendLine(info);
                    }
                }
            }
        }
	}
}
