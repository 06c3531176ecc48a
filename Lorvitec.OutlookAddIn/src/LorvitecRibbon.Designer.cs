using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Taldalio.Office.Outlook;

namespace Lorvitec.OutlookAddIn
{
    partial class LorvitecRibbon
    {
        /// <summary>
        /// The icon keys that AddCallButton uses. The art is missing: each is a blank 16x16
        /// placeholder, told apart only by the alpha of its first pixel (1 for the first key, 2 for
        /// the next...), too faint to see.
        /// </summary>
        private static readonly string[] CallIconKeys = { "office16", "home16", "OfficePhone16", "user16", "MobilePhone16", "primary16" };

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupLorvitec = this.Factory.CreateRibbonGroup();
            this.LorvitecCallMenu = this.Factory.CreateRibbonMenu();
            this.RibbonCallImgList = new ImageList(this.components);
            // 
            // groupLorvitec
            // 
            this.groupLorvitec.Items.Add(this.LorvitecCallMenu);
            this.groupLorvitec.Label = "Lorvitec";
            this.groupLorvitec.Name = "groupLorvitec";
            // 
            // LorvitecCallMenu
            // 
            this.LorvitecCallMenu.Label = "Call";
            this.LorvitecCallMenu.Name = "LorvitecCallMenu";
            // 
            // RibbonCallImgList
            // 
            this.RibbonCallImgList.ColorDepth = ColorDepth.Depth32Bit;
            this.RibbonCallImgList.ImageSize = new Size(16, 16);
            for (int i = 0; i < CallIconKeys.Length; i++)
            {
                Bitmap blank = new Bitmap(16, 16);
                blank.SetPixel(0, 0, Color.FromArgb(i + 1, 0, 0, 0));
                this.RibbonCallImgList.Images.Add(CallIconKeys[i], blank);
            }
            // 
            // LorvitecRibbon
            // 
            this.Load += new RibbonUIEventHandler(this.LorvitecRibbon_Load);
        }

        /// <summary>
        /// Takes the contact of the inspector the ribbon is shown in, follows its changes and builds
        /// the call menu.
        /// </summary>
        private void LorvitecRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            Inspector inspector = this.Context as Inspector;
            _item = inspector == null ? null : inspector.CurrentItem as ContactItem;
            if (_item == null)
                return;
            if (!_event)
            {
                _item.PropertyChange += new ItemEvents_10_PropertyChangeEventHandler(OnPropertyChanged);
                _event = true;
            }
            BuildCallMenu();
        }

        private void BuildCallMenu()
        {
            _contact = new ContactInfo(_item);
            for (int i = 0; i < _contact.PhoneNumbers.Count; i++)
            {
                AddCallButton(_contact.PhoneNumbers[i], i);
            }
        }
    }
}
