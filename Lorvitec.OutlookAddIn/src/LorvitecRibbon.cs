using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Taldalio.Office.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Lorvitec.OutlookAddIn
{
    public partial class LorvitecRibbon : RibbonBase
    {
        private static readonly TracerX.Logger Log =
            TracerX.Logger.GetLogger("LorvitecRibbon");

        private System.ComponentModel.IContainer components;

        private Microsoft.Office.Interop.Outlook.ContactItem _item;
        private ContactInfo _contact;
        private bool _event;
        private LorvitecUserCtl m_LorvitecUserCtl;

        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupLorvitec;
        public Microsoft.Office.Tools.Ribbon.RibbonMenu LorvitecCallMenu;
        private System.Windows.Forms.ImageList RibbonCallImgList;

        public LorvitecRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Add a call button to the ribbon. 
        /// Icon depends on which name is the number as.
        /// These may need to be changed should Outlook change their naming scheme.
        /// </summary>
        /// <param name="number">Phone Number to add into the button info</param>
        /// <param name="index">Contact index for Click method</param>
        private void AddCallButton(ContactInfo.PhoneNumber number, int index)
        {
            RibbonButton button = Factory.CreateRibbonButton();
            button.Label = number.ToString();
            button.Name = number.Id;
            // The tag keeps the number's index in the contact so OnMakeCall can select it again;
            // this index must stay in step with the contact's number list.
            button.Tag = index;
            // work out which icon to use...
            string icon = "";
            // The order of these checks matters: a label holding more than one of the names takes
            // the icon of the first one tested, so Business wins over Mobile.
            if (button.Label.Contains("Business")) icon = "office16";
            else if (button.Label.Contains("Home")) icon = "home16";
            else if (button.Label.Contains("Other")) icon = "OfficePhone16";
            else if (button.Label.Contains("Assistant")) icon = "user16";
            else if (button.Label.Contains("Company")) icon = "office16";
            else if (button.Label.Contains("Mobile")) icon = "MobilePhone16";
            else if (button.Label.Contains("Primary")) icon = "primary16";
            // Labels that match none of the names above get no button at all, so such a number is
            // left out of the menu and never wired to OnMakeCall.
            if (string.IsNullOrEmpty(icon)) return; // should never happen...
            button.Image = RibbonCallImgList.Images[icon];
            //add it onto the ribbon
            button.Click += OnMakeCall;
            LorvitecCallMenu.Items.Add(button);
        }

        /// <summary>
        /// Places a call to the phone number whose index is held in the button's tag.
        /// </summary>
        /// <param name="sender">The clicked call button.</param>
        /// <param name="e"></param>
        private void OnMakeCall(object sender, RibbonControlEventArgs e)
        {
            if (sender is RibbonButton)
                try
                {
                    // Getting the call item to place ...
                    RibbonButton btn = (RibbonButton) sender;
                    // Get number
                    _contact.SelectedIndex = (int)btn.Tag;
                    // Outlook 
                    m_LorvitecUserCtl = Globals.ThisAddIn.LorvitecUserCtl;
                    m_LorvitecUserCtl.PlaceCall(_contact.SkypeFormatNumber);
                    // Restarting the menu
                    LorvitecCallMenu.Enabled = false;
                    // Switching the menu off and on again after a call is the only step that
                    // resets it here, and it runs only when PlaceCall did not throw.
                    LorvitecCallMenu.Enabled = true;
                }
                catch (System.Exception exp)
                {
                    // Re-enable the menu so a failed call never leaves it switched off; the
                    // exception is logged and goes no further.
                    LorvitecCallMenu.Enabled = true;
                    Log.Verbose(exp);
                }
        }

        /// <summary>
        /// This method is executed whenever the selected outlook object is changed.
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged(string name)
        {
            // Only changes to properties that ContactInfo supports rebuild the menu; a null or
            // empty name is ignored.
            if (string.IsNullOrEmpty(name) || !ContactInfo.IsPropertySupported(name))
                return;
            // clean-out the menu
            foreach (RibbonControl ctrl in LorvitecCallMenu.Items)
                ctrl.Dispose();
            LorvitecCallMenu.Items.Clear();
            // build the menu back in
            BuildCallMenu();
        }
    }
}
