using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.Integration.UI
{
    /// <summary>
    /// Shows the messages that the rules queued while they ran (name, then description), once
    /// processing is over.
    /// </summary>
    public class PostProcessUI : Form
    {
        public PostProcessUI(List<PostProcessMessage> messages)
        {
            Text = "AgiliProve";
            Width = 500;
            Height = 350;
            StartPosition = FormStartPosition.CenterScreen;

            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            foreach (var message in messages)
                text.AppendText(message.Name + Environment.NewLine + message.Description + Environment.NewLine + Environment.NewLine);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            Controls.Add(text);
            Controls.Add(ok);
        }
    }
}
