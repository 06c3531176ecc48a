/*
 * Adds a temporary "Call" popup to Outlook's item context menu when exactly one contact is
 * selected, and places a call through the add-in's user control when one of its buttons is
 * clicked. OnItemContextMenuDisplay stores the contact, its ContactInfo wrapper and the buttons in
 * fields. OnMakeCall reads those fields later, so it relies on the menu having been built first.
 * Each button's tag carries its phone number's index, which the click handler parses back out.
 */
using Microsoft.Office.Interop.Outlook;
using Taldalio.Office.Outlook;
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

        public ItemContextMenuHandler(Application app)
            : base(app)
        {
            _app = app;
        }

        /// <summary>
        /// For a single selected contact, adds a popup with one button per phone number; each
        /// button's tag is "Phone" and the number's index.
        /// </summary>
        protected override void OnItemContextMenuDisplay(Microsoft.Office.Core.CommandBar commandBar, Selection selection)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Selection is 1-based; if there are zero or several items, or the item is not
                    // a contact, no menu is added.
                    outlookContact = selection.Count == 1 ? selection[1] as ContactItem : null;
                    if (outlookContact == null)
                        return;
                    m_LorvitecUserCtl = Globals.ThisAddIn.LorvitecUserCtl;
                    _contact = new ContactInfo(outlookContact);
                    // Temporary controls are not kept after Outlook closes, so the popup is
                    // rebuilt each time the menu is shown.
                    _ctxMenuPhone = (Microsoft.Office.Core.CommandBarPopup)commandBar.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlPopup, Temporary: true);
                    _ctxMenuPhone.Caption = "Call";
                    // With no phone numbers the popup is still added, but empty.
                    _buttonsPhone = new Microsoft.Office.Core.CommandBarButton[_contact.PhoneNumbers.Count];
                    for (int i = 0; i < _buttonsPhone.Length; i++)
                    {
                        _buttonsPhone[i] = (Microsoft.Office.Core.CommandBarButton)_ctxMenuPhone.Controls.Add(Microsoft.Office.Core.MsoControlType.msoControlButton, Temporary: true);
                        _buttonsPhone[i].Caption = _contact.PhoneNumbers[i].ToString();
                        // The third number gets the tag "Phone2"; OnMakeCall drops the first five
                        // characters to recover 2.
                        _buttonsPhone[i].Tag = "Phone" + i;
                        _buttonsPhone[i].Click += OnMakeCall;
                    }
                }
                catch (System.Exception exp)
                {
                    // Errors are only logged, so the popup may be left partly built.
                    Log.Verbose("OnItemContextMenuDisplay: exception: " + exp.Message);
                }
            }
        }

        private void OnMakeCall(Microsoft.Office.Core.CommandBarButton btn, ref bool CancelDefault)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!btn.Tag.Contains("Address"))
                    {
                        // "Phone2" becomes Substring(5, 1), which is "2", so SelectedIndex is 2
                        // and PlaceCall receives that number in ContactInfo's Skype format.
                        string indexStr = btn.Tag.Substring(5, btn.Tag.Length - 5);
                        _contact.SelectedIndex = int.Parse(indexStr);
                        // Outlook 
                        m_LorvitecUserCtl.PlaceCall(_contact.SkypeFormatNumber);
                    }
                }
                catch (System.Exception exp)
                {
                    Log.Verbose("OnMakeCall: exception: " + exp.Message);
                    return;
                }
            }
        }

        #endregion
    }
}
