/*
 * Finds out which Outlook version is installed and starts Outlook or the AlertServer process. The
 * registry lookup in GetComponentPath yields Outlook's install folder. IsOffice2007 and
 * IsOffice2010 append the executable name and compare the file's major version with 12 or 14.
 * IsOutlookInstalled and LaunchOutlook build on those two checks, while LaunchServer starts
 * AlertServer.exe from this library's own folder. Failures are logged at verbose level and turned
 * into false, an empty string or 0, so callers never see the exceptions.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.IO;
using Microsoft.Win32;

using TracerX;

namespace WcfClientLib
{
    public class OutlookUtils
    {
        /// <summary>
        /// Reads the "Bitness" value under the Office 14.0 Outlook key in HKLM and compares it with
        /// "x64" ignoring case, so "X64" also counts. Both normal paths record the answer in
        /// Office2010x64. When the key is absent, OpenSubKey returns null and the GetValue call
        /// throws; the catch then returns false and leaves Office2010x64 as it was.
        /// </summary>
        public static bool Is64BitOffice()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\14.0\\Outlook");
                // A missing "Bitness" value reads as "", which is not equal to "x64", so the
                // result is false.
                string value = (string)key.GetValue("Bitness", "");
                key.Close();
                if (String.Compare(value, "x64", true) == 0)
                {
                    Office2010x64 = true;
                    return true;
                }
                Office2010x64 = false;
                return false;
            }
            catch (Exception ex)
            {
                Log.Verbose(ex.Message + ": Not real exception: simply means that Office 2010 is not installed"); // by design
                return false;
            }
        }
        
        /// <summary>
        /// Selects which executable name GetComponentPath looks up under App Paths.
        /// </summary>
        public enum OfficeComponent 
        {  
           Word,
           Excel,
           PowerPoint,
           Outlook
        }

        /// <summary>
        /// Returns the "Path" value of the App Paths entry for the component's executable, which is
        /// a folder and not the exe itself. It searches HKCU and then HKLM under the normal App
        /// Paths key, then HKCU and HKLM under Wow6432Node. The first non-empty value wins, and an
        /// empty string means no location had one.
        /// </summary>
        private static string GetComponentPath(OfficeComponent _component)
        {
            string subkey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";
            string exePath = string.Empty;
            string runName = string.Empty;

            // A value outside the four cases leaves runName empty, so the key opened is the App
            // Paths key itself.
            switch (_component)
            {
                case OfficeComponent.Word:
                    runName = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    runName = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    runName = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    runName = "outlook.exe";
                    break;
            }

            // Check under HKEY_CURRENT_USER
            RegistryKey rk = Registry.CurrentUser;
            try
            {

                // Opened read-only; a missing key gives null, and the search falls through to the
                // next location.
                rk = rk.OpenSubKey(subkey + "\\" + runName, false);
                if (rk != null)
                {
                    // A key without a "Path" value reads as "", and the search moves on to the
                    // next location.
                    exePath = rk.GetValue("Path", "").ToString();
                    if (rk != null) rk.Close();
                    if (!string.IsNullOrEmpty(exePath)) return exePath;
                }
            }
            catch (Exception ex) { Log.VerboseFormat("{0}, {1}", ex.Message, runName); }

            // Resets to a hive root before the next OpenSubKey, because rk now holds the subkey
            // opened above or null.
            rk = Registry.LocalMachine;
            // Check under HKEY_LOCAL_MACHINE
            if (string.IsNullOrEmpty(exePath))
            {
                try
                {

                    rk = rk.OpenSubKey(subkey + "\\" + runName, false);
                    if (rk != null)
                    {
                        exePath = rk.GetValue("Path", "").ToString();
                        if (rk != null) rk.Close();
                        if (!string.IsNullOrEmpty(exePath)) return exePath;
                    }
                }
                catch (Exception ex) { Log.VerboseFormat("{0}, {1}", ex.Message, runName); }
            }


            // This path is the 32-bit registry view on 64-bit Windows, where a 32-bit Office may
            // register its App Paths entry.
            subkey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths";

            rk = Registry.CurrentUser;
            // Check under HKEY_CURRENT_USER
            if (string.IsNullOrEmpty(exePath))
            {
                try
                {

                    rk = rk.OpenSubKey(subkey + "\\" + runName, false);
                    if (rk != null)
                    {
                        exePath = rk.GetValue("Path", "").ToString();
                        if (rk != null) rk.Close();
                        if (!string.IsNullOrEmpty(exePath)) return exePath;
                    }
                }
                catch (Exception ex) { Log.VerboseFormat("{0}, {1}", ex.Message, runName); }
            }
            subkey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths";

            rk = Registry.LocalMachine;
            // Check under HKEY_LOCAL_MACHINE
            if (string.IsNullOrEmpty(exePath))
            {
                try
                {

                    rk = rk.OpenSubKey(subkey + "\\" + runName, false);
                    if (rk != null)
                    {
                        exePath = rk.GetValue("Path", "").ToString();
                        if (rk != null) rk.Close();
                        if (!string.IsNullOrEmpty(exePath)) return exePath;
                    }
                }
                catch (Exception ex) { Log.VerboseFormat("{0}, {1}", ex.Message, runName); }
            }
            // Reached only when none of the four locations gave a non-empty path, so the return
            // value is the empty string.
            if (rk != null) rk.Close();
            return exePath;
        }

        
        /// <summary>
        /// Returns the FileMajorPart of the file's version resource; for example, version
        /// 14.0.4760.1000 gives 14. An empty path, a missing file or a read error gives 0, which
        /// matches neither 12 nor 14 in the callers.
        /// </summary>
        private static int GetOfficeMajorVersion(string _path)
        {
            using (Log.VerboseCall())
            {
                int majorVersion = 0;

                if (!String.IsNullOrEmpty(_path) && File.Exists(_path))
                {
                    try
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(_path);

                        majorVersion = info.FileMajorPart;
                    }
                    catch (Exception ex)
                    {
                        Log.VerboseFormat("Path: {0}, {1}", _path, ex.Message);
                    }
                }
                else
                {
                    Log.VerboseFormat("Path is empty or does not exist: {0}", _path);
                }

                return majorVersion;
            }
        }

        /// <summary>
        /// True only when Outlook's major version is 12 or 14; another version such as 15 counts as
        /// not installed. Each call can run the registry search and the file version read twice.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            if (!IsOffice2007() && !IsOffice2010()) 
                return false;

            return true;
        }

        public static bool IsOffice2007()
        {
            string path = GetComponentPath(OfficeComponent.Outlook);
            if (String.IsNullOrEmpty(path)) return false;
            // The App Paths value is a folder, so the name is appended; for example, C:\Program
            // Files\Microsoft Office\Office14 becomes C:\Program Files\Microsoft
            // Office\Office14\Outlook.exe.
            path = Path.Combine(path, "Outlook.exe");
            if (GetOfficeMajorVersion(path) == 12)
                return true;
            return false;
        }
        public static bool IsOffice2010()
        {
            string path = GetComponentPath(OfficeComponent.Outlook);
            if (String.IsNullOrEmpty(path)) return false;
            path = Path.Combine(path, "Outlook.exe");
            if (GetOfficeMajorVersion(path) == 14)
                return true;
            return false;
        }



        /// <summary>
        /// Returns false when neither version 12 nor 14 is found. Returns true when a process named
        /// "Outlook" already runs; the name is matched without ".exe". Otherwise it starts
        /// Outlook.exe with the Office folder as working directory and returns false only if
        /// Process.Start throws. The two branches start the process in the same way.
        /// </summary>
        public static bool LaunchOutlook()
        {
            if (!IsOffice2007() && !IsOffice2010())
                return false;

            {
                string workingdirectory  = GetComponentPath(OfficeComponent.Outlook);
                string launchpath = "Outlook.exe";
                // The check runs before any start, so repeated calls do not open a second Outlook.
                Process[] oProc = Process.GetProcessesByName("Outlook");
                if (oProc != null && oProc.Length > 0)
                {
                    Log.Verbose("Found Outlook running, bail...");
                    return true;
                }
                //Start without elevation
                OperatingSystem os = Environment.OSVersion;
                // Major 5 with minor above 0 matches Windows XP (5.1) and 5.2 systems. Windows
                // 2000 (5.0) and Vista or later (6.x and up) take the else branch.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor > 0)
                {
                    // we are running XP, unelevated start
                    try
                    {
                        Log.Verbose( "Launch path: " + launchpath);
                        ProcessStartInfo procInfo = new ProcessStartInfo(launchpath);
                        procInfo.WorkingDirectory = workingdirectory;
                        Process.Start(procInfo);

                        Log.Verbose( "Outlook starting...");
                       
                         
                    }
                    catch (Exception ex2)
                    {
                        Log.Verbose( "exception on attempt to start CustomUpdater: " + ex2.Message);
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        Log.Verbose("Launch path: " + launchpath);
                        ProcessStartInfo procInfo = new ProcessStartInfo(launchpath);
                        procInfo.WorkingDirectory = workingdirectory;
                        Process.Start(procInfo);
                        Log.Verbose("Client starting");
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose( "exception on attempt to start Outlook: " + ex.Message);
                        return false;
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// Starts AlertServer.exe from the folder that holds this library, unless a process named
        /// "AlertServer" already exists. Returns true when the server is already running or its
        /// start call succeeded, and false when Process.Start throws.
        /// </summary>
        public static bool LaunchServer(bool bElevated)
        {

            {
                string workingdirectory = AssemblyDirectory;
                string launchpath = "AlertServer.exe";
                Process[] oProc = Process.GetProcessesByName("AlertServer");
                if (oProc != null && oProc.Length > 0)
                {
                    Log.Verbose("Found Server running, bail...");
                    return true;
                }
                //Start without elevation
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor > 0)
                {
                    // we are running XP, unelevated start
                    try
                    {
                        Log.Verbose("Launch path: " + workingdirectory);
                        // The constructor receives the folder, but the next line replaces FileName
                        // with the full path of AlertServer.exe, so the folder is used only as the
                        // working directory.
                        ProcessStartInfo procInfo = new ProcessStartInfo(workingdirectory);
                        procInfo.FileName = System.IO.Path.Combine(workingdirectory, launchpath);
                        procInfo.WorkingDirectory = workingdirectory;
                        Process.Start(procInfo);

                        Log.Verbose( "AlertServer starting...");
                       
                         
                    }
                    catch (Exception ex2)
                    {
                        Log.Verbose( "exception on attempt to start CustomUpdater: " + ex2.Message);
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        Log.Verbose("Launch path: " + workingdirectory);
                        ProcessStartInfo procInfo = new ProcessStartInfo(workingdirectory);
                        procInfo.FileName = System.IO.Path.Combine(workingdirectory, launchpath);
                        procInfo.WorkingDirectory = workingdirectory;
                        Process.Start(procInfo);
                        Log.Verbose("AlertServer starting...");
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose( "exception on attempt to start AlertServer: " + ex.Message);
                        return false;
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// The library's folder as a local path; URI characters are unescaped, so "%20" in the
        /// path becomes a space.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// One logger shared by all the static methods of this class.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("OutlookUtils");
        /// <summary>
        /// Public, static and writable; Is64BitOffice is the only method here that writes it, so it
        /// stays false until that method finds "x64".
        /// </summary>
        public static bool Office2010x64 = false;
    }
}
