/*
 * Tests run WcfClient against a real alert server process, waiting on its printed lines, typing
 * input into it and polling conditions with a timeout. Connect starts a client's process monitor
 * under a per-test id. Close stops the monitor and cleans up the proxy, and each test calls it
 * while the server is still running. The last test builds fake Outlook executables with chosen
 * file versions to check OutlookUtils version detection through App Paths.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Controller;
using Microsoft.CSharp;
using Microsoft.Win32;
using WcfClientLib;
using Xunit;

namespace Backend.Tests
{
    public class WcfClientTests
    {
        /// <summary>
        /// Each test uses its own client id, so server lines and registrations can't be confused
        /// between tests.
        /// </summary>
        private static WcfClient Connect(string clientId)
        {
            var client = new WcfClient();
            client.InitProcessMonitor(clientId);
            return client;
        }

        /// <summary>
        /// The monitor is stopped before the proxy is cleaned up.
        /// </summary>
        private static void Close(WcfClient client)
        {
            client.ProcessMonitor.Stop();
            client.CleanupClientProxy();
        }

        [Fact]
        public void ClientRegistersWithTheServerAndAnEmptyIdIsRefused()
        {
            using (var server = new AlertServerProcess())
            {
                WcfClient client = Connect("Outlook-register");
                // WaitForLine blocks until the server prints "<id>: Initialize", which shows the
                // registration reached it.
                server.WaitForLine("Outlook-register: Initialize");
                Assert.True(client.IsClientInitialized("Outlook-register"));
                Assert.False(client.IsClientInitialized("Nobody"));
                // Connecting again lets go of the first proxy's channel.
                ICommunicationObject first = client.JabberServiceClient.InnerDuplexChannel;
                // Initializing again with the same id is expected to succeed and to close the
                // first proxy's channel.
                Assert.True(client.Initialize("Outlook-register"));
                Assert.Equal(CommunicationState.Closed, first.State);
                // An empty id is expected to be refused.
                Assert.False(client.Initialize(""));
                Close(client);
            }
        }

        [Fact]
        public void DialIgnoreAndVoicemailReachTheServer()
        {
            using (var server = new AlertServerProcess())
            {
                WcfClient client = Connect("Outlook-dial");
                // After each call the test waits for the server's "id: Verb argument" line, so the
                // calls are checked in order.
                client.Dial("5551001");
                server.WaitForLine("Outlook-dial: Dial 5551001");
                client.Ignore("L1");
                server.WaitForLine("Outlook-dial: Ignore L1");
                client.SendToVm("L2");
                server.WaitForLine("Outlook-dial: SendToVm L2");
                Close(client);
            }
        }

        [Fact]
        public void ContactActionOfOneClientRaisesTheEventOnTheOther()
        {
            using (new AlertServerProcess())
            {
                // The action sent by one client is relayed by the server and raises the event on
                // the other client.
                WcfClient outlook = Connect("Outlook-relay"), dialer = Connect("Dialer-relay");
                string added = null;
                outlook.CallbackHandler.AddNewContactEvent += (name, num) => added = name + " " + num;
                dialer.AddContactToOutlook("Ann", "5551001");
                // Callbacks arrive asynchronously, so the test polls with Wait instead of
                // asserting at once.
                Assert.True(AlertServerProcess.Wait(() => added != null));
                Assert.Equal("Ann 5551001", added);
                Close(outlook);
                Close(dialer);
            }
        }

        [Fact]
        public void CallListTypedIntoTheServerRaisesCallStatusEvent()
        {
            using (var server = new AlertServerProcess())
            {
                WcfClient client = Connect("Outlook-calls");
                Call[] calls = null;
                client.CallbackHandler.CallStatusEvent += list => calls = list;
                // One line element in the typed currentCalls XML is expected to produce exactly
                // one Call carrying its caller_id_num.
                server.Type("<currentCalls><line id=\"1\" uid=\"u1\" caller_id_num=\"5551001\" caller_id_name=\"Ann\" status=\"ringing\"/></currentCalls>");
                Assert.True(AlertServerProcess.Wait(() => calls != null));
                Assert.Equal("5551001", Assert.Single(calls).caller_id_num);
                Close(client);
            }
        }

        [Fact]
        public void ServerStartSeenByTheProcessWatchReconnectsTheOutlookClient()
        {
            // The client connects before any server runs, so it has no service proxy yet.
            WcfClient client = Connect("Outlook-watch");
            Assert.Null(client.JabberServiceClient);
            bool started = false, ready = false;
            client.ProcessMonitor.ProcessStartEvent += (init, sync) => started = init;
            client.OutlookCommIsReadeyEvent += () => ready = true;
            using (var server = new AlertServerProcess())
            {
                // Starting the server should be seen by the process monitor, which raises
                // ProcessStartEvent, and the client then reconnects and raises its ready event.
                Assert.True(AlertServerProcess.Wait(() => ready));
                Assert.True(started);
                Assert.True(client.IsClientInitialized("Outlook-watch"));
                Close(client);
            }
        }

        [Fact]
        public void OfficeDetectionReadsTheOutlookVersionFromAppPaths()
        {
            const string appPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\outlook.exe";
            // The current Path value is saved for restoring; it is null when the key or the value
            // is absent.
            string saved = (string)Registry.CurrentUser.OpenSubKey(appPaths)?.GetValue("Path");
            string folder = Path.Combine(Path.GetTempPath(), "outlook-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                // For each version, an Outlook.exe with file version N.0.0.0 is compiled and App
                // Paths is pointed at its folder. Version 12 counts as 2007 and 14 as 2010, and
                // with 15 Outlook is expected to count as not installed.
                foreach (int version in new[] { 12, 14, 15 })
                {
                    var options = new CompilerParameters { OutputAssembly = Path.Combine(folder, "Outlook.exe"), GenerateExecutable = true };
                    var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                        "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + ".0.0.0\")] class P { static void Main() { } }");
                    Assert.Empty(result.Errors);
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appPaths))
                        key.SetValue("Path", folder);
                    Assert.Equal(version == 12, OutlookUtils.IsOffice2007());
                    Assert.Equal(version == 14, OutlookUtils.IsOffice2010());
                    Assert.Equal(version != 15, OutlookUtils.IsOutlookInstalled());
                }
                // With no Path value at all, Outlook is expected to count as not installed.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appPaths))
                    key.DeleteValue("Path");
                Assert.False(OutlookUtils.IsOutlookInstalled());
            }
            finally
            {
                Directory.Delete(folder, true);
                // The saved value is restored, or the key is removed when there was none before.
                if (saved != null)
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appPaths))
                        key.SetValue("Path", saved);
                else
                    Registry.CurrentUser.DeleteSubKeyTree(appPaths, false);
            }
        }
    }
}
