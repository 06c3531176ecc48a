/*
 * Receives raw server messages on a queue and processes them on one background worker. Call lists
 * become updates to a shared CallCollection, and connection replies become ConnStatus events.
 * Producers call EnqueueMessage, which pulses QLock; the worker started by
 * CreateMessageHandingThread waits on that lock, dequeues one message at a time and hands it to
 * ParseJabberResponse. Event handlers therefore run synchronously on the worker thread, not on the
 * thread that enqueued the message. KillMessageHandlingThread must follow
 * CreateMessageHandingThread, since it uses the worker that method creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.ComponentModel;
using Microsoft.Win32;
using TracerX;

namespace Controller {
    public delegate void CallStatusUpdateEventHandler(CallCollection calls);
    public delegate void ConnectionStatusEventHandler( ConnStatus connStatus );
	public delegate void MakeClientVisibleEventHandler(bool bVisible);

    /// <summary>Handles messages sent from the server.</summary>
	public class Controller {
		public event ConnectionStatusEventHandler ConnectionStatusEvent;
		public event CallStatusUpdateEventHandler CallStatusUpdateEvent;
		public event MakeClientVisibleEventHandler MakeClientVisibleEvent;
        private CallCollection m_CallCollection = new CallCollection();
        private object loginLock = new object();
        private bool m_LogginInProgres = false;
        /// <summary>
        /// 10 is only the initial capacity; the queue grows as needed and has no upper bound.
        /// </summary>
        Queue<string> messageQueue = new Queue<string>(10);
        /// <summary>
        /// Guards messageQueue and is also the monitor the worker waits on, so producers must pulse
        /// it while holding it, as EnqueueMessage does.
        /// </summary>
        private readonly object QLock = new object();
        public CallCollection CallCollection
        {
            get { return m_CallCollection; }
           
        }

        public bool IsLogginInProgress
        {
            // The lock makes each read or write of the flag atomic across threads;
            // ParseJabberResponse clears it whenever a connectionStatus reply arrives.
            get { lock (loginLock) { return this.m_LogginInProgres; } }
            set { lock (loginLock) { this.m_LogginInProgres = value; } }

        }

        public Queue<string> MessageQueue
        {
            // The queue is returned without QLock, and an item added through it directly does not
            // pulse the worker; EnqueueMessage does both.
            get { return this.messageQueue; }

        }

        public int attemptCounter { get; set; }

        public void EnqueueMessage(string data)
        {
            lock (QLock)
            {
                MessageQueue.Enqueue(data);
                // Pulse wakes at most one waiting thread and is lost if none is waiting, which is
                // why the worker checks the queue count before it waits.
                Monitor.Pulse(QLock);
            }
        }
       

        private static readonly Logger Log = Logger.GetLogger("Controller");

        //Create a worker thread 
        public void CreateMessageHandingThread()
        {
            using (Log.VerboseCall())
            {
                // Each call builds a new worker and overwrites the field, so only the most recent
                // worker can be cancelled by KillMessageHandlingThread.
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(bwDoWork);
                backgroundWorker.RunWorkerAsync();
            }
        }
        BackgroundWorker backgroundWorker;

        // Kill message handling thread
        public void KillMessageHandlingThread()
        {
            // Sets the flag, then wakes a worker blocked in Monitor.Wait so that it sees it.
            backgroundWorker.CancelAsync();
            lock (QLock)
            {
                Monitor.Pulse(QLock);
            }
        }

        // Implement the function executed during DoWork
        void bwDoWork(object sender, DoWorkEventArgs e)
        {
            using (Log.VerboseCall())
            {
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    // Names the thread for log output unless it already has a name.
                    Thread.CurrentThread.Name = "Srv Response Processing";                   
                }
                // Returns at once if cancellation was requested before the worker began.
                if (backgroundWorker.CancellationPending)
                {
                    Log.Verbose("Canceling by user");
                    e.Cancel = true;
                    return;
                }            
                string data = "";
                while (true)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        Log.Verbose("Canceling by user");
                        e.Cancel = true;
                        return;
                    }
                    lock (QLock)
                    {
                        // The loop rather than a single check guards against waking with an empty
                        // queue. A cancel ends the wait, and the check at the top of the loop then
                        // ends the worker.
                        while (MessageQueue.Count == 0 && !backgroundWorker.CancellationPending)
                        {
                            Monitor.Wait(QLock);
                        }
                        if (MessageQueue.Count == 0) continue;
                        // If messages are still queued when cancel is requested, one more is
                        // dequeued and parsed before the top check stops the worker; the rest stay
                        // in the queue.
                        data = MessageQueue.Dequeue();
                        Log.Verbose("============= DEQUEUED MESSAGE: " + data);
                    }
                    // Parsing runs outside the lock so producers can keep enqueuing during a slow
                    // parse or a long event handler.
                    ParseJabberResponse(data);
                }
            }
        }

        // Parse response from Jabber server
        public void ParseJabberResponse(string xmlString)
        {
            using (Log.VerboseCall())
            {
                // Empty messages are dropped without logging.
                if (xmlString != "")
                {
                    Log.Verbose("XmlString: " + xmlString);
                    // Without RegexOptions.Singleline the dot does not cross newlines, so these
                    // patterns find an element only when its opening and closing tags are on one
                    // line.
                    Regex regexCallsList = new Regex("<currentCalls.*?</currentCalls>",
                                               RegexOptions.IgnoreCase);
                    Match matchCallsList = regexCallsList.Match(xmlString);

                    Regex regexConnectionStatus = new Regex("<connectionStatus.*?</connectionStatus>",
                                               RegexOptions.IgnoreCase);
                    Match matchConnectionStatus = regexConnectionStatus.Match(xmlString);

                    Regex regexSwitchboard = new Regex("lorvitec.users.info.getSoftwareVersion", RegexOptions.IgnoreCase);
                    Match matchSwitchBoard = regexSwitchboard.Match(xmlString);
                    // The branches are exclusive and ordered: a message holding both currentCalls
                    // and connectionStatus is treated only as a call list.
                    if (matchCallsList.Success)
                    {
                        try
                        {
                            // The whole message, not just the matched span, is deserialized, so
                            // its root element must be currentCalls; otherwise MessageSerializer
                            // logs the failure and returns null.
                            CurrentCalls currentCalls = MessageSerializer.DeserializeObject<CurrentCalls>(xmlString);

                            // This only merges; calls the server stopped reporting stay in the
                            // collection until RemoveNonExistantCalls is given a fresh list.
                            m_CallCollection.AddOrUpdateCalls(currentCalls.CallList);

                            // Handlers receive the live collection, not a copy; its CallList
                            // property gives them a locked snapshot to iterate.
                            if (CallStatusUpdateEvent != null)
                                this.CallStatusUpdateEvent(m_CallCollection);

                        }

                        catch (Exception ex)
                        {

                            // Any failure while deserializing, merging or in an event handler is
                            // logged and the message is dropped; the worker keeps running.
                            Log.Verbose(ex.Message);

                        }
                    }
                    // Possibility: does a connection exist?
                    else if (matchConnectionStatus.Success)
                    {
                        Log.Verbose("Connection status match, Continue authentication...");
                        // Reads the message attribute of the connectionStatus element in the
                        // matched span; a missing attribute yields an empty string, which falls to
                        // the default case.
                        string Error = parseIncomingXml(matchConnectionStatus.Value, "message", "connectionStatus");
                        // Cleared for every connectionStatus reply, success or failure, before any
                        // handler runs.
                        IsLogginInProgress = false;
                        // Case labels match exact, case-sensitive text, so a differently cased
                        // value is reported through default as tConnRequestFailed.
                        switch (Error)
                        {
                            // Both server errors reach handlers as a bad password.
                            case "not-authorized":
                            case "malformed-request":
                            {
                                ConnStatus connStatus = new ConnStatus()
                                {
                                    ConnectionStatus = ConnectionStatus.Disconnected,
                                    JError = JabberError.tUnableToConnect,
                                    JErrorReason = JabberErrorReason.tBadPassword
                                };
                                if (ConnectionStatusEvent != null)
                                    ConnectionStatusEvent(connStatus);

                                break;
                                
                            }
                            case "Bad Host":
                            {
                                ConnStatus connStatus = new ConnStatus()
                                {
                                    ConnectionStatus = ConnectionStatus.Disconnected,
                                    JError = JabberError.tUnableToConnect,
                                    JErrorReason = JabberErrorReason.tBadHost

                                };
                                if (ConnectionStatusEvent != null)
                                    ConnectionStatusEvent(connStatus);
                                break;
                            }
                            // tConnectionAborted with reason tNone marks a dropped link rather
                            // than a failed login.
                            case "An established connection was aborted":
                            {
                                ConnStatus connStatus = new ConnStatus()
                                    {
                                        ConnectionStatus = ConnectionStatus.Disconnected,
                                        JError = JabberError.tConnectionAborted,
                                        JErrorReason = JabberErrorReason.tNone
                                    };
                                if (ConnectionStatusEvent != null)
                                    ConnectionStatusEvent(connStatus);
                                break;
                            }
                            case "connected":
                            {
							ConnStatus connStatus = new ConnStatus()
                            {
                                ConnectionStatus = ConnectionStatus.Connected,
                                JError = JabberError.tNone,
                                JErrorReason = JabberErrorReason.tNone
                            };
                            if (ConnectionStatusEvent != null)
                                ConnectionStatusEvent(connStatus);
                            break;
                            }
                            // Any other text, including an empty attribute, is reported as a
                            // failed connection request.
                            default:
                            {

                                ConnStatus connStatus = new ConnStatus()
                                {
                                    ConnectionStatus = ConnectionStatus.Disconnected,
                                    JError = JabberError.tUnableToConnect,
                                    JErrorReason = JabberErrorReason.tConnRequestFailed
                                };
                                if (ConnectionStatusEvent != null)
                                    ConnectionStatusEvent(connStatus);

                                break;
                            }
                        }
                    }
                    else if (!matchSwitchBoard.Success)
                    {
                        try
                        {
                            Log.Verbose("Creating new Switchboard");
                        }
                        catch (Exception ex)
                        {

                            Log.Verbose(ex.Message);

                        }
                    }                    
				}
			}
		}

        // Parse incoming xml
        public string parseIncomingXml(string xmlString, string attributeName, string rootNode)
        {
            // Each loop pass overwrites result, so the attribute comes from the last element named
            // rootNode; with no such element or no such attribute the result is empty.
            string result = "";
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities are not fetched while the text is
            // loaded.
            doc.XmlResolver = null;
            // Malformed XML makes LoadXml throw XmlException, which this method does not catch.
            doc.LoadXml(xmlString);
            XmlNodeList nodes = doc.GetElementsByTagName(rootNode);
            foreach (XmlElement element in nodes)
            {
                result = element.GetAttribute(attributeName);
            }
            return result;
        }


		/// <summary>When we lose a connection we need a flag to make the client window visible so the user knows something is wrong.</summary>
		/// <param name="bVisible">True if the client should make itself visible.</param>
		public void MakeClientVisible( bool bVisible ) {
			// Raises the event synchronously on the caller's thread; with no subscriber the call
			// does nothing.
			if( MakeClientVisibleEvent != null )
				this.MakeClientVisibleEvent(bVisible);
		}
    }
}
