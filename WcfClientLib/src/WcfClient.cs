/*
 * Keeps a duplex WCF connection from this process to the AlertServer service and forwards requests
 * such as dialing, contact sync and voicemail over it. Initialize builds a fresh proxy through
 * InitClientProxy, which hooks the channel's Closed and Faulted handlers, and then calls the
 * service's own Initialize with a client id. Whether that id contains "Dialer" or "Outlook"
 * decides how the class reacts when the process monitor reports AlertServer starting. A one-minute
 * timer sends KeepAlive while the channel is open; otherwise it raises ChannelFailureEvent, which
 * the channel handlers also raise. Each forwarding method checks that the proxy exists and is
 * Opened, then logs and swallows any exception instead of passing it to the caller.
 */
using System;
using System.ServiceModel;
using WcfClientLib.JabberService;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using Controller;
using Timer = System.Timers.Timer;

namespace WcfClientLib
{
    /// <summary>
    /// Signature for ChannelFailureEvent; it carries no details, so listeners learn only that the
    /// channel closed, faulted or was not open on a timer tick.
    /// </summary>
    public delegate void ChannelFailureEventHandler();

    /// <summary>
    /// Signature for OutlookCommIsReadeyEvent, raised once an Outlook client's connection has been
    /// rebuilt after an AlertServer start.
    /// </summary>
    public delegate void OutlookCommIsReadeyEventHandler();

    /// <summary>
    /// Timer ticks run on a thread-pool thread, so sysTimer_Elapsed can run alongside calls made on
    /// the owner's thread; both read m_JabberSvcClient without a lock.
    /// </summary>
    public class WcfClient
    {
        /// <summary>
        /// Shared by all instances; each method opens a VerboseCall scope in a using block, which
        /// is disposed however the method leaves.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("WcfClient");
        /// <summary>
        /// Raised from three places: InnerDuplexChannel_Closed, InnerDuplexChannel_Faulted, and a
        /// timer tick that finds no open channel.
        /// </summary>
        public event ChannelFailureEventHandler ChannelFailureEvent;
        /// <summary>
        /// Raised only from ProcessMonitor_ProcessStartEvent, and only when Initialize returned
        /// true and the client id contains "Outlook".
        /// </summary>
        public event OutlookCommIsReadeyEventHandler OutlookCommIsReadeyEvent;
        /// <summary>
        /// Wrapped in an InstanceContext by InitClientProxy so the service's callbacks reach this
        /// object; if it is null, InitClientProxy fails and so does Initialize.
        /// </summary>
        private CallbackHandler m_CallbackHandler;
        /// <summary>
        /// Null until the first successful InitClientProxy; every later InitClientProxy aborts the
        /// current proxy and replaces it.
        /// </summary>
        private JabberSvcClient m_JabberSvcClient;
        /// <summary>
        /// Created and started in the constructor; the channel handlers and CleanupClientProxy
        /// switch it off.
        /// </summary>
        private Timer sysTimer;
        /// <summary>
        /// Empty until InitProcessMonitor or Initialize sets it; its "Dialer" or "Outlook"
        /// substring picks the client's role.
        /// </summary>
        private string m_ClientId = "";
        /// <summary>
        /// Watches AlertServer; its ProcessStartEvent drives the reconnect in
        /// ProcessMonitor_ProcessStartEvent.
        /// </summary>
        private ProcessMonitor m_ProcessMonitor = new ProcessMonitor();
        /// <summary>
        /// Watches Outlook; this class attaches no handler to it.
        /// </summary>
        private ProcessMonitor m_OutlookProcessMonitor =  new ProcessMonitor();


        #region Public methods

        /// <summary>
        /// A replacement handler only reaches the service after the next InitClientProxy, because
        /// each proxy keeps the handler it was built with.
        /// </summary>
        public CallbackHandler CallbackHandler
        {
            get { return m_CallbackHandler; }
            set { m_CallbackHandler = value; }
        }

