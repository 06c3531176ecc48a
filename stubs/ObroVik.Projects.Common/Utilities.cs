// Stand-in for the utilities of the smart tag vendor's common library (ObroVik.Projects.Common),
// which no package registry serves: only the members the smart tag module calls. The MSI members
// stand in for Windows Installer and the web location its updates come from, which are not here:
// they answer from the module's appconfig.xml and from the Uninstall keys of the registry, where
// Windows Installer records the products it installed (marked WindowsInstaller = 1).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
    public class Utilities
    {
        public static readonly Utilities Instance = new Utilities();

        public static bool CompareADXStrings(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static int IndexOfADXString(string s, string value)
        {
            return s.IndexOf(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True for a 32-bit process on a 64-bit system; isWindows32 tells a 32-bit system.</summary>
        public static bool CheckSystemWow64Support(ref bool isWindows32)
        {
            isWindows32 = !Environment.Is64BitOperatingSystem;
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        private static RegistryKey ClassesKey(bool machineWide, ADXTargetRegistryHive hive)
        {
            RegistryView view = hive == ADXTargetRegistryHive.trh32Bits ? RegistryView.Registry32 : RegistryView.Registry64;
            if (machineWide)
                return RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
            using (RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view))
                return user.CreateSubKey(@"Software\Classes");
        }

        /// <summary>Writes the type's COM class keys (CLSID, InprocServer32, ProgId) in the view given.</summary>
        public void RegisterType(Type type, bool setCodeBase, bool machineWide, ADXTargetRegistryHive hive, bool throwOnError)
        {
            try
            {
                string clsid = type.GUID.ToString("B").ToUpperInvariant();
                string progId = Marshal.GenerateProgIdForType(type);
                using (RegistryKey classes = ClassesKey(machineWide, hive))
                {
                    using (RegistryKey key = classes.CreateSubKey(@"CLSID\" + clsid))
                    {
                        key.SetValue("", type.FullName);
                        using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                        {
                            server.SetValue("", "mscoree.dll");
                            server.SetValue("ThreadingModel", "Both");
                            server.SetValue("Class", type.FullName);
                            server.SetValue("Assembly", type.Assembly.FullName);
                            server.SetValue("RuntimeVersion", type.Assembly.ImageRuntimeVersion);
                            if (setCodeBase)
                                server.SetValue("CodeBase", type.Assembly.CodeBase);
                        }
                        using (RegistryKey prog = key.CreateSubKey("ProgId"))
                            prog.SetValue("", progId);
                    }
                    using (RegistryKey key = classes.CreateSubKey(progId + @"\CLSID"))
                        key.SetValue("", clsid);
                }
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
            }
        }

        /// <summary>Removes the type's COM class keys from the view given.</summary>
        public void UnregisterType(Type type, bool machineWide, ADXTargetRegistryHive hive, bool throwOnError, bool removeProgId)
        {
            try
            {
                using (RegistryKey classes = ClassesKey(machineWide, hive))
                {
                    classes.DeleteSubKeyTree(@"CLSID\" + type.GUID.ToString("B").ToUpperInvariant(), false);
                    if (removeProgId)
                        classes.DeleteSubKeyTree(Marshal.GenerateProgIdForType(type), false);
                }
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
            }
        }

        /// <summary>
        /// The first "application" element of appconfig.xml beside the module's assembly, or null.
        /// </summary>
        private static XmlElement ReadApplication(object module)
        {
            string dir = Path.GetDirectoryName(new Uri(module.GetType().Assembly.CodeBase).LocalPath);
            string appCfg = Path.Combine(dir, "appconfig.xml");
            if (!File.Exists(appCfg))
                return null;
            var doc = new XmlDocument { XmlResolver = null };
            using (var reader = new XmlTextReader(appCfg) { XmlResolver = null })
                doc.Load(reader);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                if (node is XmlElement && CompareADXStrings(node.Name, "application"))
                    return (XmlElement)node;
            return null;
        }

        /// <summary>
        /// The DisplayVersion of the product that Windows Installer recorded under the application's
        /// name and publisher, or null when it is not installed.
        /// </summary>
        private static string InstalledVersion(XmlElement application)
        {
            if (application == null || application.GetAttribute("name") == string.Empty)
                return null;
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey uninstall = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (uninstall == null)
                        continue;
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey product = uninstall.OpenSubKey(name))
                        {
                            if (product != null && Equals(product.GetValue("WindowsInstaller"), 1)
                                && CompareADXStrings(product.GetValue("DisplayName") as string, application.GetAttribute("name"))
                                && CompareADXStrings(product.GetValue("Publisher") as string, application.GetAttribute("publisher")))
                                return product.GetValue("DisplayVersion", "0.0") as string;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>Whether Windows Installer installed the product that appconfig.xml names.</summary>
        public static bool IsNetworkDeployed(object module)
        {
            return InstalledVersion(ReadApplication(module)) != null;
        }

        /// <summary>
        /// Whether the version that appconfig.xml's "version" gives (the one the update location
        /// offers) is newer than the installed one.
        /// </summary>
        public static bool IsUpdatable(object module)
        {
            XmlElement application = ReadApplication(module);
            return Offers(application, InstalledVersion(application));
        }

        private static bool Offers(XmlElement application, string installed)
        {
            Version offered;
            return installed != null && Version.TryParse(application.GetAttribute("version"), out offered)
                && offered > new Version(installed);
        }

        /// <summary>The message that the installer's run ends with.</summary>
        public static string CheckForUpdates(object module)
        {
            XmlElement application = ReadApplication(module);
            string installed = InstalledVersion(application);
            if (installed == null)
                return "The product is not installed by Windows Installer.";
            if (!Offers(application, installed))
                return string.Format("{0} {1} is up to date.", application.GetAttribute("name"), installed);
            return string.Format("An update of {0} from {1} to {2} is available at {3}; Windows Installer is not on this machine to install it.",
                application.GetAttribute("name"), installed, application.GetAttribute("version"), application.GetAttribute("providerUrl"));
        }

        /// <summary>Starts the program as the current user.</summary>
        public static void CreateProcessAsUser(string fullPath)
        {
            Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = false }).Dispose();
        }
    }
}
