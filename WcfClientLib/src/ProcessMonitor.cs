/*
 * Watches WMI for a named Windows process being created or deleted and turns those notifications
 * into this class's own events. Initialize builds two ManagementEventWatcher queries, one for
 * creation and one for deletion. It attaches either the server handlers or the Outlook handlers,
 * depending on whether the process name contains "AlertServer" or "Outlook". The server handlers
 * also keep the ServerDown flag under its own lock. Callbacks from both watchers are serialized
 * through lockObj. Stop and StopWatchingOutlook detach and stop the watchers, and Dispose or the
 * finalizer stops and disposes whatever watchers are still held.
 */
using System;
using System.Management;
using TracerX;

namespace WcfClientLib
{
    public class ProcessMonitor : IDisposable
    {
        // Logging
        private static readonly Logger Log = Logger.GetLogger("ProcessMonitor");
        /// <summary>
        /// Set by Initialize; the handlers search it for "Dialer" to change how server start and
        /// stop are reported.
        /// </summary>
        private string m_ClientId = "";

        /// <summary>
        /// Held by every EventArrived handler, so notifications from the start and stop watchers
        /// are handled one at a time.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Guards only m_bServerDown through the ServerDown property, separate from lockObj.
        /// </summary>
        private object srvStateLock = new object();

        // Events
        private ProcessStartEventHandler m_ProcessStart;
        /// <summary>
        /// Backing delegates for the four public events, updated without locks by the custom
        /// add/remove accessors below.
        /// </summary>
        private ProcessTerminationEventHandler m_ProcessTermination;
        private OutlookProcessStartEventHandler m_OutlookProcessStart;
        private OutlookProcessTerminationEventHandler m_OutlookProcessTermination;

        // Used to record if the server had been brought down since we 
        // were last in touch with it
        private bool m_bServerDown = true;

        /// <summary>
        /// Null until Initialize creates them, and null again after Stop or StopWatchingOutlook.
        /// </summary>
        private ManagementEventWatcher startWatch;
        private ManagementEventWatcher stopWatch;

