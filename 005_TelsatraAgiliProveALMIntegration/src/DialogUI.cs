/*
 * Hosts a modal form whose body is built at run time from IDesktopControl models. Callers add
 * models one by one through AddControl, which asks each model for a caption and an input and
 * stacks them down the scrolling panel. The caller may then call AdjustHeight to shrink the form
 * to its content and Show to display it. After that, GetParameters copies the entered values into
 * a dictionary keyed by each model's SubmitVariable. The row cursor, column geometry, first input
 * and control count are layout state shared between these calls.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using System.Reflection;

using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
	[AnalyzeLogging]
    public partial class DialogUI : Form
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
	public string UIAction = null;
				
		/// <summary>
		/// Row cursor: the top of the next row, starting 10 pixels below the panel top and pushed
		/// down by each AddControl call.
		/// </summary>
		private int nextTop = 10;
		private int lblLeft = 0;
		private int lblWidth = 0;
		private int ctrlLeft = 0;
		private int ctrlWidth = 0;
		private Control firstControl = null;
		private int controlCount = 0;
		
		
		public DialogUI()
		{
            _logger.Trace($"<constructor>DialogUI::");
			InitializeComponent();

			// Splits the panel width, less a 20-pixel margin, into seven units: two for captions
			// and five for inputs. A 380-pixel panel gives 51 per unit, so captions sit at 10 with
			// width 102 and inputs sit at 122 with width 255.
			int cols = (this.pnlControls.Width - 20) / 7;
			
			this.lblLeft = 10;
			this.lblWidth = cols * 2;
			
			this.ctrlWidth = cols * 5;
			this.ctrlLeft = this.lblWidth + this.lblLeft + 10;
			
		}

        public DialogResult Show()
        {
           _logger.Trace($"Show::");
			// A lone multiline text box is stretched to the panel height minus 20 and anchored on
			// all sides, so it grows with the form.
			if (this.controlCount == 1)
			{
				if (this.firstControl is TextBox)
				{
					if (((TextBox)this.firstControl).Multiline)
					{
						this.firstControl.Height = this.firstControl.Parent.ClientRectangle.Height - 20;
						this.firstControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
					}
				}
			}

			return this.ShowDialog();
		}

        public void SetAcceptText(string text)
        {
           _logger.Trace($"SetAcceptText::text({text.LogParam()})");
			this.btnAccept.Text = text;
		}
        public void SetCancelText(string text)
        {
           _logger.Trace($"SetCancelText::text({text.LogParam()})");
			this.btnCancel.Text = text;
		}
		
		
		public void SetErrorText(string errorMessage, string errorDetails)
		{
           _logger.Trace($"SetErrorText::errorMessage({errorMessage.LogParam()})  errorDetails({errorDetails.LogParam()})");
			this.lblErrorMessage.Text= errorMessage;
			this.toolTip1.SetToolTip(this.lblErrorMessage, errorDetails);
		}
		public void AddControl(IDesktopControl control, Dictionary<string, string> parameters)
        {
           _logger.Trace($"AddControl::control({control.LogParam()})  parameters({parameters.LogParam()})");
			this.controlCount ++;
			
            Control lbl = control.GetLabel(this.lblLeft, this.lblWidth, this.nextTop, parameters);
            Control ctrl;

			// HTML labels span both columns from the caption's left edge, which is 357 pixels with
			// the widths above.
			if (control is Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl.ILabelHtml )
			{
				ctrl = control.GetControl(this.lblLeft, this.ctrlWidth + this.lblWidth, this.nextTop, parameters);
			}
			else
			{
				ctrl = control.GetControl(this.ctrlLeft, this.ctrlWidth, this.nextTop, parameters);
			}
			
			
			if (lbl != null)
			{
				// Moves the row cursor below whichever of caption or input ends lower, plus 3
				// pixels. At top 10, a caption 15 high gives 28, and an input 21 high then gives
				// 34.
				if (lbl.Top + lbl.Height > this.nextTop) this.nextTop = lbl.Top + lbl.Height + 3;

				this.pnlControls.Controls.Add(lbl);
			}
			if (ctrl != null)
			{
                

                // LabelHtml instances are not recorded as the first control, which is the control
                // Show inspects.
                if (this.firstControl == null && !(control is LabelHtml))
                {
                    this.firstControl = ctrl;
                }
				if (ctrl.Top + ctrl.Height + 3 > this.nextTop) this.nextTop = ctrl.Top + ctrl.Height + 3;

				this.pnlControls.Controls.Add(ctrl);
			}
		}

        public void GetParameters(Dictionary<string, string> parameters)
        {
           _logger.Trace($"GetParameters::parameters({parameters.LogParam()})");
			// Only direct children of the panel are read, each through the model stored in its
			// Tag. Untagged controls, such as the captions built here, are skipped. When two
			// controls share a SubmitVariable, the later one's value is kept.
			foreach (Control ctrl in this.pnlControls.Controls)
			{
				if (ctrl.Tag is ITextInput)
				{
					ITextInput que = (ITextInput)ctrl.Tag;
					parameters[que.SubmitVariable] = ctrl.Text;
				}

				if (ctrl.Tag is IMemoInput)
				{
					IMemoInput que = (IMemoInput)ctrl.Tag;
					parameters[que.SubmitVariable] = ctrl.Text;
				}

				if (ctrl.Tag is ISelectionGroupInput)
				{
					ISelectionGroupInput que = (ISelectionGroupInput)ctrl.Tag;
					parameters[que.SubmitVariable] = que.SelectedItem;
				}

				if (ctrl.Tag is ICheckBoxInput)
				{
					ICheckBoxInput que = (ICheckBoxInput)ctrl.Tag;
					parameters[que.SubmitVariable] = (((CheckBox)ctrl).Checked) ? que.CheckedValue : que.UnCheckedValue;
				}

				if (ctrl.Tag is IDropDownInput)
				{
					IDropDownInput que = (IDropDownInput)ctrl.Tag;
					parameters[que.SubmitVariable] = ((ComboBox)ctrl).Text;
				}

			}
		}
    
		public void AdjustHeight()
		{
           _logger.Trace($"AdjustHeight::");
			int pos = 0;
			
			foreach (Control ctrl in this.pnlControls.Controls)
			{
				if (ctrl.Top + ctrl.Height > pos) pos = ctrl.Top + ctrl.Height;
			}

			// Shrinks the form so the panel ends 5 pixels below its lowest child. For a 307-pixel
			// panel whose content ends at 100, 202 pixels come off the form's height.
			if (pos + 5 < this.pnlControls.Height)
			{
				int diff = this.pnlControls.Height - (pos + 5);
				
				this.Height -= diff;
			}
		}
	}
}
