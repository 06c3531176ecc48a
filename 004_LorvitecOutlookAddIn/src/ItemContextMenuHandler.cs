using Microsoft.Office.Interop.Outlook;
using Lorvitec.Office.Outlook;
using Excp = System.Exception;
using Comm = Microsoft.Office.Core.CommandBarButton;
using System;

namespace Lorvitec.OutlookAddIn
{
    internal class ItemContextMenuHandler : OutlookItemContextMenuHandler
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("ItemContextMenuHandler");

        private Microsoft.Office.Core.CommandBarPopup _ctxMenuPhone;
        private Microsoft.Office.Core.CommandBarButton[] _buttonsPhone;
        private ContactInfo _contact;
        private Application _app;
        private ContactItem outlookContact;
        
        LorvitecUserCtl m_LorvitecUserCtl;

        #region Create Context Menu

        private void OnMakeCall(Microsoft.Office.Core.CommandBarButton btn, ref bool CancelDefault)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Tags that contain "Address" do nothing here; every other tag must carry a
                    // five-character prefix followed by the number's index.
                    if (!btn.Tag.Contains("Address"))
                    {
                        // For a tag like "Phone3" this leaves "3", which becomes the selected
                        // index.
                        string indexStr = btn.Tag.Substring(5, btn.Tag.Length - 5);
                        _contact.SelectedIndex = int.Parse(indexStr);
                        // Outlook 
                        m_LorvitecUserCtl.PlaceCall(_contact.SkypeFormatNumber);
                    }
                }
                catch (Excp exp)
                {
                    // A malformed tag or a failed call is logged and swallowed, so the menu click
                    // itself never fails.
                    Log.Verbose("OnMakeCall: exception: " + exp.Message);
                    return;
                }
            }
        }

        #endregion
    }
}
