using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using AimoFX.Devices;
using Xunit;

// Engine is static: the tests share it and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AimoFX.Tests
{
    /// <summary>
    /// PIDs of the device list.
    /// </summary>
    internal static class Pids
    {
        public const int Keyboard = 14800;
        public const int Mouse = 0x1830;
        public const int Headset = 0x2A40;
    }

    internal static class Wait
    {
        /// <summary>
        /// Polls until the condition holds, for at most two seconds; render threads sleep about
        /// 28 ms a frame.
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 2000)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    public class EngineTests
    {
        [Fact]
        public void InitEngine_ZeroSizeGivesTheDefaultFrameOtherSizesAreKept()
        {
            Engine.InitEngine(0, 0);
            Assert.Equal(new Size(192, 108), Engine.FrameSize);
            Engine.InitEngine(40, 0);
            Assert.Equal(new Size(40, 0), Engine.FrameSize);
        }

        [Fact]
        public void InitEngine_KeepsAnInitialisedLoggerWhichWritesOnlyLinesAtItsLevel()
        {
            string file = Path.GetFullPath("engine_test_log.txt");
            File.Delete(file);
            Logger.Init(file, Logger.Level.INFO);
            Environment.SetEnvironmentVariable("CONNECTED_PIDS", "39D0");

            Engine.InitEngine(0, 0, false);
            Engine.InitDevices(null, 1, true);

            string log = File.ReadAllText(file);
            Assert.Contains("INFO " + Engine.VERSION, log);
            Assert.Contains("INFO Keyboard", log);
            Assert.DoesNotContain("Mouse", log);
            Assert.DoesNotContain("DEBUG", log);
        }

        [Fact]
        public void Rendering_StartsItsThreadsOnStartRenderingAndStopsThemAsleepOrNot()
        {
            Environment.SetEnvironmentVariable("CONNECTED_PIDS", "");
            Engine.InitEngine(2, 1);
            Engine.InitDevices(new[] { Pids.Keyboard }, 1, true);
            var rendering = new Rendering(new List<Device>(Engine.Devs.AllDevices.Where(d => d.Pid == "39D0")), 1, true);
            Color[] red = { new Color(255, 0, 0, 255), new Color(255, 0, 0, 255) };

            // A frame queued before the start waits for it.
            rendering.Render(red);
            Thread.Sleep(200);
            rendering.StartRendering();
            Assert.True(Wait.Until(() => Engine.GetLedData("39D0")[0] == 255));

            // The stopped threads are gone, so no frame is rendered after a new start.
            rendering.StopRendering();
            rendering.StartRendering();
            rendering.Render(new[] { new Color(0, 0, 255, 255), new Color(0, 0, 255, 255) });
            Thread.Sleep(200);
            Assert.Equal(255, Engine.GetLedData("39D0")[0]);
        }
    }
}
