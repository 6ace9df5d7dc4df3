using System;
using System.Threading;
using AimoFX.Devices;

namespace AimoFX.Example
{
    /// <summary>
    /// A host's part: renders a few frames to every connected device, prints each device's LED
    /// data and writes the projector map.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Engine.InitEngine(0, 0, true);
            Engine.InitDevices();
            int width = (int)Engine.FrameSize.Width;
            int height = (int)Engine.FrameSize.Height;
            for (int frame = 0; frame < 5; frame++)
            {
                // A horizontal red ramp whose green grows with each frame, 4 bytes a pixel.
                byte[] pixels = new byte[width * height * 4];
                for (int i = 0; i < width * height; i++)
                {
                    pixels[i * 4] = (byte)(i % width * 255 / (width - 1));
                    pixels[i * 4 + 1] = (byte)(frame * 60);
                    pixels[i * 4 + 3] = 255;
                }
                Engine.Render(pixels);
                Thread.Sleep(100);
            }
            foreach (Device device in Engine.Devs.ConnectedDevices)
            {
                Console.WriteLine("{0} ({1}): {2}", device.Name, device.Pid, BitConverter.ToString(Engine.GetLedData(device.Pid)));
            }
            Engine.PaintProjectors("projectors.txt");
            // The render threads are foreground threads that loop until the process ends.
            Environment.Exit(0);
        }
    }
}
