using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Taldalio.Office.Outlook
{
    /// <summary>
    /// Hooks the item context menu of the Outlook application; a subclass adds its controls to the
    /// menu each time it is shown.
    /// </summary>
    public abstract class OutlookItemContextMenuHandler
    {
        protected OutlookItemContextMenuHandler(Application application)
        {
            application.ItemContextMenuDisplay += OnItemContextMenuDisplay;
        }

        protected abstract void OnItemContextMenuDisplay(CommandBar commandBar, Selection selection);
    }
}
