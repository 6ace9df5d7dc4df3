using System.Collections.Generic;

namespace AimoFX.Devices
{
    /// <summary>
    /// One USB lighting device of the device list, with the wrapper that drives it and the
    /// projector that maps frames onto its LEDs.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Name shown to the host.
        /// </summary>
        public string Name;
        /// <summary>
        /// Upper-case four-digit hex PID, e.g. "39D0" for 14800.
        /// </summary>
        public string Pid;
        public DeviceType Type;
        /// <summary>
        /// The order of the colour channels the device receives.
        /// </summary>
        public ColorSpace ColorSpace;
        /// <summary>
        /// Maps an LED number to the index of its point.
        /// </summary>
        public List<int> LEDMapping;
        /// <summary>
        /// Key codes in LED order; empty where the device has none.
        /// </summary>
        public List<int> SendKeyMapping;
        /// <summary>
        /// Each LED's [x, y] in percent of the shared frame, in the order the device receives them.
        /// </summary>
        public PointList LedPositions;
        /// <summary>
        /// Placed beside the other devices in the shared frame rather than over the whole frame.
        /// </summary>
        public bool IsPartial;
        /// <summary>
        /// Cleared by Engine.UpdateDevices for devices it does not list.
        /// </summary>
        public bool IsUsable = true;
        /// <summary>
        /// Set by Init when the wrapper can drive the device.
        /// </summary>
        public bool Initialized;
        public Wrapper Wrapper;
        public Projector Projector;

        /// <summary>
        /// A device with a wrapper that is not pseudo.
        /// </summary>
        public Device()
        {
            // Every listed device has a wrapper, so Engine.ReInitDevices reaches those never initialised.
            CreateWrapper(false);
        }

        /// <summary>
        /// Makes a new wrapper; a pseudo one never talks to the hardware.
        /// </summary>
        public void CreateWrapper(bool pseudo)
        {
            Wrapper = new Wrapper(this, pseudo);
        }

        /// <summary>
        /// Initialised when the wrapper can drive the device.
        /// </summary>
        public void Init(bool pseudo)
        {
            Initialized = Wrapper.Init();
        }

        /// <summary>
        /// Places the LEDs in the frame, whole or partial as IsPartial says.
        /// </summary>
        public void CreateProjector()
        {
            Projector = new Projector(this);
        }

        /// <summary>
        /// Turns the LEDs off: zero colours at zero brightness.
        /// </summary>
        public void Reset()
        {
            int leds = LedPositions.Count;
            Wrapper.Render(new byte[leds * ColorSpace.NumberOfChannels()], new byte[leds], null, Wrapper.Pseudo);
        }
    }
}
