using System;
using Controller;
using Microsoft.Office.Interop.Outlook;
using Taldalio.Office.Outlook;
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
            m_WcfClient.OutlookCommIsReadeyEvent += new OutlookCommIsReadeyEventHandler(WcfClient_OutlookCommIsReadeyEvent);
            m_WcfClient.InitProcessMonitor(ClientId);
            LorvitecUserCtl = new LorvitecUserCtl(m_WcfClient);
            m_ItemContextMenuHandler = new ItemContextMenuHandler(Application);
        }

        /// <summary>
        /// The alert server started after Outlook and is now connected: it gets every contact of
        /// Outlook's contacts folder, with its phone numbers, under its entry id.
        /// </summary>
        private void WcfClient_OutlookCommIsReadeyEvent()
        {
            var outlookContacts = new OutlookContacts();
            foreach (object item in Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items)
            {
                ContactItem contactItem = item as ContactItem;
                if (contactItem == null)
                    continue;
                var contact = new OutlookContact { FullName = contactItem.FullName, EntryID = contactItem.EntryID, Key = contactItem.EntryID };
                foreach (ContactInfo.PhoneNumber number in new ContactInfo(contactItem).PhoneNumbers)
                    contact.PhoneDict[number.Number] = (PhoneType)Enum.Parse(typeof(PhoneType), number.Id.Replace("TelephoneNumber", ""));
                outlookContacts.OutlookContactCollection[contact.Key] = contact;
            }
            m_WcfClient.SetOutlookContacts(outlookContacts);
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
