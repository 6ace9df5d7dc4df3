namespace AimoFX.Devices
{
    /// <summary>
    /// The kinds of lighting devices in the device list.
    /// </summary>
    public enum DeviceType
    {
        Keyboard,
        Mouse,
        Headset
    }
}
