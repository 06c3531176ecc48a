using Controller;
using TracerX;

namespace WcfClientLib
{
    // Call status delegate declaration.
    public delegate void CallStatusEventHandler(Call[] callList);
    // Connection status delegate declaration.
    public delegate void ConnectionStatusEventHandler(ConnStatus connStatus);
    // Outlook out of process visibility event handler
    public delegate void MakeVisibleEventHandler(bool bVisible);
    // Server terminating event handler
    public delegate void ServerTerminatingEventHandler();
    // Outlook contacts (search results) delegate declaration
    public delegate void FoundContactsEventHandler(OutlookContacts outlookContacts);
    // Outlook search for contacts event handler
    public delegate void SearchForOutlookContactsEventHandler();
    // Set contact image data delegate
    public delegate void SetContactImageEventHandler(OutlookContact outlookContact, string callUid, byte[] imageBytes);
    // Contact changed event delegate declaration.
    public delegate void ContactChangedEventHandler(OutlookContact outlookContact);
    // Create new email event driven by the Alerter client
    public delegate void CreateNewEmailEventHandler(string name, string emailAddr);
    // Add new outlook contact driven by the Alerter client
    public delegate void AddNewContactEventHandler(string name, string num);
    // Show an outlook contact details driven by the Alerter client
    public delegate void ShowContactDetailsEventHandler(string email, string name, string num, string callUid);
    // Initialize OutlookSubprocess event handler
    public delegate void OutlookInitializedEventHandler();
    // Outlook contact deleted event handler
    public delegate void OutlookContactDeletedEventHandler(OutlookContact oc);

} //namespace WcfClientLib
