// Stand-in for the VSTO ribbon runtime (Microsoft.Office.Tools.Ribbon, Microsoft.Office.Tools.Outlook),
// part of the host program that is not here: only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonControl : Component
    {
        public string Name { get; set; }
        public object Tag { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public string Label { get; set; }
        public Image Image { get; set; }

        public event RibbonControlEventHandler Click;

        /// <summary>Does what a click does.</summary>
        public void PerformClick()
        {
            RibbonControlEventHandler handler = Click;
            if (handler != null)
                handler(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonMenu : RibbonControl
    {
        public RibbonMenu()
        {
            Items = new List<RibbonControl>();
            Enabled = true;
        }

        public string Label { get; set; }
        public bool Enabled { get; set; }
        public IList<RibbonControl> Items { get; private set; }
    }

    public class RibbonGroup : RibbonControl
    {
        public RibbonGroup()
        {
            Items = new List<RibbonControl>();
        }

        public string Label { get; set; }
        public IList<RibbonControl> Items { get; private set; }
    }

    public class RibbonFactory
    {
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonMenu CreateRibbonMenu() { return new RibbonMenu(); }
    }

    /// <summary>A ribbon; the host sets its Context (the window it is shown in) and loads it.</summary>
    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; private set; }
        public object Context { get; set; }

        public event RibbonUIEventHandler Load;

        /// <summary>The host's part: the ribbon is shown.</summary>
        public void RaiseLoad()
        {
            RibbonUIEventHandler handler = Load;
            if (handler != null)
                handler(this, new RibbonUIEventArgs());
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>Makes the VSTO objects of an Outlook add-in.</summary>
    public class Factory
    {
        public Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory()
        {
            return new Microsoft.Office.Tools.Ribbon.RibbonFactory();
        }
    }
}
