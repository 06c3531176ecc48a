using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Controller;
using Xunit;

namespace Backend.Tests
{
    public class ControllerTests
    {
        private static Call NewCall(string uid, string num, string name, string status)
        {
            // The id is derived from the uid, so each call gets its own id.
            return new Call { uid = uid, id = uid + "-id", caller_id_num = num, caller_id_name = name, status = status };
        }

        private static void Stop(Controller.Controller controller)
        {
            controller.KillMessageHandlingThread();
        }

        [Fact]
        public void CurrentCallsMessageReachesCallStatusUpdateEventStoredByUid()
        {
            var controller = new Controller.Controller();
            var raised = new AutoResetEvent(false);
            CallCollection received = null;
            controller.CallStatusUpdateEvent += calls => { received = calls; raised.Set(); };
            controller.CreateMessageHandingThread();

            // Only u1 is stored: u2 is a callback and the third line has no uid, so Count is 1.
            controller.EnqueueMessage("<currentCalls channel=\"c\">" +
                "<line id=\"1\" uid=\"u1\" caller_id_num=\"100\" caller_id_name=\"Ann\" status=\"ringing\"/>" +
                "<line id=\"2\" uid=\"u2\" caller_id_num=\"200\" is_callback=\"1\" status=\"ringing\"/>" +
                "<line id=\"3\" caller_id_num=\"300\" status=\"ringing\"/></currentCalls>");
            Assert.True(raised.WaitOne(5000));
            Assert.Equal(1, received.Count);
            Assert.Equal("Ann", ((Call)received.Calls["u1"]).caller_id_name);

            // A known uid takes only the new id and status.
            controller.EnqueueMessage("<currentCalls><line id=\"9\" uid=\"u1\" caller_id_num=\"999\" caller_id_name=\"Zed\" status=\"on_hold\"/></currentCalls>");
            Assert.True(raised.WaitOne(5000));
            var call = (Call)received.Calls["u1"];
            Assert.Equal(new[] { "9", "on_hold", "100", "Ann" }, new[] { call.id, call.status, call.caller_id_num, call.caller_id_name });

            // Another thread reads the call list while the message thread adds calls.
            for (int i = 0; i < 2000; i++)
                controller.EnqueueMessage("<currentCalls><line id=\"1\" uid=\"n" + i + "\" caller_id_num=\"100\" status=\"ringing\"/></currentCalls>");
            while (controller.CallCollection.Count < 2001)
            {
                // Reading CallList while the message thread adds calls must never give null.
                Assert.NotNull(controller.CallCollection.CallList);
                Thread.Sleep(1);
            }
            // Ends the message thread so it does not run on into other tests.
            Stop(controller);
        }

        [Theory]
        [InlineData("connected", ConnectionStatus.Connected, JabberError.tNone, JabberErrorReason.tNone)]
        [InlineData("not-authorized", ConnectionStatus.Disconnected, JabberError.tUnableToConnect, JabberErrorReason.tBadPassword)]
        [InlineData("malformed-request", ConnectionStatus.Disconnected, JabberError.tUnableToConnect, JabberErrorReason.tBadPassword)]
        [InlineData("Bad Host", ConnectionStatus.Disconnected, JabberError.tUnableToConnect, JabberErrorReason.tBadHost)]
        [InlineData("An established connection was aborted", ConnectionStatus.Disconnected, JabberError.tConnectionAborted, JabberErrorReason.tNone)]
        [InlineData("anything else", ConnectionStatus.Disconnected, JabberError.tUnableToConnect, JabberErrorReason.tConnRequestFailed)]
        public void ConnectionStatusMessageMapsToItsStatusAndEndsLogin(string message, ConnectionStatus status, JabberError error, JabberErrorReason reason)
        {
            // Set first, so the test shows that every status, success or failure, ends the login.
            var controller = new Controller.Controller { IsLogginInProgress = true };
            var raised = new ManualResetEvent(false);
            ConnStatus received = null;
            controller.ConnectionStatusEvent += s => { received = s; raised.Set(); };
            controller.CreateMessageHandingThread();

            controller.EnqueueMessage("<connectionStatus message=\"" + message + "\"></connectionStatus>");
            Assert.True(raised.WaitOne(5000));
            Assert.Equal(status, received.ConnectionStatus);
            Assert.Equal(error, received.JError);
            Assert.Equal(reason, received.JErrorReason);
            Assert.False(controller.IsLogginInProgress);
            Stop(controller);
        }

