/*
 * Models a radio-button choice for DialogUI. The option list is read once, in the parameterised
 * constructor, from the parameters entry named by ItemsParameter. GetControl then lays out one
 * radio button per option inside a panel tagged with this model. The buttons' event handlers keep
 * SelectedItem current, and DialogUI.GetParameters submits that property under SubmitVariable.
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
public class SelectionGroupInput : IDesktopControl,ISelectionGroupInput
	{
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
	
	public string Label { get; set; }
		public string ItemsParameter { get; set; }
		public string Text { get; set; }
		public int Row { get; set; }
		public int Col { get; set; }
		public string SubmitVariable { get; set; }
        public bool AutoSelect { get; set; } = true;

        
       public string SelectedItem { get; set; }
		/// <summary>
		/// Comma-separated option list; it stays empty unless the parameterised constructor sets
		/// it.
		/// </summary>
		string ToStatuses = "";

		public SelectionGroupInput()
		{

            _logger.Trace($"<constructor>SelectionGroupInput::");
		}

		public SelectionGroupInput(ISelectionGroupInput sg,Dictionary<string,string> parameters)
		{
            _logger.Trace($"<constructor>SelectionGroupInput::sg({sg.LogParam()})  parameters({parameters.LogParam()})");
			Label = sg.Label;
			ItemsParameter = sg.ItemsParameter;
			Text = sg.Text;
			Row = sg.Row;
			Col = sg.Col;
			SubmitVariable = sg.SubmitVariable;
            AutoSelect = sg.AutoSelect;
			// The items parameter must exist in parameters, or the dictionary indexer throws
			// KeyNotFoundException.
			ToStatuses = parameters[sg.ItemsParameter];
			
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
	
	

			
			//panel that holds radio buttons
			Panel grpInput = new Panel();
			grpInput.TabStop = false;
			grpInput.Tag = this;
			
			// Empty entries are kept, so "a,,b" gives three buttons with a blank middle one. An
			// empty ToStatuses gives one blank button.
			string[] statuses = this.ToStatuses.Split(",".ToCharArray());

			int y = 0;
			foreach (string status in statuses)
			{
				
				RadioButton rb = new RadioButton();
                rb.AutoSize = false;
                rb.Location = new Point(2, y);
                rb.Size = new Size(width, rb.Font.Height + 4);
                rb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                rb.TabIndex = 0;
                rb.TabStop = true;

				// A single & would be taken as a mnemonic marker and hidden, so it is doubled for
				// display.
				rb.Text = status.Replace("&", "&&");
				
				// Runs on every change of this button's Checked state and stores the button's text
				// with the doubling undone.
				rb.CheckedChanged += (sender, e) => { this.SelectedItem = rb.Text.Replace("&&", "&"); };

                rb.Click += (sender, e) =>
                {
                   
                    if (sender == rb)
                    {
                        if (rb.Checked)
                        {
                            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
                            {
                                if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                                {
                                    // Ctrl+Shift-clicking the checked button clears the group.
                                    // Unchecking raises CheckedChanged, which writes the button
                                    // text back, so SelectedItem must be blanked after this line.
                                    rb.Checked = false;
                                    this.SelectedItem = "";
                                }
                            }
                        }
                    }
                    };
				
                grpInput.Controls.Add(rb);

				// Only the first button sees y as 0. Checking it after it has joined the panel
				// also sets SelectedItem through the CheckedChanged handler.
				if (y == 0)
				{
					if (AutoSelect)
					{
						rb.Checked = true;
					}
				}

				y += rb.Height + 3;
			}

			grpInput.AutoSize = false;
            grpInput.Location = new Point(left, nextTop);
            // The panel height is the sum of the button heights plus 3 pixels per button. With
            // buttons 17 high, three options give 60.
            grpInput.Size = new Size(width, y);
            grpInput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpInput.TabIndex = 0;
			
			return grpInput;
		}
	}
}
