/*
 * Shows the outcome of each imported Excel row, taken from the wizard's AnalyzeData, in a
 * two-column list and as a clipboard report. UpdateUIItems walks the top-level entities and passes
 * each successful one's sub-entities to UpdateSubEntities. Both share one hiddenCount by
 * reference, so the label's total covers parent rows and steps together. btnCopy_Click repeats the
 * same walk into a StringBuilder through UpdateSubEntitiesStringBuilder. The hide-successful
 * checkbox is read during every walk, so toggling it rebuilds the list from the current
 * AnalyzeData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using API = Telsatra.AgiliProve.ALM.API;

namespace BravoTia.AgiliProve.ExcelAddin.UI 
{
    /// <summary>
    /// Panel listing per-row import results from ImportWizard.AnalyzeData. It can hide successful
    /// rows and copy the results to the clipboard, either as a fixed-width text report or, with
    /// Ctrl+Shift held, as the full JSON data.
    /// </summary>
    [AnalyzeLogging]
    public class ucProcessResults : UserControl
    {
        /// <summary>
        /// Logger named after this class's full type name, which is read through reflection when
        /// the type is initialized.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        
        /// <summary>
        /// Only AnalyzeData (its Type and Items) is read from the wizard: at construction, on each
        /// checkbox toggle and on each copy. Changes made to that data appear on the next rebuild.
        /// </summary>
        private DlgImportWizard ImportWizard;

        private IContainer components = null;
        private ListView lvResults;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Label lblSuccessCount;
        private CheckBox chkHideSuccessful;
        private Button btnCopy;

        public ucProcessResults(DlgImportWizard iw)
        {
            _logger.Trace("<constructor>ucProcessResults::iw(" + iw.LogParam() + ")");

            // Creates lvResults and chkHideSuccessful, which UpdateUIItems reads, so it has to run
            // before the list is built.
            InitializeComponent();
            this.ImportWizard = iw;

            // The constructor builds the list straight away, so ImportWizard must be assigned and
            // AnalyzeData filled before this call.
            UpdateUIItems();
        }

        /// <summary>
        /// Rebuilds the whole list. A successful entity gives one operation row, then its
        /// ImportInfo rows, then its steps. A failed entity gives one row per ImportInfo message.
        /// </summary>
        private void UpdateUIItems()
        {
            _logger.Trace("UpdateUIItems::");

            int hiddenCount = 0;
            // The enum member name is used as the noun in each line. Enum.GetName returns null for
            // an undefined value, and string concatenation turns that into empty text.
            string mainItemType = Enum.GetName(typeof(API.Models.ExcelAddin.ImportType), ImportWizard.AnalyzeData.Type);

            // Clearing first makes a toggle replace the rows rather than append a second copy.
            lvResults.Items.Clear();

            foreach (API.Models.ExcelAddin.ExcelBaseEntity item in ImportWizard.AnalyzeData.Items)
            {
                ListViewItem lvItem;
                if (item.ImportSuccess)
                {
                    if (this.chkHideSuccessful.Checked)
                    {
                        // Hidden rows are only counted, and the count feeds the label below.
                        hiddenCount += 1;
                    }
                    else
                    {
                        // First column text, for example sheet "Tests" and row 7 give "[Tests] 7".
                        lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        string subItemString = "";
                        // Operations other than these three leave subItemString empty, so the row
                        // shows only its first column.
                        switch (item.ImportOperation)
                        {
                            case API.Models.ExcelAddin.ImportOperation.Update:
                                // For example, Update with SystemId 42 and type name X gives "
                                // Updated X [ 42 ]". The leading spaces indent it under the row
                                // label.
                                subItemString = "     Updated " + mainItemType + " [ " + item.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Create:
                                subItemString = "     Inserted " + mainItemType + " [ " + item.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Skip:
                                subItemString = "     Skipped " + mainItemType;
                                break;
                        }
                        lvItem.SubItems.Add(subItemString);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : " + subItemString;
                        lvResults.Items.Add(lvItem);
                    }

                    // Info lines of a successful item are added even when the item's own row is
                    // hidden. They are indented ten spaces and are not added to hiddenCount.
                    if (item.ImportInfo.Count > 0)
                    {
                        foreach (string infoItem in item.ImportInfo)
                        {
                            lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                            lvItem.SubItems.Add("          " + infoItem);
                            lvResults.Items.Add(lvItem);
                        }
                    }

                    // Sub-entities are only visited for successful parents, so a failed parent's
                    // steps never appear.
                    if (item.SubEntities.Count > 0)
                    {
                        UpdateSubEntities(item.SubEntities, ref hiddenCount, mainItemType);
                    }
                }
                else
                {
                    // A failed item gets no operation row, and an empty ImportInfo list leaves it
                    // with no row at all.
                    foreach (string infoItem in item.ImportInfo)
                    {
                        lvItem = new ListViewItem("[" + item.ExcelSheetName + "] " + item.ExcelRow.ToString());
                        lvItem.SubItems.Add(infoItem);
                        lvItem.ToolTipText = item.ExcelRow.ToString() + " : " + infoItem;
                        lvResults.Items.Add(lvItem);
                    }
                }
            }

            // The label reports the combined count of hidden parents and hidden steps.
            if (this.chkHideSuccessful.Checked)
            {
                lblSuccessCount.Text = String.Format("{0} Hidden", hiddenCount);
                lblSuccessCount.Visible = true;

            }
            else
            {
                lblSuccessCount.Visible = false;
            }
        }

        /// <summary>
        /// Mirrors the top-level rules with "Step" added to the wording. Successful steps add no
        /// ImportInfo rows, and a step's own SubEntities are not visited. Each hidden step
        /// increments the caller's hiddenCount.
        /// </summary>
        private void UpdateSubEntities(List<API.Models.ExcelAddin.ExcelBaseEntity> subItems, ref int hiddenCount, string mainItemType)
        {
            _logger.Trace("UpdateSubEntities::subItems(" + subItems.LogParam() + ")" +
                                          "  hiddenCount(" + hiddenCount.LogParam() + ")" +
                                          "  mainItemType(" + mainItemType.LogParam() + ")");
            
            foreach (API.Models.ExcelAddin.ExcelBaseEntity subItem in subItems)
            {
                ListViewItem lvItem;
                if (subItem.ImportSuccess)
                {
                    if (this.chkHideSuccessful.Checked)
                    {
                        hiddenCount += 1;
                    }
                    else
                    {
                        lvItem = new ListViewItem("[" + subItem.ExcelSheetName + "] " + subItem.ExcelRow.ToString());
                        string subItemString = "";
                        switch (subItem.ImportOperation)
                        {
                            case API.Models.ExcelAddin.ImportOperation.Update:
                                subItemString = "     Updated " + mainItemType + " Step [ " + subItem.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Create:
                                subItemString = "     Inserted " + mainItemType + " Step [ " + subItem.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Skip:
                                subItemString = "     Skipped " + mainItemType + " Step";
                                break;
                        }
                        lvItem.SubItems.Add(subItemString);
                        lvItem.ToolTipText = subItem.ExcelRow.ToString() + " : " + subItemString;
                        lvResults.Items.Add(lvItem);
                    }
                }
                else
                {
                    foreach (string infoItem in subItem.ImportInfo)
                    {
                        lvItem = new ListViewItem("[" + subItem.ExcelSheetName + "] " + subItem.ExcelRow.ToString());
                        lvItem.SubItems.Add(infoItem);
                        lvItem.ToolTipText = subItem.ExcelRow.ToString() + " : " + infoItem;
                        lvResults.Items.Add(lvItem);
                    }
                }
            }
        }

        private void chkHideSuccessful_CheckedChanged(object sender, EventArgs e)
        {
            _logger.Trace("chkHideSuccessful_CheckedChanged::sender(" + sender.LogParam() + ")" +
                                          "  e(" + e.LogParam() + ")");
            
            // Reruns the full rebuild, so the hidden count is recomputed from zero.
            UpdateUIItems();
        }

        /// <summary>
        /// Without Ctrl+Shift, builds a fixed-width text report with the same filtering as the list
        /// and puts it on the clipboard without showing a message.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            _logger.Trace("btnCopy_Click::sender(" + sender.LogParam() + ")" +
                                          "  e(" + e.LogParam() + ")");
            
            // If the user wants the full debug data, add the control key, this dumps the full object graph as raw json text
            if ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Control) == Keys.Control)
            {
                // TypeNameHandling.Auto writes a $type entry wherever the runtime type differs
                // from the declared type, so derived entity types can be told apart in the dump.
                Clipboard.SetText(JsonConvert.SerializeObject(ImportWizard.AnalyzeData, Formatting.Indented,
                                                                        new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto })
                                       );
                MessageBox.Show("Data on clipboard");
                return;
            }


            // Starts its own hidden count, so the footer matches the current checkbox state and
            // not the label.
            int hiddenCount = 0;
            string mainItemType = Enum.GetName(typeof(API.Models.ExcelAddin.ImportType), ImportWizard.AnalyzeData.Type);
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.AppendLine("Excel Row                 Description");
            strBuilder.AppendLine("========================= ===============================================================");

            foreach (API.Models.ExcelAddin.ExcelBaseEntity item in ImportWizard.AnalyzeData.Items)
            {
                if (item.ImportSuccess)
                {
                    if (this.chkHideSuccessful.Checked)
                    {
                        hiddenCount += 1;
                    }
                    else
                    {
                        // For example "Tests-7" is padded to 25 characters to sit under the
                        // header's 25-character rule. PadRight does not truncate, so a longer
                        // label pushes its description to the right.
                        strBuilder.Append((item.ExcelSheetName + "-" + item.ExcelRow.ToString()).PadRight(25, ' '));
                        string subItemString = "";
                        switch (item.ImportOperation)
                        {
                            case API.Models.ExcelAddin.ImportOperation.Update:
                                subItemString = "     Updated " + mainItemType + " [ " + item.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Create:
                                subItemString = "     Inserted " + mainItemType + " [ " + item.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Skip:
                                subItemString = "     Skipped " + mainItemType;
                                break;
                        }
                        // subItemString already begins with five spaces, which separate it from
                        // the padded label.
                        strBuilder.AppendLine(subItemString);

                        // This sits inside the not-hidden branch, so hiding successful rows drops
                        // these info lines here, while the list still shows them. Each line is
                        // indented 20 spaces with no row label.
                        if (item.ImportInfo.Count > 0)
                        {
                            foreach (string infoItem in item.ImportInfo)
                            {
                                strBuilder.AppendLine(new string(' ', 20) + infoItem);
                            }
                        }
                    }
                    if (item.SubEntities.Count > 0)
                    {
                        UpdateSubEntitiesStringBuilder(strBuilder, item.SubEntities, ref hiddenCount, mainItemType);
                    }
                }
                else
                {
                    foreach (string infoItem in item.ImportInfo)
                    {
                        // Failed rows are labelled by row number alone without the sheet name, and
                        // each message gets its own line.
                        strBuilder.Append(item.ExcelRow.ToString().PadRight(25, ' '));
                        strBuilder.AppendLine(infoItem);
                    }
                }
            }

            // The footer is added only when hiding is on. It counts hidden parents and steps
            // together.
            if (this.chkHideSuccessful.Checked)
            {
                strBuilder.AppendLine();
                strBuilder.AppendLine(String.Format("{0} Successful Hidden", hiddenCount));
            }

            // The two header lines guarantee non-empty text, which Clipboard.SetText requires.
            Clipboard.SetText(strBuilder.ToString());
        }

        /// <summary>
        /// Appends step lines to the caller's builder and adds hidden steps to the caller's count.
        /// A failed step gets a single line with all of its messages.
        /// </summary>
        private void UpdateSubEntitiesStringBuilder(StringBuilder sb, List<API.Models.ExcelAddin.ExcelBaseEntity> subItems, ref int hiddenCount, string mainItemType)
        {
            _logger.Trace("UpdateSubEntitiesStringBuilder::sb(" + sb.LogParam() + ")" +
                                        "  subItems(" + subItems.LogParam() + ")" +
                                        "  hiddenCount(" + hiddenCount.LogParam() + ")" +
                                        "  mainItemType(" + mainItemType.LogParam() + ")");
            
            foreach (API.Models.ExcelAddin.ExcelBaseEntity subItem in subItems)
            {
                if (subItem.ImportSuccess)
                {
                    if (this.chkHideSuccessful.Checked)
                    {
                        hiddenCount += 1;
                    }
                    else
                    {
                        // Steps are labelled by row number only, padded to 25 characters like the
                        // parent lines.
                        sb.Append(subItem.ExcelRow.ToString().PadRight(25, ' '));
                        string subItemString = "";
                        switch (subItem.ImportOperation)
                        {
                            case API.Models.ExcelAddin.ImportOperation.Update:
                                subItemString = "     Updated " + mainItemType + " Step [ " + subItem.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Create:
                                subItemString = "     Inserted " + mainItemType + " Step [ " + subItem.SystemId + " ]";
                                break;

                            case API.Models.ExcelAddin.ImportOperation.Skip:
                                subItemString = "     Skipped " + mainItemType + " Step";
                                break;
                        }
                        sb.AppendLine(subItemString);
                    }
                }
                else
                {
                    sb.Append(subItem.ExcelRow.ToString().PadRight(25, ' '));
                    // Messages are joined with spaces, so ["a", "b"] becomes "a b". A null list
                    // writes an empty description after the row label.
                    sb.AppendLine(subItem.ImportInfo == null ? "" : String.Join(" ", subItem.ImportInfo));
                }
            }
        }



        /// <summary>
        /// Disposes the component container when one exists, then lets the base class release the
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The checkbox starts unchecked, so the constructor's first build shows
        /// every row and hides the label. The label's initial text is only a placeholder until
        /// UpdateUIItems sets it.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvResults = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.lblSuccessCount = new Label();
            this.chkHideSuccessful = new CheckBox();
            this.btnCopy = new Button();
            this.SuspendLayout();
            // 
            // lvResults
            // 
            this.lvResults.Columns.AddRange(new ColumnHeader[] {
                                                               this.columnHeader1,
                                                               this.columnHeader2});
            this.lvResults.FullRowSelect = true;
            this.lvResults.HideSelection = false;
            this.lvResults.Location = new System.Drawing.Point(18, 17);
            this.lvResults.Name = "lvResults";
            this.lvResults.Size = new System.Drawing.Size(542, 175);
            this.lvResults.TabIndex = 3;
            this.lvResults.UseCompatibleStateImageBehavior = false;
            this.lvResults.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Excel Row";
            this.columnHeader1.Width = 115;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Details";
            this.columnHeader2.Width = 400;
            // 
            // lblSuccessCount
            // 
            this.lblSuccessCount.AutoSize = true;
            this.lblSuccessCount.Location = new System.Drawing.Point(133, 198);
            this.lblSuccessCount.Name = "lblSuccessCount";
            this.lblSuccessCount.Size = new System.Drawing.Size(81, 13);
            this.lblSuccessCount.TabIndex = 5;
            this.lblSuccessCount.Text = "12 items hidden";
            // 
            // chkHideSuccessful
            // 
            this.chkHideSuccessful.AutoSize = true;
            this.chkHideSuccessful.Location = new System.Drawing.Point(18, 198);
            this.chkHideSuccessful.Name = "chkHideSuccessful";
            this.chkHideSuccessful.Size = new System.Drawing.Size(103, 17);
            this.chkHideSuccessful.TabIndex = 4;
            this.chkHideSuccessful.Text = "Hide Successful";
            this.chkHideSuccessful.UseVisualStyleBackColor = true;
            this.chkHideSuccessful.CheckedChanged += new System.EventHandler(this.chkHideSuccessful_CheckedChanged);
            // 
            // btnCopy
            // 
            this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCopy.Location = new System.Drawing.Point(434, 198);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(126, 24);
            this.btnCopy.TabIndex = 6;
            this.btnCopy.Text = "Copy to ClipBoard";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // ucProcessResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.lvResults);
            this.Controls.Add(this.lblSuccessCount);
            this.Controls.Add(this.chkHideSuccessful);
            this.Name = "ucProcessResults";
            this.Size = new System.Drawing.Size(580, 230);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
