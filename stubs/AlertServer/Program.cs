// Stand-in for the alert server (AlertServer.exe), which commands the phone system and is not in
// this repository. It serves IJabberSvc at the endpoint of WcfClientLib's App.config, keeps the
// clients that Initialize, prints each request (and the name and numbers of each contact sent to
// it), relays what one client asks for another, prints Dial, Ignore and SendToVm (the phone system
// is not here) and hands each line of its standard input to the Controller library as a phone
// server message, sending the Controller's events to every client. It runs until it is ended
// (Ctrl+C), and then tells its clients Terminating.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using Controller;
using WcfClientLib.JabberService;

namespace AlertServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class JabberSvc : IJabberSvc
    {
        private static readonly ConcurrentDictionary<string, IJabberSvcCallback> Clients = new ConcurrentDictionary<string, IJabberSvcCallback>();
        private string _clientId = "";

        private void Print(string request)
        {
            Console.WriteLine("{0}: {1}", _clientId, request);
        }

        /// <summary>Sends to every kept client but the one given; a client that fails is dropped.</summary>
        public static void Broadcast(Action<IJabberSvcCallback> send, string except = null)
        {
            foreach (var client in Clients.Where(c => c.Key != except).ToList())
            {
                try
                {
                    send(client.Value);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: dropped ({1})", client.Key, ex.Message);
                    IJabberSvcCallback gone;
                    Clients.TryRemove(client.Key, out gone);
                }
            }
        }

        private void Relay(string request, Action<IJabberSvcCallback> send)
        {
            Print(request);
            Broadcast(send, _clientId);
        }

        public bool Initialize(string clientId)
        {
            _clientId = clientId;
            Print("Initialize");
            Clients[clientId] = OperationContext.Current.GetCallbackChannel<IJabberSvcCallback>();
            return true;
        }

        public bool IsClientInitialized(string clientId)
        {
            Print("IsClientInitialized " + clientId);
            return Clients.ContainsKey(clientId);
        }

        public void LogOut(string clientId)
        {
            Print("LogOut " + clientId);
            IJabberSvcCallback gone;
            Clients.TryRemove(clientId, out gone);
        }

        public string GetVersion()
        {
            Print("GetVersion");
            return typeof(JabberSvc).Assembly.GetName().Version.ToString();
        }

        public void KeepAlive(string clientId) { Print("KeepAlive " + clientId); }

        public void Dial(string num) { Print("Dial " + num); }

        public void Ignore(string lineId) { Print("Ignore " + lineId); }

        public void SendToVm(string lineId) { Print("SendToVm " + lineId); }

        public void AddContactToOutlook(string name, string num)
        {
            Relay("AddContactToOutlook " + name + " " + num, c => c.CreateNewContact(name, num));
        }

        public void SendEmailToOutlookContact(string name, string emailAddr)
        {
            Relay("SendEmailToOutlookContact " + name + " " + emailAddr, c => c.CreateNewEmail(name, emailAddr));
        }

        public void OpenContactDetails(string email, string name, string num, string callUid)
        {
            Relay("OpenContactDetails " + name + " " + num, c => c.ShowContactDetails(email, name, num, callUid));
        }

        public void OutlookContactsRequest()
        {
            Relay("OutlookContactsRequest", c => c.SearchForOutlookContacts());
        }

        public void SetOutlookContacts(OutlookContacts outlookContacts)
        {
            Relay("SetOutlookContacts " + outlookContacts.OutlookContactCollection.Count, c => c.FoundContacts(outlookContacts));
            foreach (OutlookContact contact in outlookContacts.OutlookContactCollection.Values)
                Console.WriteLine("  {0}: {1}", contact.FullName, string.Join(", ", contact.PhoneDict.Select(p => p.Value + " " + p.Key)));
        }

        public void SetOutlookContact(OutlookContact outlookContact)
        {
            Relay("SetOutlookContact " + outlookContact.FullName, c => c.ContactChanged(outlookContact));
        }

        public void NotifyContactDeletion(OutlookContact outlookContact)
        {
            Relay("NotifyContactDeletion " + outlookContact.FullName, c => c.OutlookContactDeleted(outlookContact));
        }

        public void ContactImageResponse(OutlookContact outlookContact, string callUid, byte[] imageBytes)
        {
            Relay("ContactImageResponse " + outlookContact.FullName + " " + callUid, c => c.SetContactImage(outlookContact, callUid, imageBytes));
        }

        public void ClientInitialized(string clientName)
        {
            Relay("ClientInitialized " + clientName, c => c.OutlookInitialized());
        }
    }

    static class Program
    {
        static void Main()
        {
            var clients = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            ChannelEndpointElement endpoint = clients.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == "JabberService.IJabberSvc");
            var host = new ServiceHost(typeof(JabberSvc));
            host.AddServiceEndpoint(typeof(IJabberSvc), new NetTcpBinding(SecurityMode.None), endpoint.Address);
            host.Open();
            Console.WriteLine("AlertServer stand-in {0} listening at {1}", typeof(JabberSvc).Assembly.GetName().Version, endpoint.Address);

            var ended = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                ended.Set();
            };

            var controller = new Controller.Controller();
            controller.CallStatusUpdateEvent += calls => JabberSvc.Broadcast(c => c.CallStatus(calls.CallList.ToArray()));
            controller.ConnectionStatusEvent += status => JabberSvc.Broadcast(c => c.ConnectionStatus(status));
            controller.MakeClientVisibleEvent += visible => JabberSvc.Broadcast(c => c.MakeVisible(visible));
            controller.CreateMessageHandingThread();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    controller.EnqueueMessage(line);
            }) { IsBackground = true }.Start();

            ended.WaitOne();
            Console.WriteLine("Terminating");
            JabberSvc.Broadcast(c => c.Terminating());
            host.Abort();
        }
    }
}
