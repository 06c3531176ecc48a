// Stand-in for WMI process events (System.Management), which are a Windows service: Mono's own
// System.Management throws NotImplementedException. It holds only the members ProcessMonitor
// calls, and really watches: it polls the running processes at the WITHIN interval of the WQL
// query and raises EventArrived when a process of the queried name starts or ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            Path = path;
        }

        public ManagementPath Path { get; private set; }

        /// <summary>The processes of this machine need no connection.</summary>
        public void Connect()
        {
        }
    }

    public class WqlEventQuery
    {
        public string QueryString { get; set; }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementBaseObject
    {
        public ManagementBaseObject(string name, object value)
        {
            Properties = new Dictionary<string, PropertyData> { { name, new PropertyData { Value = value } } };
        }

        public Dictionary<string, PropertyData> Properties { get; private set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        /// <summary>
        /// Unlike WMI, which takes any valid WQL event query, this stub accepts only a creation or
        /// deletion event with a WITHIN interval and a TargetInstance.Name equality. Anything else
        /// throws ManagementException in Start.
        /// </summary>
        private static readonly Regex EventClass = new Regex(@"FROM\s+(__Instance(?:Creation|Deletion)Event)", RegexOptions.IgnoreCase);
        private static readonly Regex Within = new Regex(@"WITHIN\s+(\d+(?:\.\d+)?)", RegexOptions.IgnoreCase);
        private static readonly Regex TargetName = new Regex(@"TargetInstance\.Name\s*=\s*'((?:\\.|[^'\\])*)'", RegexOptions.IgnoreCase);

        private readonly string _query;
        private readonly object _lock = new object();
        private Timer _timer;
        private HashSet<int> _running;
        private bool _creation;
        private string _name;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            _query = query.QueryString;
        }

        public ManagementEventWatcher(string scope, string query)
        {
            _query = query;
        }

        public void Start()
        {
            Match eventClass = EventClass.Match(_query), within = Within.Match(_query), name = TargetName.Match(_query);
            if (!eventClass.Success || !within.Success || !name.Success)
                throw new ManagementException("Unsupported query: " + _query);
            _creation = eventClass.Groups[1].Value.IndexOf("Creation", StringComparison.OrdinalIgnoreCase) >= 0;
            _name = Regex.Replace(name.Groups[1].Value, @"\\(.)", "$1");
            var interval = TimeSpan.FromSeconds(double.Parse(within.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
            lock (_lock)
            {
                _running = RunningIds();
                _timer = new Timer(Poll, null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer != null)
                    _timer.Dispose();
                _timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private HashSet<int> RunningIds()
        {
            var ids = new HashSet<int>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(process.ProcessName + ".exe", _name, StringComparison.OrdinalIgnoreCase))
                        ids.Add(process.Id);
                }
                catch (InvalidOperationException)
                {
                    // ended while the list was read
                }
                process.Dispose();
            }
            return ids;
        }

        private void Poll(object state)
        {
            List<int> changed;
            lock (_lock)
            {
                if (_timer == null)
                    return;
                HashSet<int> now = RunningIds();
                changed = (_creation ? now.Except(_running) : _running.Except(now)).ToList();
                _running = now;
            }
            // One event a process, as WMI raises them.
            foreach (int id in changed)
            {
                // TargetInstance holds only Name, and it is the queried name. Real WMI gives the
                // whole instance with all its properties.
                EventArrivedEventHandler handler = EventArrived;
                if (handler != null)
                    handler(this, new EventArrivedEventArgs(new ManagementBaseObject("TargetInstance", new ManagementBaseObject("Name", _name))));
            }
        }
    }
}
