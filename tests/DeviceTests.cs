/*
 * Tests of device set-up and direct output against the embedded device list, with the USB bus
 * simulated through CONNECTED_PIDS. Each test sets that variable and restarts the shared static
 * engine through Start. It then initialises devices, plain or pseudo, and checks Initialized,
 * IsUsable or the LED data. For the eight-LED keyboard that data is 32 bytes: 24 of RGB, then 8 of
 * brightness. Rendered bytes are checked by polling with Wait.Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AimoFX.Devices;
using Xunit;
using static AimoFX.Tests.Pids;

namespace AimoFX.Tests
{
    public class DeviceTests
    {
        private static void Start(string connectedPids)
        {
            // Set before InitEngine so that the connection checks, which read the variable at each
            // call, already see it.
            Environment.SetEnvironmentVariable("CONNECTED_PIDS", connectedPids);
            Engine.InitEngine(0, 0);
        }

        private static Device Find(string pid)
        {
            // Single throws unless exactly one listed device has this upper-case PID.
            return Engine.Devs.AllDevices.Single(d => d.Pid == pid);
        }

        /// <summary>
        /// Initialises the keyboard alone and waits until a direct render has lit its LEDs.
        /// </summary>
        private static void LightKeyboard(bool pseudo)
        {
            Engine.InitDevices(new[] { Keyboard }, 1, pseudo);
            // 24 colour bytes and 8 brightness bytes, one triple and one brightness for each of
            // the keyboard's 8 LEDs.
            Engine.RenderDirectly(Enumerable.Repeat((byte)5, 24).ToArray(), Enumerable.Repeat((byte)5, 8).ToArray(), "39D0", pseudo);
            // Any nonzero byte shows that the render has reached the keyboard's data.
            Assert.True(Wait.Until(() => Engine.GetLedData("39D0").Any(b => b != 0)));
        }

        [Fact]
        public void InitDevices_NullInitialisesExactlyTheConnectedDevices()
        {
            // UsbBus trims each entry and ignores case, so "39d0" and " 1830" both count as
            // connected, while the headset is not listed.
            Start("39d0, 1830");
            Engine.InitDevices();

            Assert.True(Find("39D0").Initialized);
            Assert.True(Find("1830").Initialized);
            Assert.False(Find("2A40").Initialized);
        }

        [Fact]
        public void InitDevices_PseudoInitialisesTheListedDeviceAndSkipsUnknownPids()
        {
            Start("");
            // 0xFFFF matches no device of the list and is passed over; pseudo initialises the
            // keyboard although nothing is connected.
            Engine.InitDevices(new[] { 0xFFFF, Keyboard }, 1, true);

            Assert.True(Find("39D0").Initialized);
            Assert.False(Find("1830").Initialized);
        }

        [Fact]
        public void InitDevices_NotPseudoLeavesADeviceThatIsNotConnectedUninitialised()
        {
            Start("39D0");
            // Only the keyboard is connected, so the mouse's wrapper reports that it cannot be
            // driven.
            Engine.InitDevices(new[] { Mouse });

            Assert.False(Find("1830").Initialized);
        }

        [Fact]
        public void UpdateDevices_RefusesNullAndUnknownPidsAndLeavesOnlyTheListedDevicesUsable()
        {
            Start("");
            Engine.InitDevices(new[] { Headset }, 1, true);

            Assert.False(Engine.UpdateDevices(null));
            // A list of only unknown PIDs is refused like null; a list with known PIDs leaves the
            // unlisted headset unusable.
            Assert.False(Engine.UpdateDevices(new[] { 0xFFFF }, 1, true));
            Assert.True(Engine.UpdateDevices(new[] { Keyboard, Mouse }, 1, true));
            Assert.True(Find("39D0").IsUsable);
            Assert.True(Find("1830").IsUsable);
            Assert.False(Find("2A40").IsUsable);
        }

        [Fact]
        public void GetDeviceTypes_GivesEachTypeOnceAndSkipsUnknownPids()
        {
            Start("");
            Engine.InitDevices(new[] { Keyboard }, 1, true);

            // Both spellings of 39D0 yield a single Keyboard and FFFF is skipped, leaving the
            // types in order of first appearance.
            Assert.Equal(new List<DeviceType> { DeviceType.Keyboard, DeviceType.Mouse }, Engine.GetDeviceTypes(new[] { "39d0", "FFFF", "1830", "39D0" }));
        }

        [Fact]
        public void GetLedData_TakesEitherPidFormAndRejectsUnknownOrUninitialisedDevices()
        {
            Start("");
            Engine.InitDevices(new[] { Keyboard }, 1, true);

            // Init zeroed all 32 bytes; the 0x prefix and lower case reach the same device.
            Assert.Equal(new byte[32], Engine.GetLedData("0x39d0"));
            Assert.Equal(new byte[32], Engine.GetLedData("39D0"));
            Assert.Throws<ArgumentException>(() => Engine.GetLedData("FFFF"));
            // The mouse is listed but was never initialised.
            Assert.Throws<ArgumentException>(() => Engine.GetLedData("1830"));
        }

        [Fact]
        public void RenderDirectly_SendsTheBytesToAConnectedDevice()
        {
            Start("39D0");
            Engine.InitDevices(new[] { Keyboard });
            byte[] rgb = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();
            byte[] brightness = Enumerable.Repeat((byte)99, 8).ToArray();
            // The report is the colour bytes followed by the brightness bytes.
            byte[] expected = rgb.Concat(brightness).ToArray();

            Engine.RenderDirectly(rgb, brightness, "39D0");

            // Polled until the report arrives, for at most two seconds.
            Assert.True(Wait.Until(() => UsbBus.LastReports.TryGetValue("39D0", out byte[] report) && report.SequenceEqual(expected)));
            Assert.Equal(expected, Engine.GetLedData("39D0"));
        }

        [Fact]
        public void ResetDevices_TurnsTheLedsOfConnectedDevicesOff()
        {
            Start("39D0");
            LightKeyboard(false);

            Engine.ResetDevices();

            // Read without polling: both the keyboard's data and its last report are all zero.
            Assert.Equal(new byte[32], Engine.GetLedData("39D0"));
            Assert.Equal(new byte[32], UsbBus.LastReports["39D0"]);
        }

        [Fact]
        public void ReInitDevices_InitialisesEveryRegisteredWrapperAgain()
        {
            Start("");
            LightKeyboard(true);

            Engine.ReInitDevices();

            // The pseudo wrapper's Init zeroes ByteArray again, clearing the 5s that LightKeyboard
            // lit.
            Assert.Equal(new byte[32], Engine.GetLedData("39D0"));
        }
    }
}
