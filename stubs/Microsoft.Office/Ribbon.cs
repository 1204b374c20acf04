// Stand-in for the VSTO ribbon runtime (Microsoft.Office.Tools.Ribbon, Microsoft.Office.Tools.Excel,
// Microsoft.Office.Core), for hosts without Office: the ribbon classes that an add-in builds its
// ribbon from, and what a host needs to load that ribbon and press its buttons.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
}

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>What the host hands an Excel add-in; it keeps the add-in's one ribbon factory.</summary>
    public class ApplicationFactory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();
        public RibbonFactory GetRibbonFactory() => ribbonFactory;
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public enum RibbonControlIdType { Custom, Office }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    /// <summary>Creates the parts of a ribbon and keeps the ribbons made with it.</summary>
    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
    }

    public class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
        /// <summary>The window that the control was used in.</summary>
        public object Context { get; protected set; }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonTab : RibbonControl
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
        public Microsoft.Office.Core.RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>What the host does when the user presses the button in a window.</summary>
        public void PerformClick(object context)
        {
            Context = context;
            Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }
        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }

        /// <summary>What the host does when it shows the ribbon.</summary>
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs());

        /// <summary>The host's lookup of a button by its label.</summary>
        public RibbonButton FindButton(string label) =>
            Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().FirstOrDefault(b => b.Label == label);
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;
        protected RibbonCollectionBase(RibbonFactory factory) { this.factory = factory; }
        protected T GetRibbon<T>() where T : RibbonBase => factory.Ribbons.OfType<T>().FirstOrDefault();
    }
}
