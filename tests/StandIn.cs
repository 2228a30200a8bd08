using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DALTEREL.Tests
{
    /// <summary>
    /// Starts a process that prints a port's path as its first line (by default the stand-in
    /// display, stubs/display.py) and opens the real LineDisplay on that port.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process mProcess;
        private readonly BlockingCollection<string> mLines = new BlockingCollection<string>();

        public readonly LineDisplay Display = new LineDisplay();

        public StandIn(string arguments = null)
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/display.py");
            mProcess = Process.Start(new ProcessStartInfo("python3", arguments ?? "\"" + script + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Display.PortName = mProcess.StandardOutput.ReadLine();
            new Thread(() =>
            {
                string line;
                while ((line = mProcess.StandardOutput.ReadLine()) != null)
                    mLines.Add(line);
            }) { IsBackground = true }.Start();
            Display.PortOpen = true;
        }

        /// <summary>Waits for the next line that the stand-in prints and returns it.</summary>
        public string NextLine()
        {
            string line;
            return mLines.TryTake(out line, 5000) ? line : "(nothing printed)";
        }

        public void Dispose()
        {
            Display.PortOpen = false;
            // The stand-in ends by itself once the port is closed; a silent port is ended here.
            if (!mProcess.WaitForExit(2000))
                mProcess.Kill();
        }
    }
}
