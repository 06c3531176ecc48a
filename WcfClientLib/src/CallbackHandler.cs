/*
 * Implements the IJabberSvcCallback interface and republishes each incoming callback as a .NET
 * event that client code can subscribe to. Each callback has three parts: a private delegate
 * field, a public event, and a callback method. The event's add and remove accessors update the
 * field with a lock-free compare-and-swap loop. The callback method copies the field to a local,
 * invokes it if there are subscribers, and logs and swallows any exception a subscriber throws.
 * Subscribers may be added or removed on any thread while callbacks arrive; the delegate fields
 * are the only shared state.
 */
using System;
using Controller;
using TracerX;

namespace WcfClientLib
{
    /// <summary>
    /// In C#, you can't call delegates in a multithreaded context
    /// using the non thread-safe null-checking mechanism of:
    /// <see cref="CallStatusEvent"/>(args);
    /// <see cref="ConnectionStatusEvent"/>(args);
    /// <see cref="MakeVisibleEvent"/>(args);
    /// <see cref="ServerTerminatingEvent"/>()
    /// <see cref="FoundContactsEvent"/>(args);
    /// Instead, you should create a temporary variable, check it for null, then call it:
    /// <code>
    /// CallStatusEventHandler callStatus = mCallStatusEventPrivate;
    /// if (callStatus != null) callStatus(callList);
    ///</code>
    /// </summary>
    public class CallbackHandler : WcfClientLib.JabberService.IJabberSvcCallback
    {
        /// <summary>
        /// One logger shared by all instances. Every callback writes the messages of caught
        /// exceptions to it at Verbose level, and every callback except CallStatus also opens a
        /// VerboseCall scope around its body.
        /// </summary>
        private static readonly Logger Log = Logger.GetLogger("CallbackHandler");

        /// <summary>
        /// Backing field for CallStatusEvent. Each field in this group holds the current invocation
        /// list for one event, or null when nobody is subscribed. Delegates are immutable, so a
        /// list is replaced with a new one rather than changed in place. These fields are written
        /// only through Interlocked.CompareExchange in the matching accessors and read only by the
        /// matching callback method.
        /// </summary>
        private CallStatusEventHandler   mCallStatusEventPrivate;
        private ConnectionStatusEventHandler   mConnectionStatusEventPrivate;
        private MakeVisibleEventHandler   mMakeVisibleEventPrivate;
        private ServerTerminatingEventHandler   mServerTerminatingEventPrivate;
        private FoundContactsEventHandler   mFoundContactsEventPrivate;
        private CreateNewEmailEventHandler   mCreateNewEmailEventPrivate;
        private AddNewContactEventHandler   mAddNewContactEventPrivate;
        private ShowContactDetailsEventHandler mShowContactDetailsEventPrivate;
        private ContactChangedEventHandler mContactChangedEventPrivate;
        private SetContactImageEventHandler mSetContactImageEventPrivate;
        private SearchForOutlookContactsEventHandler mSearchForOutlookContactsEventPrivate;
        private OutlookInitializedEventHandler mOutlookInitializedEventPrivate;
        private OutlookContactDeletedEventHandler mOutlookContactDeletedEventPrivate;