        /// <summary>
        /// Can be null, and Initialize swaps in a new instance, so callers should read it fresh
        /// rather than keep a reference.
        /// </summary>
        public JabberSvcClient JabberServiceClient
        {
            get { return m_JabberSvcClient; }
        }

        /// <summary>
        /// Exposed so owners can see or switch the keep-alive timer; the channel handlers disable
        /// it.
        /// </summary>
        public Timer SysTimer
        {
            get { return sysTimer; }
        }

        public ProcessMonitor ProcessMonitor
        {
            get { return m_ProcessMonitor; }
        }

        public ProcessMonitor OutlookProcessMonitor
        {
            get { return m_OutlookProcessMonitor; }
        }

        /// <summary>
        /// The timer runs from construction, so if Initialize has not run by the first tick one
        /// minute later, the null proxy makes that tick raise ChannelFailureEvent.
        /// </summary>
        public WcfClient()
        {
            using (Log.VerboseCall())
            {
                m_CallbackHandler = new CallbackHandler();
                // Interval is in milliseconds: 60000 ms is one keep-alive tick per minute.
                sysTimer = new Timer(60000);
                sysTimer.Elapsed += new ElapsedEventHandler(sysTimer_Elapsed);
                sysTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Connects at once if AlertServer is already running, then subscribes to start
        /// notifications; each call adds one more subscription, so calling it twice makes every
        /// notification run the handler twice.
        /// </summary>
        public void InitProcessMonitor(string clientId)
        {
            using (Log.VerboseCall())
            {
                this.m_ClientId = clientId;
                if( WcfClient.ProcessRunning("AlertServer" )) 
                {
                    // Substring test: an id such as "MyDialer1" takes the Dialer branch, and any
                    // other id falls to the else branch.
                    if( m_ClientId.IndexOf("Dialer") != -1 )
                    {
                        // A Dialer reconnects only when there is no proxy or the channel is
                        // neither Opened nor Opening, so an existing live connection is not torn
                        // down.
                        if( (this.m_JabberSvcClient == null ||
                            (this.m_JabberSvcClient.InnerDuplexChannel.State != CommunicationState.Opened &&
                            this.m_JabberSvcClient.InnerDuplexChannel.State != CommunicationState.Opening)) &&
                            WcfClient.ProcessRunning("AlertServer") )
                        {
                            Log.Verbose( "AlertServer is running, and I am Dialer, but we are not connected - connect to it");
                            this.Initialize(m_ClientId);
                        }
                    }
                    else
                    {                   
                        Log.Verbose("AlertServer is running, and I am Outlook, but we are not connected - connect to it");
                        // A non-Dialer client calls Initialize without checking the channel, which
                        // aborts any current proxy and builds a new one.
                        this.Initialize(m_ClientId);
                    }
                }
                // The handler is attached before the monitor is initialized, so a start reported
                // during Initialize is not missed.
                m_ProcessMonitor.ProcessStartEvent += new ProcessStartEventHandler(ProcessMonitor_ProcessStartEvent);
                m_ProcessMonitor.Initialize("AlertServer.exe", clientId);
            }
        }

        public void InitOutlookProcessMonitor(string clientId)
        {
            m_OutlookProcessMonitor.Initialize("Outlook.exe", clientId);
        }

        /// <summary>
        /// Reacts to AlertServer starting by rebuilding the connection for non-Dialer clients;
        /// bInitWcfClient controls whether a rebuild is tried at all.
        /// </summary>
        private void ProcessMonitor_ProcessStartEvent(bool bInitWcfClient, bool bSyncOutlookContacts)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Dialer clients reconnect through InitProcessMonitor, so they ignore these
                    // notifications.
                    if (m_ClientId.IndexOf("Dialer") != -1)
                    {
                        // I'm Dialer, no need to do the below
                        Log.Verbose("I am Dialer client, I dont need this notification");
                        return;
                    }

                    // re-establish client proxy channel
                    bool initialized = false;
                    if (bInitWcfClient)
                    {
                        Log.Verbose("bInitWcfClient is true");

                        if (m_JabberSvcClient != null)
                        {
                            if (this.m_JabberSvcClient.InnerDuplexChannel.State != CommunicationState.Opened &&
                                this.m_JabberSvcClient.InnerDuplexChannel.State != CommunicationState.Opening)
                            {
                                Log.VerboseFormat("Connection is not open, calling Initialize with clientID {0}", this.m_ClientId);
                                // Initialize aborts the stale proxy, builds a new one and
                                // registers with the service, returning the service's answer.
                                initialized = this.Initialize(this.m_ClientId);
                                Log.VerboseFormat("Initialize returned {0}", initialized.ToString());
                            }
                        }
                        else
                        {
                            Log.VerboseFormat("Connection is open, calling Initialize with clientID {0}", this.m_ClientId);
                            // With no proxy at all, a fresh one is built unconditionally.
                            initialized = this.Initialize(this.m_ClientId);
                            Log.VerboseFormat("Initialize returned {0}", initialized.ToString());
                        }    
                    }

                    // Example: id "OutlookAddin" with a successful Initialize raises the ready
                    // event; a failed Initialize or a Dialer id does not.
                    if (initialized && m_ClientId.IndexOf("Outlook") != -1)
                    {
                        Log.Verbose("I am an Outlook client and my communication is initialized");
                        
                        // fire event that is listened by ThisAddIn.cs
                        // let ThisAddIn.cs enumerate and synchronize Outlook contacts
                        if (this.OutlookCommIsReadeyEvent != null)
                        {
                            this.OutlookCommIsReadeyEvent();
                        }
                    }

                    Log.VerboseFormat("Client {0} connected to AlertServer", m_ClientId);
                }
                catch (Exception ex)
                {
                    // Any failure here, including from Initialize's proxy calls, is logged only;
                    // the monitor's caller never sees it.
                    Log.Verbose(ex);
                }
            }
        }

