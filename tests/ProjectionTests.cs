/*
 * Tests how frames are projected onto LEDs, mostly with a 20 by 10 frame whose pixels carry their
 * own x in R and y in G. Each LED's colour bytes therefore show the point it was sampled from.
 * Start restarts the shared engine at a size and initialises the given PIDs as pseudo devices, so
 * nothing needs to be connected. LedDataBecomes then polls a device's LED data until it matches.
 * Further tests check each projection type's weighting, LED points, the bounding box of placed
 * devices, the projector map file and image conversion.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Xunit;
using static AimoFX.Tests.Pids;

namespace AimoFX.Tests
{
    public class ProjectionTests
    {
        /// <summary>
        /// With the keyboard placed whole, points stretch over 0 to 19 and 0 to 9 (frame size less
        /// one), and the expected bytes put its columns at x 0, 6, 13 and 19 and its rows at y 0
        /// and 9.
        /// </summary>
        private const int Width = 20;
        private const int Height = 10;

        /// <summary>
        /// The keyboard placed whole in a 20 by 10 position frame: R and G give each LED's point,
        /// then come the brightness bytes.
        /// </summary>
        private static readonly byte[] keyboardWhole =
        {
            0, 0, 7, 6, 0, 7, 13, 0, 7, 19, 0, 7, 0, 9, 7, 6, 9, 7, 13, 9, 7, 19, 9, 7,
            200, 200, 200, 200, 200, 200, 200, 200
        };

        /// <summary>
        /// A frame whose pixels hold their own position: R = x, G = y.
        /// </summary>
        private static Color[] PositionFrame()
        {
            // Row-major: pixel i sits at x = i % 20 and y = i / 20, so pixel 47 is (7, 2); B = 7
            // and A = 200 come out as every LED's blue and brightness.
            return Enumerable.Range(0, Width * Height).Select(i => new Color((byte)(i % Width), (byte)(i / Width), 7, 200)).ToArray();
        }

        private static Color[,] PositionFrame2D()
        {
            var frame = new Color[Width, Height];
            // R stays below 20 and G below 10, so each colour lands at the [x, y] it names.
            foreach (Color c in PositionFrame())
                frame[c.R, c.G] = c;
            return frame;
        }

        private static void Start(int width, int height, int dims, params int[] pids)
        {
            Engine.InitEngine(width, height);
            // Pseudo, so the devices are initialised without CONNECTED_PIDS listing them.
            Engine.InitDevices(pids, dims, true);
        }

        private static bool LedDataBecomes(string pid, byte[] expected)
        {
            return Wait.Until(() => Engine.GetLedData(pid).SequenceEqual(expected));
        }

        [Fact]
        public void Render_ColorArray()
        {
            Start(Width, Height, 1, Keyboard);
            Engine.Render(PositionFrame());
            Assert.True(LedDataBecomes("39D0", keyboardWhole));
        }

        [Fact]
        public void Render_ByteArray()
        {
            Start(Width, Height, 1, Keyboard);
            // The same frame flattened to 4 bytes a pixel in R, G, B, A order must give the same
            // LED data.
            Engine.Render(PositionFrame().SelectMany(c => new[] { c.R, c.G, c.B, c.A }).ToArray());
            Assert.True(LedDataBecomes("39D0", keyboardWhole));
        }

        [Fact]
        public void Render_ColorArray2D()
        {
            Start(Width, Height, 2, Keyboard);
            Engine.Render(PositionFrame2D());
            Assert.True(LedDataBecomes("39D0", keyboardWhole));
        }

        [Fact]
        public void RenderToSpecificDevice_DrivesAPartialDeviceWhole()
        {
            Start(Width, Height, 1, Keyboard, Mouse, Headset);

            // The lower-case PID reaches the keyboard as well.
            Engine.RenderToSpecificDevice(PositionFrame(), "39d0", true);
            Engine.RenderToSpecificDevice(PositionFrame2D(), "1830", true);

            Assert.True(LedDataBecomes("39D0", keyboardWhole));
            // BGR; both LEDs share one x, which goes to the middle of the frame.
            Assert.True(LedDataBecomes("1830", new byte[] { 7, 0, 10, 7, 9, 10, 200, 200 }));
        }

        [Fact]
        public void Render_EachProjectionTypeWeighsThePixelsAroundTheLed()
        {
            // Partial in a 101 by 101 frame, the keyboard's first LED sits at (5, 10), the only
            // lit pixel.
            Start(101, 101, 1, Keyboard, Mouse, Headset);
            // Every pixel is black with zero alpha except one red pixel. Each type's result is
            // therefore 255 times that pixel's weight over the sum of the weights in the 5 by 5
            // window.
            Color[] frame = Enumerable.Range(0, 101 * 101).Select(i => new Color(0, 0, 0, 0)).ToArray();
            frame[10 * 101 + 5] = new Color(255, 0, 0, 0);
            // Square: 255 / 25 = 10.2, so 10. Linear: weights 1 − d/3 sum to about 9.38, giving
            // 27. Tent: (1 + 4/3 + 2/3)² = 9, giving 28.33, so 28. Gauss: exp(−d²/2) sums to
            // 2.484² ≈ 6.17, giving 41.
            var expected = new[]
            {
                Tuple.Create(EProjectionType.MiddlePoint, 255),
                Tuple.Create(EProjectionType.Square, 10),
                Tuple.Create(EProjectionType.Linear, 27),
                Tuple.Create(EProjectionType.Tent, 28),
                Tuple.Create(EProjectionType.Gauss, 41)
            };
            try
            {
                foreach (var type in expected)
                {
                    // Static and read at each sample, so the next render already uses the new
                    // type.
                    Engine.EProjectionType = type.Item1;
                    Engine.Render(frame);
                    Assert.True(Wait.Until(() => Engine.GetLedData("39D0")[0] == type.Item2), type.Item1.ToString());
                }
            }
            finally
            {
                // Restored because the engine is shared by the tests that run later.
                Engine.EProjectionType = EProjectionType.MiddlePoint;
            }
        }

        [Fact]
        public void GetLedPoint_GoesThroughTheMappingsAndClampsTheLedNumber()
        {
            Start(101, 101, 1, Keyboard, Mouse, Headset);

            Assert.Equal(new Point(60, 70), Engine.GetLedPoint(0, Mouse));
            Assert.Equal(new Point(15, 30), Engine.GetLedPoint(81, Keyboard));
            Assert.Equal(new Point(60, 40), Engine.GetLedPoint(9, Mouse));
            // -4 is clamped to LED 0 and gives the same point as 0.
            Assert.Equal(new Point(60, 70), Engine.GetLedPoint(-4, Mouse));
            Assert.Equal(new Point(-1, -1), Engine.GetLedPoint(0, 0xFFFF));
        }

        [Fact]
        public void ActualFrame_IsTheBoundingBoxOfTheListedDevices()
        {
            string[] pids = { "39D0", "1830" };
            Start(101, 101, 1, Keyboard, Mouse, Headset);
            // The keyboard's first LED at (5, 10) and a mouse LED at (60, 70) span 55 by 60.
            Assert.Equal(new Rect(5, 10, 55, 60), Engine.GetRectOfActualFrame(pids));
            Assert.Equal(new Size(55, 60), Engine.GetSizeOfActualFrame(pids));

            Start(101, 101, 1, Keyboard);
            // The keyboard alone is placed whole, stretched over 0 to 100, the frame's size less
            // one.
            Assert.Equal(new Rect(0, 0, 100, 100), Engine.GetRectOfActualFrame(new[] { "39D0" }));
            Assert.Equal(new Size(100, 100), Engine.GetSizeOfActualFrame(new[] { "39D0" }));
            // An unknown PID gives an empty rectangle and size.
            Assert.Equal(new Rect(0, 0, 0, 0), Engine.GetRectOfActualFrame(new[] { "FFFF" }));
            Assert.Equal(new Size(0, 0), Engine.GetSizeOfActualFrame(new[] { "FFFF" }));
        }

        [Fact]
        public void PaintProjectors_MarksThePointsOfInitialisedDevicesInsideABorder()
        {
            Start(10, 5, 1, Keyboard);
            string file = Path.GetFullPath("projectors_test.txt");

            Engine.PaintProjectors(file);

            // Each cell is two characters wide; the border adds a cell on each side of the 10
            // columns, giving 12.
            string border = string.Concat(Enumerable.Repeat("# ", 12));
            // Whole in 10 by 5, the keyboard's columns fall at x 0, 3, 6 and 9 and its rows at y 0
            // and 4, the first and last lines inside the border.
            string leds = "# X     X     X     X # ";
            string empty = "# " + new string(' ', 20) + "# ";
            Assert.Equal(new[] { border, leds, empty, empty, empty, leds, border }, File.ReadAllLines(file));
        }

        [Fact]
        public void ImageFromRawBgraArray_TakesFourBytesAPixel()
        {
            byte[] bgra = { 1, 2, 3, 255, 4, 5, 6, 255 };

            // Pixel 1 is bytes 4 to 7: B 4, G 5, R 6, A 255, hence FromArgb(255, 6, 5, 4).
            var image = (System.Drawing.Bitmap)bgra.ImageFromRawBgraArray(2, 1, null);

            Assert.Equal(System.Drawing.Color.FromArgb(255, 6, 5, 4), image.GetPixel(1, 0));
        }
    }
}
