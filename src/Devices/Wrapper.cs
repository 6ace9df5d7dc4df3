namespace AimoFX.Devices
{
    /// <summary>
    /// Sends a device its LED data: each LED's colour channels, then one brightness byte per LED.
    /// </summary>
    public class Wrapper
    {
        private readonly Device device;

        /// <summary>
        /// A pseudo wrapper simulates the device: nothing is asked of or sent to the hardware.
        /// </summary>
        public bool Pseudo { get; }

        /// <summary>
        /// The data last rendered, or would have been sent.
        /// </summary>
        public byte[] ByteArray { get; private set; }

        /// <summary>
        /// A wrapper for the device; ByteArray is set by Init.
        /// </summary>
        public Wrapper(Device device, bool pseudo)
        {
            this.device = device;
            Pseudo = pseudo;
        }

        /// <summary>
        /// Zeroes ByteArray and returns whether the device can be driven.
        /// </summary>
        public bool Init()
        {
            int leds = device.LedPositions.Count;
            ByteArray = new byte[leds * device.ColorSpace.NumberOfChannels() + leds];
            return Pseudo || UsbBus.IsConnected(device.Pid);
        }

        /// <summary>
        /// Sets ByteArray to rgb followed by brightness and, unless pseudo, sends it to the device.
        /// Returns whether it was delivered.
        /// </summary>
        /// <param name="state">Not used; callers pass null.</param>
        public bool Render(byte[] rgb, byte[] brightness, object state, bool pseudo)
        {
            byte[] data = new byte[rgb.Length + brightness.Length];
            rgb.CopyTo(data, 0);
            brightness.CopyTo(data, rgb.Length);
            ByteArray = data;
            return pseudo || UsbBus.Send(device.Pid, data);
        }
    }
}
