// Stand-in for the USB HID devices, which these machines lack: the PIDs listed, comma-separated,
// in the environment variable CONNECTED_PIDS count as plugged in, and each keeps the last report
// it received.
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace AimoFX.Devices
{
    /// <summary>
    /// The USB bus that the wrappers talk to.
    /// </summary>
    public static class UsbBus
    {
        /// <summary>
        /// The last report each upper-case PID received.
        /// </summary>
        public static readonly ConcurrentDictionary<string, byte[]> LastReports = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// True when the hex PID is listed in CONNECTED_PIDS, in any case; read at each call.
        /// </summary>
        public static bool IsConnected(string pid)
        {
            string connected = Environment.GetEnvironmentVariable("CONNECTED_PIDS") ?? "";
            return connected.Split(',').Any(p => String.Equals(p.Trim(), pid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Delivers the report to the device; false when it is not connected.
        /// </summary>
        public static bool Send(string pid, byte[] report)
        {
            if (!IsConnected(pid))
                return false;
            LastReports[pid.ToUpper()] = report;
            return true;
        }
    }
}
