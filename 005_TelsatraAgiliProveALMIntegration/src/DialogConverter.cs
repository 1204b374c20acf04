/*
 * Produces a fresh Dialog, returned as IDialog, from an existing one. The title, the submit and
 * cancel texts and the submit and cancel actions are copied first. Each entry of the source's
 * uicontrols list is then rebuilt as a new instance in the result's Controls. Only TextInput,
 * LabelText and SelectionGroupInput entries are carried over, each with its grid position and
 * text, plus its label, submit variable, password flag or items parameter where the type has them.
 * Any other control type is dropped without notice, and the surviving controls keep their source
 * order.
 */
using System;
using System.Windows.Forms;

using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using System.Reflection;

using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
	[AnalyzeLogging]
	public static class DialogConverter
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
		
		
		public static IDialog Convert(Telsatra.AgiliProve.ALM.Integration.ClientDialog.Dialog uiDialog)
		{
			_logger.Trace($"Convert::uiDialog({uiDialog.LogParam()})");

			Telsatra.AgiliProve.ALM.Integration.ClientDialog.Dialog ret = new Telsatra.AgiliProve.ALM.Integration.ClientDialog.Dialog()
			{
				CancelAction = uiDialog.CancelAction,
				CancelText = uiDialog.CancelText,
				SubmitAction = uiDialog.SubmitAction,
				SubmitText = uiDialog.SubmitText,
				Title = uiDialog.Title

			};
			ret.CancelAction = uiDialog.CancelAction;
			ret.CancelText = uiDialog.CancelText;

			foreach (Telsatra.AgiliProve.ALM.Integration.ClientDialog.IDesktopControl control in uiDialog.uicontrols)
			{
				if (control is TextInput)
				{
					TextInput txt = (TextInput)control;
					ret.Controls.Add(new Telsatra.AgiliProve.ALM.Integration.ClientDialog.TextInput()
					{ Col = txt.Col, Label = txt.Label, Password = txt.Password, Row = txt.Row, SubmitVariable = txt.SubmitVariable, Text = txt.Text });
				}
				if (control is LabelText)
				{
					LabelText txt = (LabelText)control;
					ret.Controls.Add(new Telsatra.AgiliProve.ALM.Integration.ClientDialog.LabelText()
					{ Col = txt.Col, Row = txt.Row, Text = txt.Text});
				}

				if (control is SelectionGroupInput)
				{
					SelectionGroupInput sg = (SelectionGroupInput)control;
					ret.Controls.Add(new Telsatra.AgiliProve.ALM.Integration.ClientDialog.SelectionGroupInput()
					{ Col = sg.Col, Label = sg.Label, Row = sg.Row, ItemsParameter = sg.ItemsParameter, SubmitVariable = sg.SubmitVariable, Text = sg.Text });
				}
			}

			return ret;
		}
	}
}
