// Example of WcfClientLib: connects to the alert server with the client id given on the command
// line, prints every event it gets and runs the requests it reads, one a line. The "office" verb
// prints the Office detection and launches Outlook and the AlertServer.
using System;
using System.Linq;
using Controller;
using WcfClientLib;

namespace WcfClientExample
{
    static class Program
    {
        /// <summary>
        /// Each request is a verb and its arguments, split on spaces; missing arguments are passed
        /// as null.
        /// </summary>
        const string Usage = "requests: init | isinit ID | dial NUM | ignore LINE | vm LINE | contacts NAME... | contact NAME NUM | delete NAME | " +
                             "image NAME CALLUID | email NAME ADDR | addcontact NAME NUM | details NAME NUM | search | initialized NAME";

        static int Main(string[] args)
        {
            // With no arguments, the usage text goes to standard error and the exit code is 2.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: WcfClientExample.exe CLIENTID | office\n" + Usage);
                return 2;
            }
            // "office" is checked before the argument is taken as a client id, so it cannot be
            // used as one.
            if (args[0] == "office")
            {
                Console.WriteLine("IsOutlookInstalled: {0}", OutlookUtils.IsOutlookInstalled());
                Console.WriteLine("IsOffice2007: {0}", OutlookUtils.IsOffice2007());
                Console.WriteLine("IsOffice2010: {0}", OutlookUtils.IsOffice2010());
                Console.WriteLine("Is64BitOffice: {0}", OutlookUtils.Is64BitOffice());
                Console.WriteLine("LaunchOutlook: {0}", OutlookUtils.LaunchOutlook());
                Console.WriteLine("LaunchServer: {0}", OutlookUtils.LaunchServer(false));
                return 0;
            }

            string clientId = args[0];
            var client = new WcfClient();
            // All of the server's events arrive through the client's CallbackHandler; each handler
            // only prints what it gets.
            CallbackHandler events = client.CallbackHandler;
            // A null call list is printed as an empty one rather than failing in Select.
            events.CallStatusEvent += calls => Console.WriteLine("CallStatus: " + string.Join("; ", (calls ?? new Call[0]).Select(c => c.uid + " " + c.caller_id_num + " " + c.caller_id_name + " " + c.status)));
            events.ConnectionStatusEvent += s => Console.WriteLine("ConnectionStatus: {0} {1} {2}", s.ConnectionStatus, s.JError, s.JErrorReason);
            events.MakeVisibleEvent += v => Console.WriteLine("MakeVisible: " + v);
            events.ServerTerminatingEvent += () => Console.WriteLine("ServerTerminating");
            // Cast reads each value of the contact collection as an OutlookContact before its full
            // name is taken.
            events.FoundContactsEvent += c => Console.WriteLine("FoundContacts: " + string.Join(", ", c.OutlookContactCollection.Values.Cast<OutlookContact>().Select(o => o.FullName)));
            events.CreateNewEmailEvent += (name, addr) => Console.WriteLine("CreateNewEmail: {0} {1}", name, addr);
            events.AddNewContactEvent += (name, num) => Console.WriteLine("AddNewContact: {0} {1}", name, num);
            events.ShowContactDetailsEvent += (email, name, num, uid) => Console.WriteLine("ShowContactDetails: {0} {1} {2} {3}", email, name, num, uid);
            events.ContactChangedEvent += c => Console.WriteLine("ContactChanged: {0} {1}", c.FullName, string.Join(",", c.PhoneDict.Keys));
            // Only the image's length is printed, not its bytes.
            events.SetContactImageEvent += (c, uid, bytes) => Console.WriteLine("SetContactImage: {0} {1} {2} bytes", c.FullName, uid, bytes.Length);
            events.SearchForOutlookContactsEvent += () => Console.WriteLine("SearchForOutlookContacts");
            events.OutlookInitializedEvent += () => Console.WriteLine("OutlookInitialized");
            events.OutlookContactDeletedEvent += c => Console.WriteLine("OutlookContactDeleted: " + c.FullName);
            client.OutlookCommIsReadeyEvent += () => Console.WriteLine("OutlookCommIsReadey");
            client.ChannelFailureEvent += () => Console.WriteLine("ChannelFailure");

            // The Outlook process handlers are attached before the monitors are started by the
            // next two calls, which both get the same client id.
            client.OutlookProcessMonitor.OutlookProcessStartEvent += () => Console.WriteLine("OutlookProcessStart");
            client.OutlookProcessMonitor.OutlookProcessTerminationEvent += () => Console.WriteLine("OutlookProcessTermination");
            client.InitProcessMonitor(clientId);
            client.InitOutlookProcessMonitor(clientId);
            // This reports only whether the service client is set at this moment.
            Console.WriteLine("{0}: {1}", clientId, client.JabberServiceClient == null ? "not connected: waiting for the AlertServer" : "connected");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Removing empty entries makes runs of spaces act as one, e.g. "dial   555" gives
                // w = {"dial", "555"}, a1 = "555" and a2 = null.
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string a1 = w.Length > 1 ? w[1] : null, a2 = w.Length > 2 ? w[2] : null;
                // An empty or blank line maps to "" and does nothing; an unknown verb prints the
                // usage text.
                switch (w.Length > 0 ? w[0] : "")
                {
                    case "init": Console.WriteLine("Initialize: " + client.Initialize(clientId)); break;
                    // Without an ID, the check is made for this example's own client id.
                    case "isinit": Console.WriteLine("IsClientInitialized: " + client.IsClientInitialized(a1 ?? clientId)); break;
                    case "dial": client.Dial(a1); break;
                    case "ignore": client.Ignore(a1); break;
                    case "vm": client.SendToVm(a1); break;
                    case "contacts":
                        // Each name becomes a contact keyed by itself, with no numbers; a repeated
                        // name keeps one entry, and "contacts" alone sends an empty collection.
                        var contacts = new OutlookContacts();
                        foreach (string name in w.Skip(1))
                            contacts.OutlookContactCollection[name] = new OutlookContact { FullName = name, Key = name };
                        client.SetOutlookContacts(contacts);
                        break;
                    case "contact": client.SetOutlookContact(Contact(a1, a2)); break;
                    case "delete": client.NotifyContactDeletion(Contact(a1, null)); break;
                    // The image sent is a fixed three-byte array, for the call uid given as the
                    // second argument.
                    case "image": client.ContactImageResponse(Contact(a1, null), a2, new byte[] { 1, 2, 3 }); break;
                    case "email": client.SendEmailToOutlookContact(a1, a2); break;
                    case "addcontact": client.AddContactToOutlook(a1, a2); break;
                    // The email address and call uid are passed as null; only the name and number
                    // come from the line.
                    case "details": client.OpenContactDetails(null, a1, a2, null); break;
                    case "search": client.OutlookContactsRequest(); break;
                    // Without a name, the example's own client id is reported as initialized.
                    case "initialized": client.ClientInitialized(a1 ?? clientId); break;
                    case "": break;
                    default: Console.WriteLine(Usage); break;
                }
            }
            // The loop ends at the end of standard input, and the client proxy is cleaned up
            // before the exit code 0.
            client.CleanupClientProxy();
            return 0;
        }

        /// <summary>
        /// Builds a request contact keyed by its name; a null number leaves it without phones,
        /// otherwise the number is filed as a business phone.
        /// </summary>
        static OutlookContact Contact(string name, string num)
        {
            var contact = new OutlookContact { FullName = name, Key = name };
            if (num != null)
                contact.PhoneDict[num] = PhoneType.Business;
            return contact;
        }
    }
}
