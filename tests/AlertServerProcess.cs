using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share the AlertServer's port and the registry: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>The AlertServer stand-in, started from its folder, with its input and output at hand.</summary>
    public sealed class AlertServerProcess : IDisposable
    {
        /// <summary>
        /// Four folders up from the test binaries.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public AlertServerProcess()
        {
            string folder = Path.Combine(Root, "WcfClientLib", "bin", "Debug", "net48");
            _process = Process.Start(new ProcessStartInfo(Path.Combine(folder, "AlertServer.exe"))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // A null line marks the end of the output and is not queued.
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            // The constructor returns only once the server is listening; otherwise it throws
            // TimeoutException.
            WaitForLine("listening");
        }

        public void Type(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        /// <summary>The next line printed that holds the text.</summary>
        public string WaitForLine(string text)
        {
            string line;
            // The 15 seconds apply to each line, not in total. Lines without the text are taken
            // and lost to later waits.
            while (_lines.TryTake(out line, 15000))
                if (line.Contains(text))
                    return line;
            throw new TimeoutException("The AlertServer did not print " + text);
        }

        public void Dispose()
        {
            // The server is killed rather than asked to stop.
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }

        public static bool Wait(Func<bool> condition)
        {
            // 150 tries of 100 ms give about 15 seconds. The condition is checked once more after
            // the last sleep.
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }
}
