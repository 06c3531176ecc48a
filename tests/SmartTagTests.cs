/*
 * Tests check a smart tag module's property rules, its error reporting and dialog, its ClickOnce
 * deployment checks, its registry registration and its MSI update checks. Each test gets a fresh
 * module whose default error handler marks errors handled, and a temporary config home that
 * redirects application data. Given writes appconfig.xml next to the test assembly and
 * products.config in the ClickOnce folder, so deployment tests call it first. Dispose restores the
 * environment variable and removes the files, the temporary folder and the uninstall key.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ObroVik.SmartTag;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Registration reads these Guid attributes; TagKeyExists builds the expected key names from
    /// the same type GUIDs.
    /// </summary>
    [Guid("0C1D2E3F-4A5B-4C6D-8E7F-901A2B3C4D5E")]
    public class TestTagModule : ADXSmartTagModule
    {
    }

    [Guid("2B3C4D5E-6F70-4182-93A4-B5C6D7E8F901")]
    public class TestRecognizer
    {
    }

    [Guid("3C4D5E6F-7081-4293-A4B5-C6D7E8F90A1B")]
    public class TestAction
    {
    }

    /// <summary>
    /// Without a Guid attribute this type makes registration write nothing, which the register test
    /// checks.
    /// </summary>
    public class NoGuidRecognizer
    {
    }

    public class SmartTagTests : IDisposable
    {
        /// <summary>
        /// TagKeyExists appends the kind and the braced, upper-case GUID to this path.
        /// </summary>
        private const string TagKeys = @"Software\Microsoft\Office\Common\Smart Tag\";
        /// <summary>
        /// The MSI test creates this uninstall entry, and Dispose deletes it.
        /// </summary>
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BackendTestsPhoneTags";
        private readonly string _dir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _home = Path.Combine(Path.GetTempPath(), "smarttag-" + Guid.NewGuid());
        /// <summary>
        /// The previous value, possibly null, is kept so Dispose can put it back.
        /// </summary>
        private readonly string _savedHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly TestTagModule _module = new TestTagModule();

        public SmartTagTests()
        {
            // The module's ClickOnce folder is in the application data, which Mono takes from here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            // Setting Handled keeps errors from opening a dialog in tests that don't expect one.
            _module.OnError += e => e.Handled = true;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _savedHome);
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
            foreach (string file in new[] { "appconfig.xml", "PhoneTags.appref-ms" })
                File.Delete(Path.Combine(_dir, file));
            // Passing false means no exception is thrown when the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(Uninstall, false);
        }

        /// <summary>
        /// Each call overwrites both files, so a second call replaces the first scenario
        /// completely.
        /// </summary>
        private void Given(string application, string products)
        {
            File.WriteAllText(Path.Combine(_dir, "appconfig.xml"), "<configuration>" + application + "</configuration>");
            // Application data resolves under _home because of the variable set in the
            // constructor; the update test reloads products.config from there.
            string clickOnce = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "My ClickOnce Applications");
            Directory.CreateDirectory(clickOnce);
            File.WriteAllText(Path.Combine(clickOnce, "products.config"), "<configuration><installedProducts>" + products + "</installedProducts></configuration>");
        }

        private static bool TagKeyExists(string kind, Type type)
        {
            // The 64-bit registry view is opened explicitly, and the result is true only when the
            // subkey exists.
            using (RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            using (RegistryKey key = user.OpenSubKey(TagKeys + kind + "\\{" + type.GUID.ToString().ToUpperInvariant() + "}"))
                return key != null;
        }

        [Fact]
        public void NamespaceUriAndLibraryNameKeepTheirRules()
        {
            // The expected value has the spaces removed: "urn:phone tags " becomes
            // "urn:phonetags". A null value reads back as "".
            _module.NamespaceURI = "urn:phone tags ";
            Assert.Equal("urn:phonetags", _module.NamespaceURI);
            _module.NamespaceURI = null;
            Assert.Equal("", _module.NamespaceURI);
            _module.LibraryName = null;
            Assert.Equal("", _module.LibraryName.ToString());
        }

        [Fact]
        public void ShowErrorDialogHandsOnErrorTheSmartTagsOwnException()
        {
            ADXErrorEventArgs received = null;
            // This handler runs alongside the constructor's handler, so Handled is still set and
            // no dialog opens.
            _module.OnError += e => received = e;
            var error = new InvalidOperationException("recognizer failed");
            // A handler that sets Handled keeps the dialog away, so this returns.
            _module.ShowErrorDialog(this, error);
            // The original exception is expected to arrive wrapped, as the InnerException of an
            // ADXExternalException.
            Assert.IsType<ADXExternalException>(received.Exception);
            Assert.Same(error, received.Exception.InnerException);
        }

        [Fact]
        public void ShowErrorDialogWithoutAHandlerOpensTheDialogWithTheSmartTagsMessage()
        {
            // This module has no OnError handler, so the dialog really opens. LibraryName with
            // locale 1033 supplies the name used in its message.
            var module = new TestTagModule();
            module.LibraryName.Add(1033, "Phone tags");
            string shown = null;
            // This is the Windows Forms timer, which ticks on the message loop the modal dialog
            // runs. After 300 ms it collects the text of each open form's controls and closes the
            // form, which lets ShowErrorDialog return.
            using (var close = new Timer { Interval = 300 })
            {
                close.Tick += (sender, e) =>
                {
                    // Stopping the timer first keeps a second tick from running while forms close.
                    close.Stop();
                    // OpenForms is copied with ToList because closing a form changes that
                    // collection during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown = string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));
                        form.Close();
                    }
                };
                close.Start();
                module.ShowErrorDialog(this, new InvalidOperationException("recognizer failed"));
            }
            Assert.Contains("An error occured in the code of the Phone tags smart tag.", shown);
            Assert.Contains("recognizer failed", shown);
        }

        [Fact]
        public void IsNetworkDeployedOnlyWhenNameAndPublisherMatchAProduct()
        {
            // Name and publisher are matched without regard to case: "phonetags" and the
            // upper-case publisher still count as deployed.
            Given("<application name=\"PhoneTags\" publisher=\"Lorvitec\"/>", "<product name=\"phonetags\" publisher=\"LORVITEC\"><v/></product>");
            Assert.True(_module.IsNetworkDeployed());
            // A matching name with a different publisher is not enough.
            Given("<application name=\"PhoneTags\" publisher=\"Lorvitec\"/>", "<product name=\"PhoneTags\" publisher=\"Other\"><v/></product>");
            Assert.False(_module.IsNetworkDeployed());
        }

        [Fact]
        public void CheckForUpdatesWritesTheApplicationReferenceAndAsksForUpdates()
        {
            Given("<application name=\"PhoneTags\" publisher=\"Lorvitec\" providerUrl=\"http://localhost/p.application\" culture=\"neutral\" publicKeyToken=\"abc\" processorArchitecture=\"msil\"/>",
                "<product name=\"PhoneTags\" publisher=\"Lorvitec\"><v/></product>");
            // The test expects an .appref-ms file next to the assembly containing providerUrl#name
            // plus culture, token and architecture, and runUpdates="true" on the product entry.
            _module.CheckForUpdates();

            byte[] bytes = File.ReadAllBytes(Path.Combine(_dir, "PhoneTags.appref-ms"));
            // 0xFF 0xFE is the UTF-16 little-endian byte order mark; the text after it is decoded
            // as UTF-16.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
            Assert.Equal("http://localhost/p.application#PhoneTags, Culture=neutral, PublicKeyToken=abc, processorArchitecture=msil",
                Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
            var products = new XmlDocument();
            products.Load(Path.Combine(_home, "My ClickOnce Applications", "products.config"));
            Assert.Equal("true", products.SelectSingleNode("//product/@runUpdates").Value);
        }

        [Fact]
        public void RegisterWritesTheActionAndRecognizerKeysAndUnregisterRemovesThem()
        {
            // The finally block unregisters again, so a failed assertion doesn't leave tag keys in
            // the user's registry.
            try
            {
                ADXSmartTagModule.ADXSmartTagRegister(typeof(TestTagModule), typeof(TestRecognizer), typeof(TestAction));
                Assert.True(TagKeyExists("Actions", typeof(TestAction)));
                Assert.True(TagKeyExists("Recognizers", typeof(TestRecognizer)));
                ADXSmartTagModule.ADXSmartTagUnregister(typeof(TestTagModule), typeof(TestRecognizer), typeof(TestAction));
                Assert.False(TagKeyExists("Actions", typeof(TestAction)));
                Assert.False(TagKeyExists("Recognizers", typeof(TestRecognizer)));

                // Without a Guid attribute on the recognizer nothing is written.
                ADXSmartTagModule.ADXSmartTagRegister(typeof(TestTagModule), typeof(NoGuidRecognizer), typeof(TestAction));
                // The action key was removed just before, so its absence here shows that nothing
                // was written for the type without a Guid.
                Assert.False(TagKeyExists("Actions", typeof(TestAction)));
            }
            finally
            {
                ADXSmartTagModule.ADXSmartTagUnregister(typeof(TestTagModule), typeof(TestRecognizer), typeof(TestAction));
            }
        }

        [Fact]
        public void MsiChecksAnswerFromTheProductsWindowsInstallerRecorded()
        {
            // With no products and no uninstall entry, both checks are false and the message
            // reports not installed.
            Given("<application name=\"PhoneTags\" publisher=\"Lorvitec\" version=\"2.0.0.0\" providerUrl=\"http://localhost/p\"/>", "");
            Assert.False(_module.IsMSINetworkDeployed());
            Assert.False(_module.IsMSIUpdatable());
            Assert.Contains("not installed", _module.CheckForMSIUpdates());

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Uninstall))
            {
                key.SetValue("DisplayName", "PhoneTags");
                key.SetValue("Publisher", "Lorvitec");
                key.SetValue("DisplayVersion", "1.0.0.0");
                key.SetValue("WindowsInstaller", 1);
            }
            Assert.True(_module.IsMSINetworkDeployed());
            Assert.True(_module.IsMSIUpdatable());
            Assert.Contains("2.0.0.0", _module.CheckForMSIUpdates());

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Uninstall))
                key.SetValue("DisplayVersion", "2.0.0.0");
            Assert.False(_module.IsMSIUpdatable());
            Assert.Contains("up to date", _module.CheckForMSIUpdates());
        }
    }
}
