// Stand-in for Office's command bars (Microsoft.Office.Core), part of the host program that is not
// here: only the members this project calls.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
        public string Tag { get; set; }
    }

    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        private readonly List<CommandBarControl> _controls = new List<CommandBarControl>();

        /// <summary>
        /// Id, Parameter, Before and Temporary are ignored in this stub, so each control goes last
        /// and stays; Office inserts it before the position Before gives and drops Temporary ones
        /// on close.
        /// </summary>
        public CommandBarControl Add(MsoControlType Type, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl control = Type == MsoControlType.msoControlPopup ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            _controls.Add(control);
            return control;
        }

        public IEnumerator<CommandBarControl> GetEnumerator()
        {
            return _controls.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CommandBar
    {
        public CommandBar()
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup()
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Does what a click does.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            _CommandBarButtonEvents_ClickEventHandler handler = Click;
            if (handler != null)
                handler(this, ref cancelDefault);
        }
    }
}
