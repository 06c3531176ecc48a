// Example of the Controller library: feeds the phone server's XML messages to the message thread
// and prints the events it raises; the "contacts" verb saves contacts to a folder and reads them back.
using System;
using System.IO;
using System.Threading;
using Controller;

namespace ControllerExample
{
    static class Program
    {
        /// <summary>
        /// Exits with 0 after a message run, or with the Contacts result; a first argument of
        /// "contacts" is checked first, so a message file of that name is never read.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "contacts")
                return Contacts(args);

            var controller = new Controller.Controller();
            // The handler prints the call count, then one line per call with its uid, number, name
            // and status.
            controller.CallStatusUpdateEvent += calls =>
            {
                Console.WriteLine("calls: {0}", calls.Count);
                foreach (Call call in calls.CallList)
                    Console.WriteLine("  uid={0} number={1} name={2} status={3}", call.uid, call.caller_id_num, call.caller_id_name, call.status);
            };
            controller.ConnectionStatusEvent += status =>
                Console.WriteLine("connection: status={0} error={1} reason={2}", status.ConnectionStatus, status.JError, status.JErrorReason);
            controller.MakeClientVisibleEvent += visible => Console.WriteLine("visible: {0}", visible);
            // Handlers are attached before the message thread is created, so they are in place for
            // whatever that thread raises.
            controller.CreateMessageHandingThread();

            // Messages come one per line from the file named by the first argument, or from
            // standard input when none is given.
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
                controller.EnqueueMessage(line);

            // The message thread works on its own: wait until it has taken every message.
            while (controller.MessageQueue.Count > 0)
                Thread.Sleep(50);
            // An empty queue only means the last message was taken; the extra half second gives
            // the thread time to handle it and raise its events before the process exits.
            Thread.Sleep(500);
            return 0;
        }

        // contacts FOLDER "Name=number,number" ...
        static int Contacts(string[] args)
        {
            // At least a folder is needed; with only a folder, an empty collection is saved and
            // read back.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ControllerExample.exe contacts FOLDER \"Full Name=number,number\" ...");
                return 2;
            }
            var contacts = new OutlookContacts();
            // Keys count from one, so the contact in args[2] gets the key "contact1".
            for (int i = 2; i < args.Length; i++)
            {
                // A name without '=' yields a contact with no numbers; in "A=1=2", only "1" is
                // read as numbers.
                string[] parts = args[i].Split('=');
                var contact = new OutlookContact { FullName = parts[0], Key = "contact" + (i - 1) };
                if (parts.Length > 1)
                    foreach (string number in parts[1].Split(','))
                        contact.PhoneDict[number] = PhoneType.Business;
                contacts.OutlookContactCollection[contact.Key] = contact;
            }
            OutlookContacts.SerializeToBinary(args[1], "contacts.bin", contacts);

            OutlookContacts read = OutlookContacts.DeserializeFromBinary(args[1], "contacts.bin");
            // A null result means nothing was read back from FOLDER\contacts.bin, and the exit
            // code is 1.
            if (read == null)
            {
                Console.WriteLine("nothing read back from {0}", Path.Combine(args[1], "contacts.bin"));
                return 1;
            }
            foreach (OutlookContact contact in read.OutlookContactCollection.Values)
                Console.WriteLine("{0}: {1} {2}", contact.Key, contact.FullName, string.Join(", ", contact.PhoneDict.Keys));
            return 0;
        }
    }
}
