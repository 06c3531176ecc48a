using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lorvitec.OutlookAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace Backend.Tests
{
    /// <summary>The add-in as the Outlook stand-in runs it, connected to the AlertServer stand-in.</summary>
    public class AddInTests : IDisposable
    {
        private readonly AlertServerProcess _server = new AlertServerProcess();
        private readonly OutlookApplication _application = new OutlookApplication();
        private readonly ThisAddIn _addIn;
        private readonly ContactItem _contact = new ContactItem
        {
            FullName = "Ann Lee",
            BusinessTelephoneNumber = "555-1001",
            MobileTelephoneNumber = "+1 (555) 100-2002",
            HomeTelephoneNumber = "5551003"
        };

        public AddInTests()
        {
            _addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), _application);
            _addIn.ThisAddIn_Startup(_application, EventArgs.Empty);
            // The server prints this once the add-in has connected. Tests that dial before then
            // would have no server side.
            _server.WaitForLine("Outlook: Initialize");
        }

        public void Dispose()
        {
            _addIn.ThisAddIn_Shutdown(_application, EventArgs.Empty);
            _server.Dispose();
        }

        private LorvitecRibbon ShowRibbon()
        {
            var ribbon = new LorvitecRibbon { Context = new Inspector(_contact) };
            ribbon.RaiseLoad();
            return ribbon;
        }

        private static RibbonButton[] Buttons(LorvitecRibbon ribbon)
        {
            return ribbon.LorvitecCallMenu.Items.Cast<RibbonButton>().ToArray();
        }

        /// <summary>The key of the ribbon's icon that the button shows (the blank placeholders differ in one pixel's alpha).</summary>
        private static string IconKey(LorvitecRibbon ribbon, RibbonButton button)
        {
            // Reads the private field by name, so renaming RibbonCallImgList breaks every icon
            // assertion.
            var icons = (ImageList)typeof(LorvitecRibbon).GetField("RibbonCallImgList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ribbon);
            // Only pixel (0,0) is compared. Single throws if no icon matches, or if two icons
            // share that pixel.
            return icons.Images.Keys.Cast<string>().Single(key =>
                ((Bitmap)icons.Images[key]).GetPixel(0, 0) == ((Bitmap)button.Image).GetPixel(0, 0));
        }

        [Fact]
        public void RibbonMenuListsTheNumbersWithTheirIconsAndDialsTheClickedOne()
        {
            LorvitecRibbon ribbon = ShowRibbon();
            RibbonButton[] buttons = Buttons(ribbon);
            // The labels come in Business, Home, Mobile order, not in the order the contact's
            // properties were set.
            Assert.Equal(new[] { "Business: 555-1001", "Home: 5551003", "Mobile: +1 (555) 100-2002" }, buttons.Select(b => b.Label));
            Assert.Equal(new[] { "office16", "home16", "MobilePhone16" }, buttons.Select(b => IconKey(ribbon, b)));

            buttons[2].PerformClick();
            // Only digits and a leading plus are dialled: "+1 (555) 100-2002" becomes
            // "+15551002002".
            Assert.Equal("Outlook: Dial +15551002002", _server.WaitForLine("Dial"));
            Assert.True(ribbon.LorvitecCallMenu.Enabled);
        }

        [Fact]
        public void PhoneNumberChangeRebuildsTheMenuAndAnotherChangeDoesNot()
        {
            LorvitecRibbon ribbon = ShowRibbon();
            RibbonButton[] before = Buttons(ribbon);
            _contact.FullName = "Ann Lee-Smith";
            // The arrays are compared button by button, so the same button objects must come back:
            // a change to a field other than a phone number keeps the menu.
            Assert.Equal(before, Buttons(ribbon));

            _contact.MobileTelephoneNumber = "5559999";
            Assert.Equal(new[] { "Business: 555-1001", "Home: 5551003", "Mobile: 5559999" }, Buttons(ribbon).Select(b => b.Label));
            Buttons(ribbon)[2].PerformClick();
            Assert.Equal("Outlook: Dial 5559999", _server.WaitForLine("Dial"));
        }

        [Fact]
        public void ContextMenuButtonDialsItsNumberAndOtherTagsDialNothing()
        {
            CommandBar contextMenu = _application.ShowItemContextMenu(new Selection(_contact));
            CommandBarButton[] buttons = contextMenu.Controls.OfType<CommandBarPopup>().Single().Controls.Cast<CommandBarButton>().ToArray();
            Assert.Equal(new[] { "Phone0", "Phone1", "Phone2" }, buttons.Select(b => b.Tag));

            // "Address0" lacks the Phone prefix and "Phone" lacks the index, so neither of these
            // two clicks dials.
            buttons[0].Tag = "Address0";
            buttons[0].Execute();
            buttons[1].Tag = "Phone";
            buttons[1].Execute();
            buttons[2].Execute();
            // The first dial that reaches the server is the third button's.
            Assert.Equal("Outlook: Dial +15551002002", _server.WaitForLine("Dial"));
        }
    }

    /// <summary>The add-in started before the AlertServer, as the Outlook stand-in runs it.</summary>
    public class AddInBeforeServerTests
    {
        [Fact]
        public void ServerStartedAfterTheAddInGetsTheContactsOfOutlooksContactsFolder()
        {
            var application = new OutlookApplication();
            Items items = application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items;
            items.Add(new ContactItem { FullName = "Ann Lee", BusinessTelephoneNumber = "555-1001", MobileTelephoneNumber = "555-1002" });
            // Not a contact (a distribution list, say): left out.
            items.Add(new object());
            var addIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), application);
            addIn.ThisAddIn_Startup(application, EventArgs.Empty);
            try
            {
                // Started after the add-in's startup, so the contacts must be sent when the server
                // connects, not at startup.
                using (var server = new AlertServerProcess())
                {
                    server.WaitForLine("Outlook: Initialize");
                    // A count of 1 shows that the non-contact item was skipped, not counted.
                    Assert.Equal("Outlook: SetOutlookContacts 1", server.WaitForLine("SetOutlookContacts"));
                    Assert.Equal("  Ann Lee: Business 555-1001, Mobile 555-1002", server.WaitForLine("Ann Lee"));
                }
            }
            finally
            {
                // Shut down even when an assertion fails, so the add-in does not outlive the test.
                addIn.ThisAddIn_Shutdown(application, EventArgs.Empty);
            }
        }
    }
}