        /// <summary>
        /// Each accessor reads the current delegate, builds a new combined or reduced delegate, and
        /// publishes it with CompareExchange. If another thread replaced the field in between, it
        /// retries with the newer value, so no concurrent subscription is lost.
        /// </summary>
        public event ProcessStartEventHandler ProcessStartEvent
        {
            add
            {
                // Important!  Make this multicast delegate thread safe.
                ProcessStartEventHandler eventHandlerCopy = m_ProcessStart;
                ProcessStartEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    ProcessStartEventHandler newEventHandler = (ProcessStartEventHandler)Delegate.Combine(prev, value);
                    // CompareExchange returns the field's value from before the call. If it equals
                    // prev, the swap happened and the loop ends. Otherwise that newer value
                    // becomes the next prev.
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_ProcessStart, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
            remove
            {
                // Important!  Make this multicast delegate thread safe.
                ProcessStartEventHandler eventHandlerCopy = m_ProcessStart;
                ProcessStartEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    // Delegate.Remove returns null once the last handler is removed, which the
                    // handlers treat as "no subscribers".
                    ProcessStartEventHandler newEventHandler = (ProcessStartEventHandler)Delegate.Remove(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_ProcessStart, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ProcessStartEvent, applied to m_ProcessTermination.
        /// </summary>
        public event ProcessTerminationEventHandler ProcessTerminationEvent
        {
            add
            {
                // Important!  Make this multicast delegate thread safe.
                ProcessTerminationEventHandler eventHandlerCopy = m_ProcessTermination;
                ProcessTerminationEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    ProcessTerminationEventHandler newEventHandler = (ProcessTerminationEventHandler)Delegate.Combine(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_ProcessTermination, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
            remove
            {
                // Important!  Make this multicast delegate thread safe.
                ProcessTerminationEventHandler eventHandlerCopy = m_ProcessTermination;
                ProcessTerminationEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    ProcessTerminationEventHandler newEventHandler = (ProcessTerminationEventHandler)Delegate.Remove(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_ProcessTermination, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to m_OutlookProcessStart.
        /// </summary>
        public event OutlookProcessStartEventHandler OutlookProcessStartEvent
        {
            add
            {
                // Important!  Make this multicast delegate thread safe.
                OutlookProcessStartEventHandler eventHandlerCopy = m_OutlookProcessStart;
                OutlookProcessStartEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    OutlookProcessStartEventHandler newEventHandler = (OutlookProcessStartEventHandler)Delegate.Combine(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_OutlookProcessStart, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
            remove
            {
                // Important!  Make this multicast delegate thread safe.
                OutlookProcessStartEventHandler eventHandlerCopy = m_OutlookProcessStart;
                OutlookProcessStartEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    OutlookProcessStartEventHandler newEventHandler = (OutlookProcessStartEventHandler)Delegate.Remove(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_OutlookProcessStart, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to m_OutlookProcessTermination.
        /// </summary>
        public event OutlookProcessTerminationEventHandler OutlookProcessTerminationEvent
        {
            add
            {
                // Important!  Make this multicast delegate thread safe.
                OutlookProcessTerminationEventHandler eventHandlerCopy = m_OutlookProcessTermination;
                OutlookProcessTerminationEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    OutlookProcessTerminationEventHandler newEventHandler = (OutlookProcessTerminationEventHandler)Delegate.Combine(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_OutlookProcessTermination, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
            remove
            {
                // Important!  Make this multicast delegate thread safe.
                OutlookProcessTerminationEventHandler eventHandlerCopy = m_OutlookProcessTermination;
                OutlookProcessTerminationEventHandler prev;
                do
                {
                    prev = eventHandlerCopy;
                    OutlookProcessTerminationEventHandler newEventHandler = (OutlookProcessTerminationEventHandler)Delegate.Remove(prev, value);
                    eventHandlerCopy = System.Threading.Interlocked.CompareExchange(ref m_OutlookProcessTermination, newEventHandler, prev);
                } while (eventHandlerCopy != prev);
            }
        }

        /// <summary>
        /// Exposes the creation watcher; this is null before Initialize or after a stop.
        /// </summary>
        public ManagementEventWatcher StartWatch
        {
            get { return startWatch; }
        }

        public ManagementEventWatcher StopWatch
        {
            get { return stopWatch; }
        }

        public ProcessMonitor() { }

        /// <summary>
        /// Escapes a value for a single-quoted WQL string literal. Backslashes are doubled first,
        /// so the backslash added before each quote is not doubled again; for example, a'b becomes
        /// a\'b. A null value is returned unchanged.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Must be called before any event can fire. Calling it again replaces the watcher
        /// references without stopping the earlier watchers.
        /// </summary>
        public void Initialize(string ProcessName, string clientId)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stored before any watcher starts, so the handlers see it from the first
                    // notification.
                    m_ClientId = clientId;
                    // The local machine's root\CIMV2 namespace, where Win32_Process lives.
                    string WmiPathTargetInstance = @"\\.\root\CIMV2";
                    // Create our event filter.

                    // this is the tick rate, but be aware that the normal performance statistics refresh rate is 1 second 
                    // so setting it lower than that won't do anything, and setting it higher will increase the delay. 

                    string WqlEventStart =
                            "SELECT * FROM __InstanceCreationEvent WITHIN " +
                                                                " 2" +
                            " WHERE TargetInstance ISA 'Win32_Process' AND " +
                            "TargetInstance.Name = '" + EscapeWql(ProcessName) + "'";

                    // Set up the event query
                    WqlEventQuery startEventQuery = new WqlEventQuery();
                    // WITHIN 2 makes WMI poll for new processes every 2 seconds, so a start can be
                    // reported up to about that late.
                    startEventQuery.QueryString = WqlEventStart;

                    // Set up the management scope
                    ManagementPath managementPath = new ManagementPath(WmiPathTargetInstance);
                    ConnectionOptions connectionOptions = new ConnectionOptions();
                    ManagementScope managementScope = new ManagementScope(managementPath, connectionOptions);
                    // Any connection failure throws here and lands in the catches below, which
                    // only log it; no watcher has been created at that point.
                    managementScope.Connect();

                    // Set up the event watcher
                    startWatch = new ManagementEventWatcher(managementScope, startEventQuery);
                    // The name decides which handler pair is used; the match is case-sensitive. A
                    // name containing neither "AlertServer" nor "Outlook" still gets started
                    // watchers, but no handler is attached. A null name yields an empty Name in
                    // the query, then throws here and is caught, leaving startWatch created but
                    // not started.
                    if (ProcessName.IndexOf("AlertServer") != -1)
                    {
                        startWatch.EventArrived += new EventArrivedEventHandler(startWatch_EventArrived);
                    }
                    else if (ProcessName.IndexOf("Outlook") != -1)
                    {
                        startWatch.EventArrived += new EventArrivedEventHandler(startWatchOutlook_EventArrived);
                    }
                    // Start begins the asynchronous subscription; EventArrived then runs on a WMI
                    // callback thread, not the caller's.
                    startWatch.Start();

                    // Set the event filter
                    string WqlEventStop =
                        "SELECT TargetInstance " +
                        " FROM __InstanceDeletionEvent " +
                        "WITHIN " +
                                                        " 5 " +
                        " WHERE TargetInstance ISA 'Win32_Process' "
                        + "   AND TargetInstance.Name = '" + EscapeWql(ProcessName) + "'";

                    // Deletions are polled every 5 seconds. This watcher is built from the path
                    // string rather than the connected scope used above.
                    stopWatch = new ManagementEventWatcher(WmiPathTargetInstance, WqlEventStop);

                    // Set up the event watcher
                    if (ProcessName.IndexOf("AlertServer") != -1)
                    {
                        stopWatch.EventArrived += new EventArrivedEventHandler(stopWatch_EventArrived);
                    }
                    else if (ProcessName.IndexOf("Outlook") != -1)
                    {
                        stopWatch.EventArrived += new EventArrivedEventHandler(stopWatchOutlook_EventArrived);
                    }
                    // If this throws, the catch logs it, but startWatch stays running.
                    stopWatch.Start();

                }
                catch (ManagementException mgEx)
                {
                    // Failures are logged only; the caller is not told that monitoring did not
                    // start.
                    Log.Verbose(mgEx);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex);
                }

            }
        }

        /// <summary>
        /// Detaches the server handlers and stops both watchers. Each watcher has its own try, so a
        /// failure on one still lets the other stop. Nulling the fields makes a second call do
        /// nothing and keeps Dispose from touching them.
        /// </summary>
        public void Stop()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (startWatch != null)
                    {
                        startWatch.EventArrived -= new EventArrivedEventHandler(startWatch_EventArrived);
                        startWatch.Stop();
                        startWatch = null;
                    }
                }
                catch (Exception cex)
                {
                    Log.Verbose(cex);
                }
                try
                {
                    if (stopWatch != null)
                    {
                        stopWatch.EventArrived -= new EventArrivedEventHandler(stopWatch_EventArrived);
                        stopWatch.Stop();
                        stopWatch = null;
                    }
                }
                catch (Exception cex)
                {
                    Log.Verbose(cex);
                }
            }
        }

        /// <summary>
        /// Counterpart of Stop for the Outlook handler pair, with the same per-watcher isolation
        /// and nulling.
        /// </summary>
        public void StopWatchingOutlook()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (startWatch != null)
                    {
                        startWatch.EventArrived -= new EventArrivedEventHandler(startWatchOutlook_EventArrived);
                        startWatch.Stop();
                        startWatch = null;
                    }
                }
                catch (Exception cex)
                {
                    Log.Verbose(cex);
                }
                try
                {
                    if (stopWatch != null)
                    {
                        stopWatch.EventArrived -= new EventArrivedEventHandler(stopWatchOutlook_EventArrived);
                        stopWatch.Stop();
                        stopWatch = null;
                    }
                }
                catch (Exception cex)
                {
                    Log.Verbose(cex);
                }
            }
        }

        /// <summary>
        /// Runs when the watched server process disappears. ServerDown is set first, so subscribers
        /// already see the new state.
        /// </summary>
        public void stopWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                lock (lockObj)
                {
                    try
                    {
                        ServerDown = true;

                        // trigger the eventhandler
                        ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
                        // TargetInstance is the deleted Win32_Process object embedded in the
                        // event; its Name is read only for logging here.
                        string pName = targetInstance.Properties["Name"].Value.ToString();

                        Log.VerboseFormat("Process stopped: {0}", pName);
                        // For a client id containing "Dialer", both watchers are stopped before
                        // subscribers are notified, followed by a 500 ms pause. Stop can run here
                        // because this thread already holds lockObj and Stop does not take it.
                        if (m_ClientId.IndexOf("Dialer") != -1)
                        {
                            Stop();
                            System.Threading.Thread.Sleep(500);
                        }
                        if (m_ProcessTermination != null)
                        {
                            // Called while lockObj is held, so a subscriber runs before any other
                            // watcher notification is processed.
                            m_ProcessTermination();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Verbose(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the watched server process appears and marks the server as up.
        /// </summary>
        public void startWatch_EventArrived(object sender, EventArrivedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                lock (lockObj)
                {
                    try
                    {
                        ServerDown = false;
                        // trigger the eventhandler
                        ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
                        string pName = targetInstance.Properties["Name"].Value.ToString();
                        // The flag is updated for every client, but a "Dialer" client returns here
                        // without logging or raising ProcessStartEvent.
                        if (m_ClientId.IndexOf("Dialer") != -1) return;

                        Log.VerboseFormat("Process started: {0}", pName);
                        if (m_ProcessStart != null)
                        {
                            // Subscribers receive two true arguments on every start notification.
                            m_ProcessStart(true, true);
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Verbose(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Outlook start notification; it only logs the name and raises OutlookProcessStartEvent,
        /// and leaves ServerDown alone.
        /// </summary>
        public void startWatchOutlook_EventArrived(object sender, EventArrivedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                lock (lockObj)
                {
                    try
                    {
                        // trigger the eventhandler
                        ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
                        string pName = targetInstance.Properties["Name"].Value.ToString();

                        Log.VerboseFormat("Process started: {0}", pName);
                        if (m_OutlookProcessStart != null)
                        {
                            m_OutlookProcessStart();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Verbose(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Outlook stop notification; it raises OutlookProcessTerminationEvent, and ServerDown is
        /// not changed.
        /// </summary>
        public void stopWatchOutlook_EventArrived(object sender, EventArrivedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                lock (lockObj)
                {
                    try
                    {
                        // trigger the eventhandler
                        ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
                        string pName = targetInstance.Properties["Name"].Value.ToString();

                        Log.VerboseFormat("Process stopped: {0}", pName);
                        Log.Verbose("Firing ProcessTerminationEvent");
                        if (m_OutlookProcessTermination != null)
                        {
                            m_OutlookProcessTermination();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Verbose(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern: it releases the watchers, then suppresses the finalizer so
        /// Dispose(false) does not run again later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // if the object has not been disposed, Finalize eventually calls Dispose(false)
        protected virtual void Dispose(bool disposing)
        {
            // Both watchers are stopped and disposed whether called from Dispose or the finalizer.
            // Any exception, including one from the first watcher, skips the rest and is
            // swallowed.
            try
            {
                if (startWatch != null)
                {
                    startWatch.Stop();
                    startWatch.Dispose();
                }
                if (stopWatch != null)
                {
                    stopWatch.Stop();
                    stopWatch.Dispose();
                }
            }
            catch
            {
                // getting an exception means this isn't necessary
            }
        }

        /// <summary>
        /// Reached only when Dispose was never called; it still stops any watchers that remain.
        /// </summary>
        ~ProcessMonitor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Starts as true, so the server counts as down until a creation event for it arrives.
        /// </summary>
        public bool ServerDown
        {
            get
            {
                bool lockWasTaken = false;
                bool bServerDown;

                try
                {
                    // The ref overload reports whether the lock was actually acquired, so the
                    // finally block releases it only in that case.
                    System.Threading.Monitor.Enter(srvStateLock, ref lockWasTaken);
                    bServerDown = this.m_bServerDown;
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        System.Threading.Monitor.Exit(srvStateLock);
                    }
                }

                return bServerDown;


            }
            set
            {
                bool lockWasTaken = false;

                try
                {
                    // Same guarded enter and exit as the getter; the handlers write the flag while
                    // holding lockObj, and readers take only srvStateLock.
                    System.Threading.Monitor.Enter(srvStateLock, ref lockWasTaken);
                    this.m_bServerDown = value;
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        System.Threading.Monitor.Exit(srvStateLock);
                    }
                }

            }

        }
    }
}
