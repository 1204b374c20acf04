// Stand-in for Telerik UI for WinForms (label, scrollable panel, shaped form, element tree), built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On }
}

namespace Telerik.WinControls
{
    /// <summary>A node of a control's element tree.</summary>
    public class RadElement
    {
        public string Text { get; set; }
        public List<RadElement> Children { get; } = new List<RadElement>();
        public RadElement GetChildAt(int index) => Children[index];
    }
}

namespace Telerik.WinControls.UI
{
    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel() { AutoSize = true; }

        /// <summary>Kept for the designer; scrolling is done by the panel that holds the label.</summary>
        public bool AutoScroll { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A panel whose PanelContainer scrolls over the controls put into it.</summary>
    public class RadScrollablePanel : Panel, ISupportInitialize
    {
        public RadScrollablePanel() { Controls.Add(PanelContainer); }

        public Panel PanelContainer { get; } = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A borderless pop-up window that does not take the focus when shown.</summary>
    public class ShapedForm : Form
    {
        public ShapedForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        protected override bool ShowWithoutActivation => true;
    }

    /// <summary>A button of an element tree, shown by its owner as a tool strip button.</summary>
    public class RadButtonElement : RadElement
    {
        internal readonly ToolStripButton Item = new ToolStripButton();
        internal Action<RadButtonElement> Click;
    }

    public class RadToggleButtonElement : RadButtonElement
    {
        private ToggleState _state;

        /// <summary>Setting a new state shows it on the button and runs the button's action.</summary>
        public ToggleState ToggleState
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                Item.Checked = value == ToggleState.On;
                Click?.Invoke(this);
            }
        }
    }
}