        [Fact]
        public void MakeClientVisibleRaisesItsEvent()
        {
            var controller = new Controller.Controller();
            bool? visible = null;
            // The event is raised on the calling thread, so no wait is needed.
            controller.MakeClientVisibleEvent += v => visible = v;
            controller.MakeClientVisible(true);
            Assert.True(visible);
        }

        [Fact]
        public void UpdateCallStatusReportsOnlyARealChangeOfAKnownCall()
        {
            var collection = new CallCollection();
            collection.Add(NewCall("u1", "100", "Ann", "ringing"));
            // Status is compared ignoring case, so RINGING is no change. An unknown uid gives
            // false.
            Assert.False(collection.UpdateCallStatus(NewCall("u1", "100", "Ann", "RINGING")));
            Assert.True(collection.UpdateCallStatus(NewCall("u1", "100", "Ann", "on_hold")));
            Assert.Equal("on_hold", ((Call)collection.Calls["u1"]).status);
            Assert.False(collection.UpdateCallStatus(NewCall("u9", "100", "Ann", "on_hold")));
        }

        [Fact]
        public void RemoveNonExistantCallsDropsGoneCallsAndTakesTheNewName()
        {
            var collection = new CallCollection();
            collection.Add(NewCall("u1", "100", "Ann", "ringing"));
            collection.Add(NewCall("u2", "200", "Bob", "ringing"));
            collection.Add(NewCall("u3", "300", "Cy", "ringing"));

            // u2 is still there under another number, so it is gone as well.
            collection.RemoveNonExistantCalls(new List<Call> { NewCall("U1", "100", "Annie", "ringing"), NewCall("u2", "999", "Bob", "ringing") });
            Assert.Equal(1, collection.Count);
            Assert.Equal("Annie", ((Call)collection.Calls["u1"]).caller_id_name);
        }

        [Fact]
        public void ContactsCacheComesBackFromDisk()
        {
            string folder = Path.Combine(Path.GetTempPath(), "contacts-" + Guid.NewGuid());
            try
            {
                var contacts = new OutlookContacts();
                var contact = new OutlookContact { FullName = "Ann Lee", Key = "k1" };
                // Read, edit and set back, as a caller of the properties does.
                Dictionary<string, PhoneType> phones = contact.PhoneDict;
                phones["5551001"] = PhoneType.Mobile;
                contact.PhoneDict = phones;
                Dictionary<string, string> emails = contact.EmailDict;
                emails["ann@example.org"] = "Ann Lee";
                contact.EmailDict = emails;
                contacts.OutlookContactCollection["k1"] = contact;
                // The folder does not exist yet, so SerializeToBinary has to create it.
                OutlookContacts.SerializeToBinary(folder, "contacts.bin", contacts);

                var read = (OutlookContact)OutlookContacts.DeserializeFromBinary(folder, "contacts.bin").OutlookContactCollection["k1"];
                Assert.Equal("Ann Lee", read.FullName);
                Assert.Equal(PhoneType.Mobile, read.PhoneDict["5551001"]);
                Assert.Equal("Ann Lee", read.EmailDict["ann@example.org"]);
                // A missing file or a missing folder gives null rather than an exception.
                Assert.Null(OutlookContacts.DeserializeFromBinary(folder, "missing.bin"));
                Assert.Null(OutlookContacts.DeserializeFromBinary(Path.Combine(folder, "missing"), "contacts.bin"));

                // A type outside the allowed set aborts the read.
                using (var stream = File.Create(Path.Combine(folder, "foreign.bin")))
                    new BinaryFormatter().Serialize(stream, new Uri("http://localhost/"));
                Assert.Null(OutlookContacts.DeserializeFromBinary(folder, "foreign.bin"));
            }
            finally
            {
                // This throws if the folder was never created.
                Directory.Delete(folder, true);
            }
        }
    }
}
