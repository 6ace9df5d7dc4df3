using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using SimpleJSON;

namespace AimoFX.Devices
{
    /// <summary>
    /// The known devices, read from the embedded device list, and those of them plugged in.
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// Every device of the device list.
        /// </summary>
        public List<Device> AllDevices = new List<Device>();
        /// <summary>
        /// Those of AllDevices that were connected when this list was made.
        /// </summary>
        public List<Device> ConnectedDevices;

        /// <summary>
        /// Reads the embedded device list and asks the USB bus which devices are connected.
        /// </summary>
        public Devices()
        {
            JSONNode list;
            using (var reader = new StreamReader(typeof(Devices).Assembly.GetManifestResourceStream("AimoFX.Devices.devices.json")))
            {
                list = JSON.Parse(reader.ReadToEnd());
            }
            foreach (JSONNode entry in list.AsArray)
            {
                var device = new Device
                {
                    Name = entry["name"],
                    Pid = entry["pid"],
                    Type = (DeviceType)Enum.Parse(typeof(DeviceType), entry["type"]),
                    ColorSpace = (ColorSpace)Enum.Parse(typeof(ColorSpace), entry["colorSpace"]),
                    LEDMapping = entry["ledMapping"].AsArray.ToIntList(),
                    SendKeyMapping = entry["sendKeyMapping"].AsArray.ToIntList(),
                    LedPositions = new PointList()
                };
                foreach (JSONNode led in entry["leds"].AsArray)
                {
                    device.LedPositions.Add(new Point(led[0].AsDouble, led[1].AsDouble));
                }
                AllDevices.Add(device);
            }
            ConnectedDevices = AllDevices.FindAll(d => UsbBus.IsConnected(d.Pid));
        }
    }
}
