/*
 * Models a fixed-list drop-down field for DialogUI. Its properties can be copied from any
 * IDropDownInput. GetLabel supplies a right-aligned caption one font line high, and GetControl
 * builds a ComboBox whose choices come from a comma-separated string. The combo holds a reference
 * back to this model in its Tag, so DialogUI.GetParameters can submit the combo's text under
 * SubmitVariable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using System.Reflection;

using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
	
[AnalyzeLogging]
public class DropDownInput : IDesktopControl,IDropDownInput
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
	
	public string Label { get; set; }
		public string SelectedItem { get; set; }
		public string DropDownItems { get; set; }
		public int Row { get; set; }
		public int Col { get; set; }
		public string SubmitVariable { get; set; }
		public bool MultiSelect { get; set; }

			
		
		public DropDownInput()
		{

            _logger.Trace($"<constructor>DropDownInput::");
		}
		public DropDownInput(IDropDownInput ddi)
		{
            _logger.Trace($"<constructor>DropDownInput::ddi({ddi.LogParam()})");
			Label = ddi.Label;
			SelectedItem = ddi.SelectedItem;
			DropDownItems = ddi.DropDownItems;
			Row = ddi.Row;
			Col = ddi.Col;
			SubmitVariable = ddi.SubmitVariable;
			MultiSelect = ddi.MultiSelect;
			
		}


		public Label GetLabel(int left, int width, int nextTop, Dictionary<string, string> parameters)
		{
            _logger.Trace($"GetLabel::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
			Label lblaTxt = new Label();
            lblaTxt.AutoSize = false;
            lblaTxt.Text = Label;
            lblaTxt.Location = new Point(left, nextTop);
            lblaTxt.Size = new Size(width, lblaTxt.Font.Height);
            lblaTxt.TextAlign = ContentAlignment.MiddleRight;

            return lblaTxt;
        }

		public Control GetControl(int left, int width, int nextTop, Dictionary<string, string> parameters)
		{
            _logger.Trace($"GetControl::left({left.LogParam()})  width({width.LogParam()})  nextTop({nextTop.LogParam()})  parameters({parameters.LogParam()})");
			
			ComboBox txtInput = new ComboBox();
            txtInput.AutoSize = false;
            txtInput.Location = new Point(left, nextTop);
            txtInput.Size = new Size(width, txtInput.Font.Height + 4);
            txtInput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtInput.TabIndex = 0;
            txtInput.TabStop = true;
            txtInput.Tag = this;
			// DropDownList style lets the user pick only from the list, not type free text.
			txtInput.DropDownStyle = ComboBoxStyle.DropDownList;

			// Empty entries are removed, so "a,,b," yields the two items a and b. DropDownItems
			// must be non-null here, or Split cannot be called.
			string[] items = DropDownItems.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			foreach (string item in items)
			{
				txtInput.Items.Add(item);
			}


            string selectedItem = SelectedItem;
            // A value already present in parameters under SubmitVariable takes precedence over
            // SelectedItem as the initial text.
            txtInput.Text = (parameters.ContainsKey(SubmitVariable) ? parameters[SubmitVariable] : selectedItem);
			return txtInput;
		}
	}
}