        /// <summary>
        /// Custom accessors replace the compiler-generated ones and update the field by
        /// compare-and-swap rather than under a lock. All thirteen events in this class repeat this
        /// exact pattern, so a change to one accessor pair should be made to all of them.
        /// </summary>
        public event CallStatusEventHandler CallStatusEvent
        {
            add
            {
                // Start from a snapshot of the field. Another thread may replace the field before
                // the swap below, and the loop detects that.
                CallStatusEventHandler temp = mCallStatusEventPrivate;
                CallStatusEventHandler comparand;
                do
                {
                    comparand = temp;
                    // Combine builds a new list with value appended. If comparand is null the
                    // result is just value, and if value is null the result is comparand
                    // unchanged.
                    CallStatusEventHandler value2 = (CallStatusEventHandler)System.Delegate.Combine(comparand, value);
                    // Stores value2 only if the field still holds comparand, and returns what the
                    // field held either way. The loop ends when that returned value is comparand,
                    // meaning the swap happened; the object casts make this a reference
                    // comparison. Example: threads adding A and B both read null. The first swap
                    // stores A and returns null, so it exits. The second gets A back, retries with
                    // comparand A, builds A+B and stores it.
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mCallStatusEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                // Same retry loop as add, with Remove in place of Combine.
                CallStatusEventHandler temp = mCallStatusEventPrivate;
                CallStatusEventHandler comparand;
                do
                {
                    comparand = temp;
                    // Remove drops the last occurrence of value from the list. Removing the only
                    // handler yields null, which restores the no-subscriber state. Removing a
                    // handler that is not present returns the same list, so the swap succeeds at
                    // once and nothing changes.
                    CallStatusEventHandler value2 = (CallStatusEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mCallStatusEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event CallStatusEventHandler CallStatusEvent

        /// <summary>
        /// Raised by ConnectionStatus with the ConnStatus it receives; same compare-and-swap
        /// pattern as CallStatusEvent.
        /// </summary>
        public event ConnectionStatusEventHandler ConnectionStatusEvent
        {
            add
            {
                ConnectionStatusEventHandler temp = mConnectionStatusEventPrivate;
                ConnectionStatusEventHandler comparand;
                do
                {
                    comparand = temp;
                    // Subscribing the same handler twice appends it twice. It then runs twice per
                    // callback and must be removed twice before it stops.
                    ConnectionStatusEventHandler value2 = (ConnectionStatusEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mConnectionStatusEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                ConnectionStatusEventHandler temp = mConnectionStatusEventPrivate;
                ConnectionStatusEventHandler comparand;
                do
                {
                    comparand = temp;
                    ConnectionStatusEventHandler value2 = 
                        (ConnectionStatusEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mConnectionStatusEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event ConnectionStatusEventHandler ConnectionStatusEvent

        /// <summary>
        /// Raised by MakeVisible with the bVisible flag it receives.
        /// </summary>
        public event MakeVisibleEventHandler MakeVisibleEvent
        {
            add
            {
                MakeVisibleEventHandler temp = mMakeVisibleEventPrivate;
                MakeVisibleEventHandler comparand;
                do
                {
                    comparand = temp;
                    MakeVisibleEventHandler value2 = 
                        (MakeVisibleEventHandler)System.Delegate.Combine(comparand, value);
                    // The field is passed by ref, so CompareExchange reads and writes the field
                    // itself, not a copy.
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mMakeVisibleEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                MakeVisibleEventHandler temp = mMakeVisibleEventPrivate;
                MakeVisibleEventHandler comparand;
                do
                {
                    comparand = temp;
                    MakeVisibleEventHandler value2 = 
                        (MakeVisibleEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mMakeVisibleEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event MakeVisibleEventHandler MakeVisibleEvent

        /// <summary>
        /// Raised by the Terminating callback, whose name differs from this event's. Search for
        /// both names when tracing shutdown handling.
        /// </summary>
        public event ServerTerminatingEventHandler ServerTerminatingEvent
        {
            add
            {
                ServerTerminatingEventHandler temp = mServerTerminatingEventPrivate;
                ServerTerminatingEventHandler comparand;
                do
                {
                    comparand = temp;
                    ServerTerminatingEventHandler value2 = 
                        (ServerTerminatingEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mServerTerminatingEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                ServerTerminatingEventHandler temp = mServerTerminatingEventPrivate;
                ServerTerminatingEventHandler comparand;
                do
                {
                    comparand = temp;
                    ServerTerminatingEventHandler value2 = 
                        (ServerTerminatingEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mServerTerminatingEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event ServerTerminatingEventHandler ServerTerminatingEvent

        /// <summary>
        /// Raised by FoundContacts with the OutlookContacts object it receives.
        /// </summary>
        public event FoundContactsEventHandler FoundContactsEvent
        {
            add
            {
                FoundContactsEventHandler temp = mFoundContactsEventPrivate;
                FoundContactsEventHandler comparand;
                do
                {
                    comparand = temp;
                    FoundContactsEventHandler value2 = (FoundContactsEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mFoundContactsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                FoundContactsEventHandler temp = mFoundContactsEventPrivate;
                FoundContactsEventHandler comparand;
                do
                {
                    comparand = temp;
                    FoundContactsEventHandler value2 = (FoundContactsEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mFoundContactsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event FoundContactsEventHandler FoundContactsEvent

        /// <summary>
        /// Raised by CreateNewEmail with the name and address strings it receives.
        /// </summary>
        public event CreateNewEmailEventHandler CreateNewEmailEvent
        {
            add
            {
                CreateNewEmailEventHandler temp = mCreateNewEmailEventPrivate;
                CreateNewEmailEventHandler comparand;
                do
                {
                    comparand = temp;
                    CreateNewEmailEventHandler value2 = (CreateNewEmailEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mCreateNewEmailEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                CreateNewEmailEventHandler temp = mCreateNewEmailEventPrivate;
                CreateNewEmailEventHandler comparand;
                do
                {
                    comparand = temp;
                    CreateNewEmailEventHandler value2 = (CreateNewEmailEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mCreateNewEmailEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event CreateNewEmailEventHandler CreateNewEmailEvent

        /// <summary>
        /// Raised by the CreateNewContact callback, not by a method named after this event.
        /// </summary>
        public event AddNewContactEventHandler AddNewContactEvent
        {
            add
            {
                AddNewContactEventHandler temp = mAddNewContactEventPrivate;
                AddNewContactEventHandler comparand;
                do
                {
                    comparand = temp;
                    AddNewContactEventHandler value2 = (AddNewContactEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mAddNewContactEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                AddNewContactEventHandler temp = mAddNewContactEventPrivate;
                AddNewContactEventHandler comparand;
                do
                {
                    comparand = temp;
                    AddNewContactEventHandler value2 = (AddNewContactEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mAddNewContactEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event AddNewContactEventHandler AddNewContactEvent

        /// <summary>
        /// Raised by ShowContactDetails with four string arguments.
        /// </summary>
        public event ShowContactDetailsEventHandler ShowContactDetailsEvent
        {
            add
            {
                ShowContactDetailsEventHandler temp = mShowContactDetailsEventPrivate;
                ShowContactDetailsEventHandler comparand;
                do
                {
                    comparand = temp;
                    ShowContactDetailsEventHandler value2 = (ShowContactDetailsEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mShowContactDetailsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                ShowContactDetailsEventHandler temp = mShowContactDetailsEventPrivate;
                ShowContactDetailsEventHandler comparand;
                do
                {
                    comparand = temp;
                    ShowContactDetailsEventHandler value2 = (ShowContactDetailsEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mShowContactDetailsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event ShowContactDetailsEventHandler ShowContactDetailsEvent

        /// <summary>
        /// Raised by ContactChanged with the changed OutlookContact.
        /// </summary>
        public event ContactChangedEventHandler ContactChangedEvent
        {
            add
            {
                ContactChangedEventHandler temp = mContactChangedEventPrivate;
                ContactChangedEventHandler comparand;
                do
                {
                    comparand = temp;
                    ContactChangedEventHandler value2 = (ContactChangedEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mContactChangedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                ContactChangedEventHandler temp = mContactChangedEventPrivate;
                ContactChangedEventHandler comparand;
                do
                {
                    comparand = temp;
                    ContactChangedEventHandler value2 = (ContactChangedEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mContactChangedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event ContactChangedEventHandler ContactChangedEvent

        /// <summary>
        /// Raised by SetContactImage with the contact, call id and image bytes.
        /// </summary>
        public event SetContactImageEventHandler SetContactImageEvent
        {
            add
            {
                SetContactImageEventHandler temp = mSetContactImageEventPrivate;
                SetContactImageEventHandler comparand;
                do
                {
                    comparand = temp;
                    SetContactImageEventHandler value2 = (SetContactImageEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mSetContactImageEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                SetContactImageEventHandler temp = mSetContactImageEventPrivate;
                SetContactImageEventHandler comparand;
                do
                {
                    comparand = temp;
                    SetContactImageEventHandler value2 = (SetContactImageEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mSetContactImageEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event SetContactImageEventHandler SetContactImageEvent

        /// <summary>
        /// Raised by SearchForOutlookContacts; it carries no arguments.
        /// </summary>
        public event SearchForOutlookContactsEventHandler SearchForOutlookContactsEvent
        {
            add
            {
                SearchForOutlookContactsEventHandler temp = mSearchForOutlookContactsEventPrivate;
                SearchForOutlookContactsEventHandler comparand;
                do
                {
                    comparand = temp;
                    SearchForOutlookContactsEventHandler value2 = (SearchForOutlookContactsEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mSearchForOutlookContactsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                SearchForOutlookContactsEventHandler temp = mSearchForOutlookContactsEventPrivate;
                SearchForOutlookContactsEventHandler comparand;
                do
                {
                    comparand = temp;
                    SearchForOutlookContactsEventHandler value2 = (SearchForOutlookContactsEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mSearchForOutlookContactsEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event SearchForOutlookContactsEventHandler SearchForOutlookContactsEvent

        /// <summary>
        /// Raised by OutlookInitialized; it carries no arguments.
        /// </summary>
        public event OutlookInitializedEventHandler OutlookInitializedEvent
        {
            add
            {
                OutlookInitializedEventHandler temp = mOutlookInitializedEventPrivate;
                OutlookInitializedEventHandler comparand;
                do
                {
                    comparand = temp;
                    OutlookInitializedEventHandler value2 = (OutlookInitializedEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mOutlookInitializedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                OutlookInitializedEventHandler temp = mOutlookInitializedEventPrivate;
                OutlookInitializedEventHandler comparand;
                do
                {
                    comparand = temp;
                    OutlookInitializedEventHandler value2 = (OutlookInitializedEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mOutlookInitializedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event OutlookInitializedEventHandler OutlookInitializedEvent

        /// <summary>
        /// Raised by OutlookContactDeleted with the deleted contact.
        /// </summary>
        public event OutlookContactDeletedEventHandler OutlookContactDeletedEvent
        {
            add
            {
                OutlookContactDeletedEventHandler temp = mOutlookContactDeletedEventPrivate;
                OutlookContactDeletedEventHandler comparand;
                do
                {
                    comparand = temp;
                    OutlookContactDeletedEventHandler value2 = (OutlookContactDeletedEventHandler)System.Delegate.Combine(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mOutlookContactDeletedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
            remove
            {
                OutlookContactDeletedEventHandler temp = mOutlookContactDeletedEventPrivate;
                OutlookContactDeletedEventHandler comparand;
                do
                {
                    comparand = temp;
                    OutlookContactDeletedEventHandler value2 = (OutlookContactDeletedEventHandler)System.Delegate.Remove(comparand, value);
                    temp = System.Threading.Interlocked.CompareExchange
                        (ref mOutlookContactDeletedEventPrivate, value2, comparand);
                }
                while ((object)temp != (object)comparand);
            }
        } //event OutlookContactDeletedEventHandler OutlookContactDeletedEvent

        /// <summary>
        /// Forwards a connection status change to ConnectionStatusEvent. Like every callback here,
        /// it returns normally even when a subscriber throws.
        /// </summary>
        public void ConnectionStatus(Controller.ConnStatus connStatus)
        {
            // The VerboseCall scope is disposed when the using block ends, including when an
            // exception has been caught inside it.
            using(Log.VerboseCall())
            {
                try
                {
                    // Copy the field to a local first. Delegates are immutable, so the null check
                    // and the call see the same list even if another thread removes the last
                    // handler in between. A handler removed after this copy may still be called
                    // once.
                    ConnectionStatusEventHandler connectionStatus = mConnectionStatusEventPrivate;
                    if (connectionStatus != null)
                        connectionStatus(connStatus);
                }
                catch (Exception exc)
                {
                    // Only the message is logged; the exception type and stack trace are not. The
                    // invocation list stops at the handler that threw, so later handlers in the
                    // list are not called for this callback.
                    Log.Verbose(exc.Message);
                }
            }
        } //public void ConnectionStatus

        /// <summary>
        /// Forwards the call list to CallStatusEvent. Unlike the other callbacks, it has no
        /// VerboseCall scope, so only exceptions from subscribers reach the log.
        /// </summary>
        public void CallStatus(Controller.Call[] callList)
        {
            try
            {
                // Note that accessing the event list directly results in multi-threading issues.
                CallStatusEventHandler callStatus = mCallStatusEventPrivate;
                // With no subscribers, the call list is dropped without any logging.
                if (callStatus != null)
                    callStatus(callList);
            }
            catch (Exception exc)
            {
                // The exception is swallowed here and does not propagate out of the callback
                // method.
                Log.Verbose(exc.Message);
            }
        } //public void CallStatus

        /// <summary>
        /// Forwards the visibility flag to MakeVisibleEvent unchanged; both true and false are
        /// delivered.
        /// </summary>
        public void MakeVisible(bool bVisible)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot for the same reason as in ConnectionStatus.
                    MakeVisibleEventHandler makeVisible = mMakeVisibleEventPrivate;
                    if (makeVisible != null)
                        makeVisible(bVisible);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void MakeVisible

        /// <summary>
        /// Raises ServerTerminatingEvent.
        /// </summary>
        public void Terminating()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // If no one is subscribed when this runs, the termination notice is not kept,
                    // so a handler added later never sees it.
                    ServerTerminatingEventHandler terminating = mServerTerminatingEventPrivate;
                    if (terminating != null)
                        terminating();
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void Terminating

        /// <summary>
        /// Hands the OutlookContacts object to FoundContactsEvent subscribers. Every subscriber
        /// receives the same object, so changes one subscriber makes are visible to the subscribers
        /// after it.
        /// </summary>
        public void FoundContacts(Controller.OutlookContacts outlookContacts)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // A null outlookContacts is not checked here and is passed to subscribers as
                    // is.
                    FoundContactsEventHandler foundContacts = mFoundContactsEventPrivate;
                    if (foundContacts != null)
                        foundContacts(outlookContacts);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void FoundContacts

        /// <summary>
        /// Passes the changed contact to ContactChangedEvent subscribers.
        /// </summary>
        public void ContactChanged(Controller.OutlookContact outlookContact)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Note that accessing the event list directly results in multi-threading issues.
                    ContactChangedEventHandler contactChanged = mContactChangedEventPrivate;
                    // Subscribers run synchronously on the thread that delivered the callback, so
                    // this method returns only after every handler has finished or one has thrown.
                    if (contactChanged != null)
                        contactChanged(outlookContact);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void ContactChanged

        /// <summary>
        /// Passes name and emailAddr through unchanged. Neither is checked here, so null or empty
        /// strings reach subscribers as is.
        /// </summary>
        public void CreateNewEmail(string name, string emailAddr)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot, then invoke, as in the other callbacks.
                    CreateNewEmailEventHandler createNewEmail = mCreateNewEmailEventPrivate;
                    if (createNewEmail != null)
                        createNewEmail(name, emailAddr);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void CreateNewEmail

        /// <summary>
        /// Raises AddNewContactEvent, passing num as the second argument.
        /// </summary>
        public void CreateNewContact(string name, string num)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // The field read is mAddNewContactEventPrivate, the backing field of
                    // AddNewContactEvent.
                    AddNewContactEventHandler addNewContact = mAddNewContactEventPrivate;
                    if (addNewContact != null)
                        addNewContact(name, num);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void CreateNewContact

        /// <summary>
        /// The argument order email, name, num, callUid matches ShowContactDetailsEventHandler. All
        /// four are strings, so a swapped order here would still compile.
        /// </summary>
        public void ShowContactDetails(string email, string name, string num, string callUid)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot, then invoke, as in the other callbacks.
                    ShowContactDetailsEventHandler showContactDetails = mShowContactDetailsEventPrivate;
                    if (showContactDetails != null)
                        showContactDetails(email, name, num, callUid);
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void ShowContactDetails

        /// <summary>
        /// Forwards a contact, call id and image data to SetContactImageEvent.
        /// </summary>
        public void SetContactImage(Controller.OutlookContact outlookContact, string callUid, Byte[] imageBytes)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Note that accessing the event list directly results in multi-threading issues.
                    SetContactImageEventHandler setContactImage = mSetContactImageEventPrivate;
                    // The same imageBytes array is passed to every subscriber in turn, so a
                    // subscriber that changes its contents changes what the later subscribers
                    // receive.
                    if (setContactImage != null)
                        setContactImage(outlookContact, callUid, imageBytes);
                }
                catch (Exception exc)
                {
                    // Exceptions from any image handler are logged by message only, as in the
                    // other callbacks.
                    Log.Verbose(exc.Message);
                }
            }
        } //public void SetContactImage

        /// <summary>
        /// Raises SearchForOutlookContactsEvent with no arguments.
        /// </summary>
        public void SearchForOutlookContacts()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot, then invoke, as in the other callbacks.
                    SearchForOutlookContactsEventHandler searchForOutlookContacts = mSearchForOutlookContactsEventPrivate;
                    if (searchForOutlookContacts != null)
                        searchForOutlookContacts();
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void SearchForOutlookContacts

        /// <summary>
        /// Raises OutlookInitializedEvent with no arguments.
        /// </summary>
        public void OutlookInitialized()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot, then invoke, as in the other callbacks.
                    OutlookInitializedEventHandler outlookInitialized = mOutlookInitializedEventPrivate;
                    if (outlookInitialized != null)
                        outlookInitialized();
                }
                catch (Exception exc)
                {
                    Log.Verbose(exc.Message);
                }
            }
        } //public void OutlookInitialized

        /// <summary>
        /// Passes the deleted contact to OutlookContactDeletedEvent subscribers.
        /// </summary>
        public void OutlookContactDeleted(OutlookContact oc)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Snapshot, then invoke, as in the other callbacks.
                    OutlookContactDeletedEventHandler outlookContactDeleted = mOutlookContactDeletedEventPrivate;
                    if (outlookContactDeleted != null)
                        outlookContactDeleted(oc);
                }
                catch (Exception exc)
                {
                    // Exceptions are logged by message and swallowed, as in every other callback.
                    Log.Verbose(exc.Message);
                }
            }
        } //public void OutlookContactDeleted
    } //public class CallbackHandler
} //namespace WcfClientLib
