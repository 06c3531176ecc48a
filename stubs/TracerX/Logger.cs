// Stand-in for the TracerX logging library (TracerX.Logger), which no package registry serves.
// It holds only the members this project calls and writes each line, with the time, the thread,
// the logger's name and the text, to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Threading;

namespace TracerX
{
    public class Logger
    {
        private readonly string _name;

        private Logger(string name)
        {
            _name = name;
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        /// <summary>Logs entering the calling method now and leaving it when disposed.</summary>
        public IDisposable VerboseCall()
        {
            var method = new StackFrame(1).GetMethod();
            string caller = method == null ? "?" : method.DeclaringType.Name + "." + method.Name;
            Verbose("=> " + caller);
            return new CallScope(this, caller);
        }

        public void Verbose(object message)
        {
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} [{1}] {2}: {3}",
                DateTime.Now, Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString(), _name, message));
        }

        public void VerboseFormat(string format, params object[] args)
        {
            Verbose(string.Format(format, args));
        }

        private sealed class CallScope : IDisposable
        {
            private readonly Logger _logger;
            private readonly string _caller;

            public CallScope(Logger logger, string caller)
            {
                _logger = logger;
                _caller = caller;
            }

            public void Dispose()
            {
                _logger.Verbose("<= " + _caller);
            }
        }
    }
}
