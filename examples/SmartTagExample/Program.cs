// Example of the smart tag module: a module with a recognizer and an action registers and
// unregisters them, checks its ClickOnce deployment and runs an update with the appconfig.xml and
// products.config it is given, runs the MSI checks and shows the error dialog (which this example
// closes after 20 seconds).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.SmartTag;

namespace SmartTagExample
{
    [Guid("6F1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D")]
    public class PhoneTagModule : ADXSmartTagModule
    {
    }

    [Guid("1A2B3C4D-5E6F-4071-8293-A4B5C6D7E8F9"), ComVisible(true)]
    public class PhoneRecognizer
    {
    }

    [Guid("9F8E7D6C-5B4A-4392-8170-6F5E4D3C2B1A"), ComVisible(true)]
    public class PhoneAction
    {
    }

    static class Program
    {
        /// <summary>
        /// The trailing backslash lets the Actions and Recognizers subkey names be appended
        /// directly.
        /// </summary>
        const string SmartTags = @"Software\Microsoft\Office\Common\Smart Tag\";
        /// <summary>
        /// This uninstall key is created at the MSI step below and deleted right after it, so the
        /// run leaves no entry behind.
        /// </summary>
        const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\PhoneTagsExample";

        static void PrintKeys(string when)
        {
            using (RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                // The GUIDs in these keys are those of PhoneAction and PhoneRecognizer, so the
                // output tells whether registration wrote or removed their keys; a missing key
                // opens as null and prints "is gone".
                foreach (string key in new[] { SmartTags + @"Actions\{9F8E7D6C-5B4A-4392-8170-6F5E4D3C2B1A}", SmartTags + @"Recognizers\{1A2B3C4D-5E6F-4071-8293-A4B5C6D7E8F9}" })
                {
                    using (RegistryKey found = user.OpenSubKey(key))
                        Console.WriteLine("{0}: HKCU\\{1} {2}", when, key, found != null ? "exists" : "is gone");
                }
            }
        }

        static void PrintMsi(PhoneTagModule module)
        {
            Console.WriteLine("IsMSINetworkDeployed: {0}, IsMSIUpdatable: {1}", module.IsMSINetworkDeployed(), module.IsMSIUpdatable());
            Console.WriteLine("CheckForMSIUpdates: {0}", module.CheckForMSIUpdates());
        }

        [STAThread]
        static void Main(string[] args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            // Without arguments, both files are taken from a "given" folder beside the executable.
            string appConfig = args.Length > 0 ? args[0] : Path.Combine(here, "given", "appconfig.xml");
            string products = args.Length > 1 ? args[1] : Path.Combine(here, "given", "products.config");

            var module = new PhoneTagModule();
            // 1033 is the LCID of English (United States); as this is the list's only text,
            // ToString returns it whatever the current UI culture.
            module.LibraryName.Add(1033, "Phone numbers");
            module.NamespaceURI = "urn:lorvitec phone tags";
            Console.WriteLine("LibraryName: {0}, NamespaceURI: {1}", module.LibraryName, module.NamespaceURI);

            // Registration and unregistration take the module, recognizer and action types, and
            // PrintKeys after each call reports the state of their keys under HKCU.
            ADXSmartTagModule.ADXSmartTagRegister(typeof(PhoneTagModule), typeof(PhoneRecognizer), typeof(PhoneAction));
            PrintKeys("registered");
            ADXSmartTagModule.ADXSmartTagUnregister(typeof(PhoneTagModule), typeof(PhoneRecognizer), typeof(PhoneAction));
            PrintKeys("unregistered");

            // The module reads appconfig.xml beside its assembly and products.config in the
            // ClickOnce folder of the user's application data.
            File.Copy(appConfig, Path.Combine(here, "appconfig.xml"), true);
            string clickOnce = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "My ClickOnce Applications");
            // CreateDirectory does nothing when the folder already exists, and the copy overwrites
            // any earlier products.config.
            Directory.CreateDirectory(clickOnce);
            File.Copy(products, Path.Combine(clickOnce, "products.config"), true);
            Console.WriteLine("IsNetworkDeployed: {0}", module.IsNetworkDeployed());

            // The handler prints the exception's type and message and sets Handled, the flag that
            // stands for a handled error.
            ADXError_EventHandler handled = e =>
            {
                Console.WriteLine("OnError: {0}: {1}", e.Exception.GetType().Name, e.Exception.Message);
                e.Handled = true;
            };
            module.OnError += handled;
            // The update check runs while the handler is attached to OnError, so any error it
            // reports through that event is printed.
            module.CheckForUpdates();
            // Each .appref-ms file beside the executable is dumped: its first two bytes in hex,
            // then the rest decoded as UTF-16 little-endian text from offset 2.
            foreach (string appRef in Directory.GetFiles(here, "*.appref-ms"))
            {
                byte[] bytes = File.ReadAllBytes(appRef);
                Console.WriteLine("{0}: {1:X2} {2:X2} then \"{3}\"", Path.GetFileName(appRef), bytes[0], bytes[1], Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
            }
            Console.WriteLine("products.config: {0}", File.ReadAllText(Path.Combine(clickOnce, "products.config")));

            // The MSI checks run once before the uninstall entry is written and once after, so
            // their two outputs can be compared.
            PrintMsi(module);
            // Record the product as Windows Installer does when it installs it, and check again.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Uninstall))
            {
                key.SetValue("DisplayName", "PhoneTags");
                key.SetValue("Publisher", "Lorvitec");
                key.SetValue("DisplayVersion", "1.1.0.0");
                // SetValue stores the int as a DWORD value.
                key.SetValue("WindowsInstaller", 1);
            }
            PrintMsi(module);
            Registry.CurrentUser.DeleteSubKeyTree(Uninstall);

            // This first call is made while the OnError handler is still attached; the second
            // call, below, is made after it is removed.
            module.ShowErrorDialog(module, new InvalidOperationException("The recognizer failed"));
            module.OnError -= handled;
            // A Windows Forms timer raises Tick on this thread's message loop, so it can fire only
            // while a loop is running, such as that of a modal dialog.
            var close = new Timer { Interval = 20000 };
            close.Tick += (sender, e) =>
            {
                close.Stop();
                // Closing a form removes it from OpenForms, so the loop runs from the end to keep
                // the remaining indexes valid.
                for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                    Application.OpenForms[i].Close();
            };
            close.Start();
            Console.WriteLine("Showing the error dialog");
            module.ShowErrorDialog(module, new InvalidOperationException("The recognizer failed"));
        }
    }
}
