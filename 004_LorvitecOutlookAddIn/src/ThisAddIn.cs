using System;
using Microsoft.Office.Interop.Outlook;
using WcfClientLib;

namespace Lorvitec.OutlookAddIn
{
    /// <summary>
    /// The add-in as Outlook loads it: its startup connects to the alert server as the Outlook
    /// client and hooks the call menus.
    /// </summary>
    public class ThisAddIn
    {
        private const string ClientId = "Outlook";
        private WcfClient m_WcfClient;
        private ItemContextMenuHandler m_ItemContextMenuHandler;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, Application application)
        {
            Application = application;
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
        }

        public Application Application { get; private set; }

        public LorvitecUserCtl LorvitecUserCtl { get; private set; }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            m_WcfClient = new WcfClient();
            m_WcfClient.InitProcessMonitor(ClientId);
            LorvitecUserCtl = new LorvitecUserCtl(m_WcfClient);
            m_ItemContextMenuHandler = new ItemContextMenuHandler(Application);
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            m_WcfClient.ProcessMonitor.Stop();
            m_WcfClient.CleanupClientProxy();
        }
    }

    /// <summary>The add-in's objects that its classes reach.</summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }
    }
}
