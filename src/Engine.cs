/*
 * Keeps every piece of shared state in static fields: the frame size, the device collection, a
 * dictionary of devices keyed by upper-case hex product id, and the current Rendering. InitEngine
 * sets up logging, the frame size and the device collection, and InitDevices and UpdateDevices
 * throw until it has run. InitDevices or UpdateDevices then fill the dictionary, initialise the
 * chosen devices and replace the Rendering, whose per-device threads take the frames passed to
 * Render. The other methods look devices up by pid string to return LED positions, bounding boxes,
 * types or raw bytes, or to render one frame for a single device on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AimoFX.Devices;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace AimoFX
{
    /// <summary>
    /// Choices for the static EProjectionType field, whose default is MiddlePoint.
    /// </summary>
    public enum EProjectionType
    {
        MiddlePoint,
        Linear,
        Square,
        Tent,
        Gauss
    }

    public class Engine
    {
        /// <summary>
        /// Built by InitEngine. InitDevices fills the dictionary from AllDevices and, when no pids
        /// are given, initialises ConnectedDevices.
        /// </summary>
        public static Devices.Devices  Devs;
        /// <summary>
        /// PaintProjectors uses it for the border, the bounds methods use it as starting values,
        /// and the byte overload of Render uses it for the pixel count.
        /// </summary>
        public static Size FrameSize;
        /// <summary>
        /// Milliseconds, cast to int before sleeping, so 33.3 gives 33 ms after a single-device
        /// render and 33 - 5 = 28 ms between polls of a Rendering thread.
        /// </summary>
        public static float MsFrameTime = 33.3f;
        /// <summary>
        /// Keys are upper-case. Int pids are formatted with "X4" before lookup, so 255 becomes
        /// "00FF", and string pids are upper-cased.
        /// </summary>
        private static Dictionary<string, Device> devicePidDictionary;
        public static EProjectionType EProjectionType = EProjectionType.MiddlePoint;

        /// <summary>
        /// Stays null until InitDevices or UpdateDevices creates it, and Render needs it. Each of
        /// those calls stops the previous instance before replacing it.
        /// </summary>
        private static Rendering rendering;
        /// <summary>
        /// File version of the file the executing assembly was loaded from. InitEngine logs it at
        /// INFO level.
        /// </summary>
        public static string VERSION
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }
        #region init
        /// <summary>
        /// Logging is chosen only by the first call that finds the Logger uninitialised: INFO when
        /// useLogging is true, otherwise NOTHING. Later calls keep the existing level.
        /// </summary>
        public static void InitEngine(int frameWidth, int frameHeight, bool useLogging = false)
        {
            Console.WriteLine($"InitEngine({frameWidth}, {frameHeight})");
            if (!Logger.Initialized)
            {
                if (useLogging)
                {
                    Logger.Init("Aimo_log.txt", Logger.Level.INFO);
                }
                else
                {
                    Logger.Init("Aimo_log.txt", Logger.Level.NOTHING);
                }
            }

            Logger.Write(Logger.Level.DEBUG, "InitEngine({0}, {1})", frameWidth, frameHeight);
            // Only 0 by 0 selects the 192 by 108 default. A call such as (0, 50) gives a frame of
            // 0 by 50.
            if (frameWidth == 0 && frameHeight == 0)
            {
                //frame size if both parameters =0
                InitEngine(new Size(192, 108)); 
            }
            else
            {
                InitEngine(new Size(frameWidth, frameHeight));
            }


        }

        /// <summary>
        /// Calling this again replaces Devs and the dictionary with new, empty ones, so InitDevices
        /// must run again before any pid lookup succeeds. engineInitialized is set last and is
        /// never cleared.
        /// </summary>
        public static void InitEngine(Size frameSize, bool useLogging = false)
        {
            Console.WriteLine("Engine.Init()");
            if (!Logger.Initialized)
            {
                if (useLogging)
                {
                    Logger.Init("Aimo_log.txt", Logger.Level.INFO);
                }
                else
                {
                    Logger.Init("Aimo_log.txt", Logger.Level.NOTHING);
                }
            }

            Logger.Write(Logger.Level.INFO, VERSION);
            Logger.Write(Logger.Level.DEBUG, "InitEngine({0})", frameSize);
            FrameSize = frameSize;
            Devs = new Devices.Devices();
            devicePidDictionary = new Dictionary<string, Device>();
            engineInitialized=true;
        }

        /// <summary>
        /// Only connected devices that report Initialized are reset. The others are skipped.
        /// </summary>
        public static void ResetDevices()
        {
            Logger.Write(Logger.Level.DEBUG, "ResetDevices()");
            foreach (var d in Devs.ConnectedDevices)
            {
                if (d.Initialized)
                    d.Reset();
            }
        }

        /// <summary>
        /// Calls Wrapper.Init on every device in the dictionary, not only the connected or usable
        /// ones, so each of them needs a wrapper from CreateWrapper first.
        /// </summary>
        public static void ReInitDevices()
        {
            foreach (KeyValuePair<string, Device> item in devicePidDictionary)
            {
                item.Value.Wrapper.Init();
            }
        }

        /// <summary>
        /// Writes a text map of the frame to filename, two characters per cell: "# " on a one-cell
        /// border, "X " where an initialised, usable device has a positioned point, and blanks
        /// elsewhere. A 192 by 108 frame gives 110 rows of 194 cells.
        /// </summary>
        public static void PaintProjectors(string filename)
        {
            // Empties the file first, because the writer below opens it in append mode.
            File.WriteAllText(filename, String.Empty);
            using (StreamWriter s = new StreamWriter(filename, true))
            {
                for (int i = -1; i <= FrameSize.Height; i++)
                {
                    for (int j = -1; j <= FrameSize.Width; j++)
                    {
                        bool drawP = false;
                        if (j == -1 || j == FrameSize.Width || i == -1 || i == FrameSize.Height)
                        {
                            s.Write("# ");
                        }
                        else
                        {
                            foreach (var item in devicePidDictionary.Values)
                            {
                                // Point equality compares exact doubles, so only a positioned
                                // point with whole-number coordinates equal to (j, i) marks a
                                // cell.
                                if (item != null && item.Initialized && item.IsUsable && item.Projector.PositionedPoints.Contains(new Point(j, i)))
                                    drawP = true;
                            }
                            s.Write(drawP ? "X " : "  ");
                        }
                    }
                    s.WriteLine();
                }
            }
        }
        #endregion

        #region init and update device list
        /// <summary>
        /// Can be used to initialize only one 14800 or all connected device(s)
        /// </summary>
        /// <param name="pids">When null, all connected devices will be initialized; use pids int array like: {14800}</param>
        public static void InitDevices(int[] pids = null, int dims=1, bool pseudo=false)
        {
            // pseudo is passed on to CreateWrapper, Init and the new Rendering.
            Logger.Write(Logger.Level.DEBUG, "InitDevices({0})", pseudo);
            if (!engineInitialized)
            {
                Logger.Write(Logger.Level.ERROR, "Initialize Engine first");
                throw new Exception("Initialize Engine first");
            }

            // The dictionary is filled from AllDevices only while it is empty, with upper-cased
            // keys. Later calls reuse it until InitEngine replaces it.
            if (devicePidDictionary.Count <= 0)
            {
                foreach (Device device in Devs.AllDevices)
                {
                    //this bug:
                    //A device with the same key has already been added
                    try
                    {
                        devicePidDictionary.Add(device.Pid.ToUpper(), device);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Logger.Level.ERROR, "Source: {0}\nMsg: {1}", ex.Source, ex.Message);
                        Output.ToConsole(String.Format( "Source: {0}\nMsg: {1}", ex.Source, ex.Message));
                    }
                }
            }

            // The threads of an earlier call are stopped before the devices are initialised again.
            rendering?.StopRendering();

            // A null array or a first entry of -1 selects every connected device. A device whose
            // setup throws is logged and the loop goes on, and its name is logged either way. The
            // Rendering receives the whole ConnectedDevices list, and this branch leaves IsUsable
            // and IsPartial unchanged.
            if (pids == null || pids[0] == -1)
            {
                foreach (Device device in Devs.ConnectedDevices)
                {
                    try
                    {
                        device.CreateWrapper(pseudo);
                        device.Init(pseudo);
                        device.CreateProjector();
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(Logger.Level.ERROR, "Source: {0}\nMsg: {1}", ex.Source, ex.Message);
                        Output.ToConsole(String.Format("Source: {0}\nMsg: {1}", ex.Source, ex.Message));
                    }
                    Logger.Write(Logger.Level.INFO, device.Name);
                    Output.ToConsole(device.Name);
                }
                rendering = new Rendering(Devs.ConnectedDevices, dims, pseudo);
            }
            else
            {
                List<Device> devicesToRegister = new List<Device>();
                for (int i = 0; i < pids.Length; i++)
                {
                    // For example, 255 becomes "00FF", matching the upper-cased dictionary keys.
                    string key = pids[i].ToString("X4");

                    try
                    {
                        Device dev = devicePidDictionary[key.ToUpper()];
                        dev.CreateWrapper(pseudo);
                        // A device counts as whole when it is the only pid, or when there are two
                        // pids and one of them is 14800. With three pids every device gets
                        // IsPartial true. IsPartial must be set before Init and CreateProjector
                        // run.
                        if (pids.Length == 1 || (pids.Length == 2 && pids.Contains(14800)))
                        {
                            dev.IsPartial = false;
                        }
                        else
                        {
                            dev.IsPartial = true;
                        }

                        dev.Init(pseudo);
                        dev.CreateProjector();
                        // IsUsable marks the device for PaintProjectors. This pid branch and
                        // UpdateDevices are the only places shown that set it to true.
                        dev.IsUsable = true;
                        devicesToRegister.Add(dev);
                    }
                    catch (Exception e)
                    {
                        // An unknown pid throws KeyNotFoundException from the indexer. The key and
                        // every present key are printed and the loop moves on, so the Rendering
                        // gets only the devices that succeeded.
                        Console.WriteLine(e);
                        Console.WriteLine("Key that was searched: {0}", key);
                        Console.WriteLine("Keys that are present:");
                        foreach (var item in devicePidDictionary)
                        {
                            Console.WriteLine("{0} : {1}", item.Key, item.Value.Name);
                        }

                    }
                }
                rendering = new Rendering(devicesToRegister, dims, pseudo);
            }


        }

        /// <summary>
        /// Works like the pid branch of InitDevices but first clears IsUsable on every device, and
        /// needs the dictionary already filled by InitDevices. Returns false for null pids or at
        /// the first failing pid, and true once a new Rendering exists.
        /// </summary>
        public static bool UpdateDevices(int[] pids = null, int dims = 1, bool pseudo = false)
        {
            // Pids are logged in the same "X4" hex form used as dictionary keys.
            Logger.Write(Logger.Level.DEBUG, "UpdateDevices({0})", pids == null ? string.Empty : string.Join(",", Array.ConvertAll(pids, x => x.ToString("X4"))));

            if (!engineInitialized)
            {
                Logger.Write(Logger.Level.ERROR, "Initialize Engine first");
                throw new Exception("Initialize Engine first");
            }

            if (pids == null)
            {
                Logger.Write(Logger.Level.ERROR, "pids were not set");
                return false;
            }

            foreach (var item in devicePidDictionary)
            {
                item.Value.IsUsable = false;
            }

            // This runs before any pid is checked, so a false result later on leaves the old
            // Rendering stopped in the field.
            rendering?.StopRendering();

            var devicesToRegister = new List<Device>();

            for (int i = 0; i < pids.Length; i++)
            {
                string key = pids[i].ToString("X4");

                try
                {
                    Device dev = devicePidDictionary[key.ToUpper()];
                    dev.CreateWrapper(pseudo);
                    if (pids.Length == 1 || (pids.Length == 2 && pids.Contains(14800)))
                    {
                        dev.IsPartial = false;
                    }
                    else
                    {
                        dev.IsPartial = true;
                    }

                    dev.Init(pseudo);
                    dev.CreateProjector();
                    dev.IsUsable = true;
                    devicesToRegister.Add(dev);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Console.WriteLine("Key that was searched: {0}", key);
                    Console.WriteLine("Keys that are present:");
                    foreach (var item in devicePidDictionary)
                    {
                        Console.WriteLine("{0} : {1}", item.Key, item.Value.Name);
                    }
                    // Devices handled earlier in this call stay initialised and usable, but no new
                    // Rendering is created for them.
                    return false;
                }
            }

            rendering = new Rendering(devicesToRegister, dims, pseudo);
            return true;
        }
        #endregion
        /// <summary>
        /// Returns the positioned point of one LED of the device with the given int pid, or (-1,
        /// -1) when the pid is unknown or the lookup throws.
        /// </summary>
        public static Point GetLedPoint(int ledNum, int pid)
        {
            Point dummy = new Point(-1, -1);

            Device dev;
            bool devContained = devicePidDictionary.TryGetValue(pid.ToString("X4").ToUpper(), out dev);

            // This can run before the containment check below because devContained guards access
            // to dev.
            bool hasSendKeyMapping = devContained && dev.SendKeyMapping != null && dev.SendKeyMapping.Count != 0;

            if (!devContained)
            {
                return dummy;
            }

            // Without a send-key mapping, an index past the end is clamped to the last LED: with
            // 10 entries, ledNum 12 becomes 9. A negative index becomes 0 in either case.
            if (ledNum >= dev.LEDMapping.Count && !hasSendKeyMapping)
            {
                ledNum = dev.LEDMapping.Count - 1;
            }
            else if (ledNum < 0)
            {
                ledNum = 0;
            }

            try
            {
                // If the send-key mapping holds ledNum, the position of ledNum in that list is
                // used as the point index: with [7, 3], ledNum 3 gives index 1. Otherwise
                // LEDMapping translates ledNum, and an out-of-range index there or in
                // PositionedPoints is caught below.
                int ledMapId = hasSendKeyMapping && dev.SendKeyMapping.Contains(ledNum) ? dev.SendKeyMapping.FindIndex(x => x == ledNum) : dev.LEDMapping[ledNum];
                return dev.Projector.PositionedPoints[ledMapId];
            }
            catch (Exception e)
            {
                Logger.Write(Logger.Level.ERROR, e);
                return dummy;
            }
        }

        /// <summary>
        /// Returns the width and height of the box around the positioned points of the given pids.
        /// Unknown pids are skipped. Points (10, 5) and (50, 40) give 40 by 35, and a single point
        /// gives 0 by 0.
        /// </summary>
        public static Size GetSizeOfActualFrame(string[] pids)
        {
            // The minima start at the frame size and the maxima at 0, so the bounds only widen
            // from there as points are scanned.
            double actualLowestX = FrameSize.Width;
            double actualHighestX = 0;
            double actualLowestY = FrameSize.Height;
            double actualHighestY = 0;
            List<Device> devs = new List<Device>();
            for (int i = 0; i < pids.Length; i++)
            {
                if (devicePidDictionary.ContainsKey(pids[i].ToUpper()) || devicePidDictionary.ContainsKey(pids[i]))
                    devs.Add(devicePidDictionary[pids[i].ToUpper()]);
            }

            for (int i = 0; i < devs.Count; i++)
            {
                Device dev = devs[i];
                for (int j = 0; j < dev.Projector.PositionedPoints.Count; j++)
                {
                    Point p = dev.Projector.PositionedPoints[j];
                    if (p.X < actualLowestX)
                        actualLowestX = p.X;
                    if (p.X > actualHighestX)
                        actualHighestX = p.X;
                    if (p.Y < actualLowestY)
                        actualLowestY = p.Y;
                    if (p.Y > actualHighestY)
                        actualHighestY = p.Y;
                }
            }

            // With no point at all the bounds are still inverted, and the size is 0 by 0.
            if (actualHighestX < actualLowestX)
            {
                return new Size(0, 0);
            }
            return new Size(actualHighestX - actualLowestX, actualHighestY - actualLowestY);
        }

        /// <summary>
        /// Same scan as GetSizeOfActualFrame but also returns the origin. Points (10, 5) and (50,
        /// 40) give Rect(10, 5, 40, 35).
        /// </summary>
        public static Rect GetRectOfActualFrame(string[] pids)
        {
            double actualLowestX = FrameSize.Width;
            double actualHighestX = 0;
            double actualLowestY = FrameSize.Height;
            double actualHighestY = 0;
            List<Device> devs = new List<Device>();
            for (int i = 0; i < pids.Length; i++)
            {
                if (devicePidDictionary.ContainsKey(pids[i].ToUpper()) || devicePidDictionary.ContainsKey(pids[i]))
                    devs.Add(devicePidDictionary[pids[i].ToUpper()]);
            }

            for (int i = 0; i < devs.Count; i++)
            {
                Device dev = devs[i];
                for (int j = 0; j < dev.Projector.PositionedPoints.Count; j++)
                {
                    Point p = dev.Projector.PositionedPoints[j];
                    if (p.X < actualLowestX)
                        actualLowestX = p.X;
                    if (p.X > actualHighestX)
                        actualHighestX = p.X;
                    if (p.Y < actualLowestY)
                        actualLowestY = p.Y;
                    if (p.Y > actualHighestY)
                        actualHighestY = p.Y;
                }
            }
            // Only the X bounds are tested. With no points they stay inverted and an empty rect at
            // the origin is returned.
            if (actualHighestX < actualLowestX)
            {
                return new Rect(0, 0, 0, 0);
            }
            return new Rect(actualLowestX, actualLowestY, actualHighestX - actualLowestX, actualHighestY - actualLowestY);
        }

        /// <summary>
        /// Returns each distinct device type once, in order of first appearance. Unknown pids are
        /// logged and skipped.
        /// </summary>
        public static List<DeviceType> GetDeviceTypes(string[] pids)
        {
            var retVal = new List<DeviceType>();
            for (int i = 0; i < pids.Length; i++)
            {
                Device dev;
                if (devicePidDictionary.TryGetValue(pids[i].ToUpper(), out dev))
                {
                    if (!retVal.Contains(dev.Type))
                    {
                        retVal.Add(dev.Type);
                    }
                }
                else
                {
                    Logger.Write(Logger.Level.ERROR, "AimoFX.Engine.GetDeviceType pid {0} not found in Dictionary", pids[i]);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the wrapper's ByteArray for the device as it stands, not a copy made here.
        /// </summary>
        public static byte[] GetLedData(string pid)
        {
            if (pid.Contains("0x"))
            {
                // Replace removes every "0x" in the string, so "0x00ff" becomes "00ff" and then
                // matches the key "00FF" after upper-casing.
                pid = pid.Replace("0x", "");
            }

            if (!devicePidDictionary.ContainsKey(pid.ToUpper()) && !devicePidDictionary.ContainsKey(pid))
            {
                Logger.Write(Logger.Level.ERROR, "PID {0} not found", pid);
                throw new ArgumentException(string.Format("PID {0} not found", pid), "PID");
            }
            Device dev = devicePidDictionary[pid.ToUpper()];
            if (!dev.Initialized)
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} not initialized", dev.Name);
                throw new ArgumentException(string.Format("Device {0} not initialized", dev.Name), "PID");
            }
            return dev.Wrapper.ByteArray;
        }

        #region render functions
        /// <summary>
        /// Bypasses the Rendering. A new thread is started for each call; it copies pFrame with
        /// Clone, projects it as a whole frame and renders it. The caller does not wait for that
        /// thread.
        /// </summary>
        public static void RenderToSpecificDevice(Color[] pFrame, string pid, bool pseudo = false)
        {
            if (devicePidDictionary == null)
            {
                Logger.Write(Logger.Level.ERROR, "devicePidDictionary empty");
                return;
            }
            if (!devicePidDictionary.ContainsKey(pid.ToUpper()))
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} not found", pid);
                throw new ArgumentException(String.Format("Device {0} not found", pid));
            }
            if (!devicePidDictionary[pid.ToUpper()].Initialized)
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} is not initialized", pid);
                throw new ArgumentException(String.Format("Device {0} is not initialized", pid));
            }
            Device specificDevice = devicePidDictionary[pid.ToUpper()];
            // Clears the projector's partial flag before projection, whatever InitDevices or
            // UpdateDevices set on the device.
            specificDevice.Projector.IsPartial = false;
            Thread t = new Thread(() => 
            {
                DeviceRenderThread(specificDevice, (Color[])pFrame.Clone(), pseudo);
            });
            t.Start();
        }

        /// <summary>
        /// Two-dimensional variant of the method above. Its existence check also accepts the pid
        /// exactly as given.
        /// </summary>
        public static void RenderToSpecificDevice(Color[,] pFrame, string pid, bool pseudo = false)
        {
            if (devicePidDictionary == null)
            {
                Logger.Write(Logger.Level.ERROR, "devicePidDictionary empty");
                return;
            }
            if (!devicePidDictionary.ContainsKey(pid.ToUpper()) && !devicePidDictionary.ContainsKey(pid))
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} not found", pid);
                throw new ArgumentException(String.Format("Device {0} not found", pid));
            }
            if (!devicePidDictionary[pid.ToUpper()].Initialized)
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} is not initialized", pid);
                throw new ArgumentException(String.Format("Device {0} is not initialized", pid));
            }
            Device specificDevice = devicePidDictionary[pid.ToUpper()];
            specificDevice.Projector.IsPartial = false;
            Thread t = new Thread(() =>
            {
                DeviceRenderThread(specificDevice, (Color[,])pFrame.Clone(), pseudo);
            });
            t.Start();
        }

        /// <summary>
        /// Sends rgb and brightness to the wrapper unchanged, with no projection and no sleep, on a
        /// new thread. The arrays are not copied here.
        /// </summary>
        public static void RenderDirectly(byte[] rgb, byte[] brightness, string pid, bool pseudo = false )
        {
            if (!devicePidDictionary.ContainsKey(pid.ToUpper()))
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} not found", pid);
                throw new ArgumentException(String.Format("Device {0} not found", pid));
            }
            if (!devicePidDictionary[pid.ToUpper()].Initialized)
            {
                Logger.Write(Logger.Level.ERROR, "Device {0} is not initialized", pid);
                throw new ArgumentException(String.Format("Device {0} is not initialized", pid));
            }
            Device specificDevice = devicePidDictionary[pid.ToUpper()];
            Thread t = new Thread(() =>
            {
                DirectRenderThread(specificDevice, rgb, brightness, pseudo);
            });
            t.Start();
        }

        /// <summary>
        /// Needs a Rendering from InitDevices or UpdateDevices. The frame is queued first, and the
        /// first call also starts the device threads.
        /// </summary>
        public static void Render(Color[] pFrame, bool pseudo = false)
        {
            rendering.Render(pFrame);
            if (!rendering.IsStarted)
            {
                rendering.StartRendering();
            }
        }

        /// <summary>
        /// Reads 4 bytes per pixel, in the order given to the Color constructor, so bFrame needs at
        /// least Width * Height * 4 bytes: 82944 for 192 by 108. Here the threads are started
        /// before the frame is queued.
        /// </summary>
        public static void Render(byte[] bFrame, bool pseudo = false)
        {
            Color[] pFrame = new Color[(int)FrameSize.Width * (int)FrameSize.Height];
            int iterator = 0;

            for (int i = 0; i < (FrameSize.Height * FrameSize.Width); i++)
            {
                pFrame[i] = new Color(bFrame[iterator], bFrame[iterator + 1], bFrame[iterator + 2], bFrame[iterator + 3]);
                iterator += 4;
            }
            if (!rendering.IsStarted)
            {
                rendering.StartRendering();
            }
            rendering.Render(pFrame);
        }

        public static void Render(Color[,] pFrame, bool pseudo = false)
        {
            rendering.Render(pFrame);
            if (!rendering.IsStarted)
            {
                rendering.StartRendering();
            }
        }

        /// <summary>
        /// Projects and renders once on the calling thread, then sleeps one frame time so that the
        /// thread ends no sooner.
        /// </summary>
        private static void DeviceRenderThread(Device device, Color[] pFrame, bool pseudo = false)
        {
            byte[] br;
            byte[] rendRes = device.Projector.ProjectToRenderArray(pFrame, out br, false);
            device.Wrapper.Render(rendRes, br, null, pseudo);
            Thread.Sleep((int)MsFrameTime);
        }

        private static void DeviceRenderThread(Device device, Color[,] pFrame, bool pseudo = false)
        {
            // These placeholders are sent to the wrapper when projection throws: 5 zero brightness
            // bytes and one zero byte per frame element.
            byte[] br = new byte[5];
            byte[] rendRes = new byte[pFrame.Length];
            try
            {
                rendRes = device.Projector.ProjectToRenderArray(pFrame, out br, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            device.Wrapper.Render(rendRes, br, null, pseudo);
            Thread.Sleep((int)MsFrameTime);
        }

        /// <summary>
        /// Runs on the thread started by RenderDirectly and returns as soon as Wrapper.Render does.
        /// </summary>
        private static void DirectRenderThread(Device device, byte[] rgb, byte[] brightness, bool pseudo = false)
        {
            device.Wrapper.Render(rgb, brightness, null, pseudo);
        }
        #endregion

        #region member
        private static bool renderingOnMultipleDevices = true;
        /// <summary>
        /// Checked by InitDevices and UpdateDevices. Set only by InitEngine.
        /// </summary>
        private static bool engineInitialized = false;
        #endregion
    }
}