        /// <summary>
        /// Returns true only if the id is non-empty, a proxy was built, and the service's
        /// Initialize returned true; every call replaces the proxy, even one that is already open.
        /// </summary>
        public bool Initialize(string clientId)
        {
            using (Log.VerboseCall())
            {
                bool result = false;
                if (!ValidateClientId(clientId))
                {
                    return false;
                }

                Log.VerboseFormat("ClientID is valid={0}", clientId);
                // Stored before the proxy is built, so timer ticks and later calls use the new id
                // even when the connection attempt fails.
                m_ClientId = clientId;

                bool inprogress = true;
                int errCnt = 0;

                // create client proxy using its channel factory
                if (!InitClientProxy())
                {
                    Log.Verbose("InitClientProxy failed");
                    return false;
                }

                // Retries the service's Initialize up to five times. Example: three failures then
                // a success leave errCnt at 3 and return the service's result; five failures take
                // about 2.5 s of sleeps and return false.
                while (inprogress && errCnt < 5)
                {                    
                    try
                    {
                        // The call can block up to the 30-minute OperationTimeout set in
                        // InitClientProxy.
                        result = m_JabberSvcClient.Initialize(m_ClientId);
                        inprogress = false;
                    }
                    catch (TimeoutException e)
                    {
                        // A timeout ends the loop at once without a retry, since another attempt
                        // could block just as long.
                        inprogress = false;
                        Log.Verbose(e);
                        result = false;
                    }

                    catch (Exception ex)
                    {
                        Log.Verbose(ex);
                        // Any other exception waits half a second and counts toward the
                        // five-attempt limit.
                        Thread.Sleep(500);
                        errCnt++;
                        result = false;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Matches by process name without the ".exe" extension, such as "AlertServer", and returns
        /// true if at least one instance is found.
        /// </summary>
        public static bool ProcessRunning( String friendlyProcessName )
        {
         using (Log.VerboseCall())
            {
                Process[] processes;
                // Lists matching processes on the local machine at this moment; the answer can be
                // stale as soon as it returns.
                processes = Process.GetProcessesByName(friendlyProcessName);

                // and we require at least on process of them
                if (null != processes && processes.Length > 0)
                {
                    Log.VerboseFormat("Found that process {0} is running", processes[0].ProcessName);
                    return true;
                }
                Log.VerboseFormat("Found that process {0} is NOT running", friendlyProcessName);
                return false;
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Rejects only null or empty ids; any other string, however formed, passes.
        /// </summary>
        private bool ValidateClientId(string clientId)
        {
            using (Log.VerboseCall())
            {
                if (string.IsNullOrEmpty(clientId))
                {
                    Log.VerboseFormat("Invalid client ID: {0}", clientId);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Builds the duplex proxy and wires its channel events; returns false and leaves the old
        /// proxy in place if there is no callback handler, and returns false on any exception.
        /// </summary>
        private bool InitClientProxy()
        {
        using (Log.VerboseCall())
            {
                try
                {
                    if (m_CallbackHandler == null)
                    {
                        Log.Verbose("m_CallbackHandler = null");
                        return false;
                    }

                    // create call back context
                    InstanceContext instanceContext = new InstanceContext(m_CallbackHandler);
                    if (instanceContext == null)
                    {
                        Log.Verbose("instanceContext = null");
                        return false;
                    }

                    // The proxy being replaced is let go of: its handlers are detached and its
                    // channel aborted, so none of its events reaches the new proxy.
                    if (m_JabberSvcClient != null)
                    {
                        m_JabberSvcClient.InnerDuplexChannel.Closed -= new EventHandler(InnerDuplexChannel_Closed);
                        m_JabberSvcClient.InnerDuplexChannel.Faulted -= new EventHandler(InnerDuplexChannel_Faulted);
                        m_JabberSvcClient.Abort();
                    }

                    // Create a WCF service client instance to communicate with the WCF service
                    m_JabberSvcClient = new JabberSvcClient(instanceContext);
                    if (m_JabberSvcClient == null)
                    {
                        Log.Verbose("m_JabberSvcClient is null");
                        return false;
                    }

                    
                    // Both handlers go on the new channel so that a close or fault of this proxy
                    // reaches owners through ChannelFailureEvent.
                    m_JabberSvcClient.InnerDuplexChannel.Closed += new EventHandler(InnerDuplexChannel_Closed);
                    m_JabberSvcClient.InnerDuplexChannel.Faulted += new EventHandler(InnerDuplexChannel_Faulted);

                    // Each call on this proxy may wait up to 30 minutes before a TimeoutException
                    // is thrown.
                    m_JabberSvcClient.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(30);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Raised once the channel is closed; it stops the keep-alive timer and, unless the channel
        /// ended faulted, raises ChannelFailureEvent.
        /// </summary>
        private void InnerDuplexChannel_Closed(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    this.SysTimer.Enabled = false;

                    // A faulted channel is aborted here without raising the event, because
                    // InnerDuplexChannel_Faulted reports the failure.
                    if (this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Faulted)
                    {
                        this.m_JabberSvcClient.Abort();
                    }
                    else
                    {
                        // The Faulted handler is removed before notifying owners, so one failure
                        // raises ChannelFailureEvent only once.
                        m_JabberSvcClient.InnerDuplexChannel.Faulted -= new EventHandler(InnerDuplexChannel_Faulted);
                                                
                        if (this.ChannelFailureEvent != null)
                        {
                            this.ChannelFailureEvent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// On a fault it stops the timer, aborts the proxy and raises ChannelFailureEvent.
        /// </summary>
        private void InnerDuplexChannel_Faulted(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    this.SysTimer.Enabled = false;

                    // Aborting moves the channel to Closed, which would run
                    // InnerDuplexChannel_Closed; removing that handler first keeps the failure
                    // from being reported twice.
                    m_JabberSvcClient.InnerDuplexChannel.Closed -= new EventHandler(InnerDuplexChannel_Closed);
                    m_JabberSvcClient.Abort();

                    if (this.ChannelFailureEvent != null)
                    {
                        this.ChannelFailureEvent();
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Detaches both handlers and aborts, so tearing down the proxy on purpose does not raise
        /// ChannelFailureEvent.
        /// </summary>
        public void CleanupClientProxy()
        {
            using (Log.VerboseCall())
            {

                try
                {
                    this.SysTimer.Enabled = false;

                    // With no proxy, this throws a NullReferenceException; the catch logs it and
                    // the null check below skips the Abort.
                    m_JabberSvcClient.InnerDuplexChannel.Closed -= new EventHandler(InnerDuplexChannel_Closed);
                    m_JabberSvcClient.InnerDuplexChannel.Faulted -= new EventHandler(InnerDuplexChannel_Faulted);
                    m_JabberSvcClient.Abort();
                }
                catch (Exception ex)
                {
                    Log.Verbose("Aborting after exception: " + ex.Message);
                    if (m_JabberSvcClient != null)
                    {
                        m_JabberSvcClient.Abort();
                    }
                }
            }
        }


        /// <summary>
        /// Runs every minute on a thread-pool thread: an open channel gets a KeepAlive with the
        /// current client id, anything else raises ChannelFailureEvent.
        /// </summary>
        public void sysTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.m_JabberSvcClient != null &&
                    this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                {
                    // Sent only while Opened; a failed call is caught below and logged, and the
                    // event is not raised for it.
                    this.m_JabberSvcClient.KeepAlive(this.m_ClientId);
                }
                else
                {
                    using (Log.VerboseCall())
                    {
                        Log.Verbose("Communication channel is closed, about to recycle...");

                        // The event is raised on every tick while the channel stays down, unless
                        // the timer has been disabled.
                        if (this.ChannelFailureEvent != null)
                        {
                            Log.Verbose("Firing ChannelFailureEvent");
                            this.ChannelFailureEvent();
                        }
                    }
                }
            }
            catch (CommunicationException cex)
            {
                using (Log.VerboseCall())
                {
                    Log.Verbose(cex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                using (Log.VerboseCall())
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Forwards only while the channel is Opened; otherwise the request is dropped without a
        /// log entry, and exceptions are logged but not rethrown.
        /// </summary>
        public void Dial(string num)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.Dial(num);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same guard and error handling as Dial, passing the line id through to the service.
        /// </summary>
        public void Ignore(string lineId)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.Ignore(lineId);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        
        /// <summary>
        /// Same guard and error handling as Dial, passing the line id through to the service.
        /// </summary>
        public void SendToVm(string lineId)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.SendToVm(lineId);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        public void ClientWindowIsUp()
        {
            using (Log.VerboseCall()) 
            {            
            }
        }

        /// <summary>
        /// Logs why nothing was sent when the channel is not open; a non-fault
        /// CommunicationException also rebuilds the proxy.
        /// </summary>
        public void SetOutlookContacts(OutlookContacts outlookContacts)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null && 
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.SetOutlookContacts(outlookContacts);
                    }
                    else
                    {
                        if (m_JabberSvcClient == null)
                        {
                            Log.Verbose("m_JabberSvcClient is null");
                        }
                        else
                        {
                            Log.VerboseFormat("Comm channel state: {0}", m_JabberSvcClient.InnerDuplexChannel.State.ToString());
                        }
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose("CommunicationException: " +  cex.Message);
                    // FaultException derives from CommunicationException and means the service
                    // itself answered with an error, so only other communication errors lead to a
                    // new proxy.
                    FaultException fex = cex as FaultException;
                    if (fex == null)
                    {
                        // unexpected comm error 
                        this.InitClientProxy(); 
                    }
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose("Exception: " + ex.Message);
                }
            }
        }

        public void SetOutlookContact(OutlookContact outlookContact)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // A null contact is logged and skipped before the channel is checked.
                    if (outlookContact == null)
                    {
                        Log.Verbose("No Outlook contact to send...");
                        return;
                    }

                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        // The contact's key, name and entry id are logged before the send so a
                        // failed send can be traced.
                        Log.VerboseFormat("sending OutlookContact {0} {1} with EntryID {2}, to server", 
                            outlookContact.Key, outlookContact.FullName, outlookContact.EntryID);
                        m_JabberSvcClient.SetOutlookContact(outlookContact);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends a contact and its image bytes back for the given call uid; a null contact is
        /// skipped, but null image bytes are passed through unchanged.
        /// </summary>
        public void ContactImageResponse(OutlookContact outlookContact, string callUid, byte[] imageBytes)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (outlookContact == null)
                    {
                        Log.Verbose("No Outlook contact to send...");
                        return;
                    }

                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.ContactImageResponse(outlookContact, callUid, imageBytes);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        public void SendEmailToOutlookContact(string name, string emailAddr)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Nothing is sent when the address is null or empty; the name is not checked.
                    if (string.IsNullOrEmpty(emailAddr))
                    {
                        return;
                    }

                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.SendEmailToOutlookContact(name, emailAddr);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        public void AddContactToOutlook(string name, string num)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Only the number is required; a null or empty name is still forwarded.
                    if (string.IsNullOrEmpty(num))
                    {
                        return;
                    }

                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        m_JabberSvcClient.AddContactToOutlook(name, num);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Needs a non-empty number; email, name and callUid are forwarded as given, and a closed
        /// channel is logged along with its state.
        /// </summary>
        public void OpenContactDetails(string email, string name, string num, string callUid)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (string.IsNullOrEmpty(num))
                    {
                        Log.Verbose("num is null");
                        return;
                    }

                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        Log.Verbose("Calling m_JabberSvcClient.OpenContactDetails");
                        m_JabberSvcClient.OpenContactDetails(email, name, num, callUid);
                    }
                    else if (m_JabberSvcClient == null)
                    {
                        Log.Verbose("m_JabberSvcClient is null");
                    }
                    else
                    {
                        Log.VerboseFormat("Comm channel state: {0}", m_JabberSvcClient.InnerDuplexChannel.State.ToString());
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no open channel or the call throws, so false cannot tell
        /// "not registered" apart from "unreachable".
        /// </summary>
        public bool IsClientInitialized(string clientId)
        {
            using (Log.VerboseCall())
            {
                bool bInitialized = false;
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        // Asks the service about the given id, which need not equal this client's
                        // m_ClientId.
                        bInitialized = m_JabberSvcClient.IsClientInitialized(clientId);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
                return bInitialized;
            }
        }

        /// <summary>
        /// Asks the service to start an Outlook contacts request; the call returns nothing, and it
        /// does nothing unless the channel is Opened.
        /// </summary>
        public void OutlookContactsRequest()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        Log.Verbose("Calling OutlookContactsRequest");
                        m_JabberSvcClient.OutlookContactsRequest();
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Tells the service the named client has finished starting up; it is skipped unless the
        /// channel is Opened.
        /// </summary>
        public void ClientInitialized(string clientName)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    {
                        Log.Verbose("Calling ClientInitialized");
                        m_JabberSvcClient.ClientInitialized(clientName);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reports a deleted Outlook contact; unlike SetOutlookContact, a null contact is not
        /// checked here and is passed to the proxy.
        /// </summary>
        public void NotifyContactDeletion(OutlookContact outlookContact)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (this.m_JabberSvcClient != null &&
                        this.m_JabberSvcClient.InnerDuplexChannel.State == CommunicationState.Opened)
                    { 
                        m_JabberSvcClient.NotifyContactDeletion(outlookContact);
                    }
                }
                catch (CommunicationException cex)
                {
                    Log.Verbose(cex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex.Message);
                }
            }
        }

        #endregion
    }
}
