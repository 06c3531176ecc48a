using System.Windows.Forms;

namespace Taldalio.Office.Outlook
{
    /// <summary>The panel that fills an OutlookPropertyPage; a derived page puts its controls on it.</summary>
    public class OutlookPropertyPagePanel : Panel
    {
    }
}
