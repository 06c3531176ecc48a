namespace WcfClientLib.JabberService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class JabberSvcClient : System.ServiceModel.DuplexClientBase<WcfClientLib.JabberService.IJabberSvc>, WcfClientLib.JabberService.IJabberSvc {
        
        public JabberSvcClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public JabberSvcClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public JabberSvcClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public JabberSvcClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public JabberSvcClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool Initialize(string clientId) {
            return base.Channel.Initialize(clientId);
        }
        
        public void Dial(string num) {
            base.Channel.Dial(num);
        }
        
        public void Ignore(string lineId) {
            base.Channel.Ignore(lineId);
        }
        
        public void SendToVm(string lineId) {
            base.Channel.SendToVm(lineId);
        }
        
        public void LogOut(string clientId) {
            base.Channel.LogOut(clientId);
        }
        
        public void KeepAlive(string clientId) {
            base.Channel.KeepAlive(clientId);
        }
        
        public string GetVersion() {
            return base.Channel.GetVersion();
        }
        
        public void SetOutlookContacts(Controller.OutlookContacts outlookContacts) {
            base.Channel.SetOutlookContacts(outlookContacts);
        }
        
        public void SetOutlookContact(Controller.OutlookContact outlookContact) {
            base.Channel.SetOutlookContact(outlookContact);
        }
        
        public void ContactImageResponse(Controller.OutlookContact outlookContact, string callUid, byte[] imageBytes) {
            base.Channel.ContactImageResponse(outlookContact, callUid, imageBytes);
        }
        
        public void SendEmailToOutlookContact(string name, string emailAddr) {
            base.Channel.SendEmailToOutlookContact(name, emailAddr);
        }
        
        public void AddContactToOutlook(string name, string num) {
            base.Channel.AddContactToOutlook(name, num);
        }
        
        public bool IsClientInitialized(string clientId) {
            return base.Channel.IsClientInitialized(clientId);
        }
        
        public void OutlookContactsRequest() {
            base.Channel.OutlookContactsRequest();
        }
        
        public void NotifyContactDeletion(Controller.OutlookContact outlookContact) {
            base.Channel.NotifyContactDeletion(outlookContact);
        }
        
        public void OpenContactDetails(string email, string name, string num, string callUid) {
            base.Channel.OpenContactDetails(email, name, num, callUid);
        }
        
        public void ClientInitialized(string clientName) {
            base.Channel.ClientInitialized(clientName);
        }
    }
}
