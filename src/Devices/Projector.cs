using System;
using System.Linq;
using System.Windows;

namespace AimoFX.Devices
{
    /// <summary>
    /// Places a device's LEDs in the frame of Engine.FrameSize and takes each LED's colour from a
    /// frame, as Engine.EProjectionType says.
    /// </summary>
    public class Projector
    {
        /// <summary>
        /// Pixels within this distance of a point, in x and in y, count towards its average.
        /// </summary>
        private const int radius = 2;
        private readonly Device device;
        private bool isPartial;

        /// <summary>
        /// Each LED's point in whole pixels of the frame, in LED order.
        /// </summary>
        public PointList PositionedPoints { get; private set; }

        /// <summary>
        /// Partial places the LEDs at their percent of the shared frame; whole stretches the
        /// device's own bounding box over the frame. Setting it places the points again.
        /// </summary>
        public bool IsPartial
        {
            get => isPartial;
            set
            {
                isPartial = value;
                PositionPoints();
            }
        }

        /// <summary>
        /// Places the device's LEDs, whole or partial as the device says.
        /// </summary>
        public Projector(Device device)
        {
            this.device = device;
            IsPartial = device.IsPartial;
        }

        /// <summary>
        /// Projects a row-major frame, index y * width + x, onto the LEDs.
        /// </summary>
        public byte[] ProjectToRenderArray(Color[] frame, out byte[] brightness, bool pseudo)
        {
            int width = (int)Engine.FrameSize.Width;
            return Project((x, y) => frame[y * width + x], width, (int)Engine.FrameSize.Height, out brightness);
        }

        /// <summary>
        /// Projects a frame indexed [x, y] onto the LEDs.
        /// </summary>
        public byte[] ProjectToRenderArray(Color[,] frame, out byte[] brightness, bool pseudo)
        {
            return Project((x, y) => frame[x, y], frame.GetLength(0), frame.GetLength(1), out brightness);
        }

        private void PositionPoints()
        {
            double width = Engine.FrameSize.Width - 1;
            double height = Engine.FrameSize.Height - 1;
            double minX = device.LedPositions.Min(p => p.X);
            double maxX = device.LedPositions.Max(p => p.X);
            double minY = device.LedPositions.Min(p => p.Y);
            double maxY = device.LedPositions.Max(p => p.Y);
            var points = new PointList();
            foreach (Point p in device.LedPositions)
            {
                if (isPartial)
                    points.Add(new Point(Math.Round(p.X * width / 100), Math.Round(p.Y * height / 100)));
                else
                    points.Add(new Point(Stretch(p.X, minX, maxX, width), Stretch(p.Y, minY, maxY, height)));
            }
            PositionedPoints = points;
        }

        /// <summary>
        /// Maps min to 0 and max to size; a single value goes to the middle.
        /// </summary>
        private static double Stretch(double value, double min, double max, double size)
        {
            return Math.Round(max == min ? size / 2 : (value - min) * size / (max - min));
        }

        private byte[] Project(Func<int, int, Color> pixel, int width, int height, out byte[] brightness)
        {
            PointList points = PositionedPoints;
            var colors = new Color[points.Count];
            brightness = new byte[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                colors[i] = Sample(pixel, (int)points[i].X, (int)points[i].Y, width, height);
                brightness[i] = colors[i]?.A ?? 0;
            }
            return Helper.ConvertColorArrayToByteArray(colors, device.ColorSpace);
        }

        /// <summary>
        /// The pixel at the point for MiddlePoint; else the weighted average of the pixels around
        /// it, leaving out those outside the frame and null ones.
        /// </summary>
        private static Color Sample(Func<int, int, Color> pixel, int px, int py, int width, int height)
        {
            if (Engine.EProjectionType == EProjectionType.MiddlePoint)
                return pixel(px, py);
            double r = 0, g = 0, b = 0, a = 0, total = 0;
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    int x = px + dx;
                    int y = py + dy;
                    Color c = x < 0 || y < 0 || x >= width || y >= height ? null : pixel(x, y);
                    if (c == null)
                        continue;
                    double weight = Weight(dx, dy);
                    r += weight * c.R;
                    g += weight * c.G;
                    b += weight * c.B;
                    a += weight * c.A;
                    total += weight;
                }
            }
            if (total == 0)
                return null;
            return new Color((byte)Math.Round(r / total), (byte)Math.Round(g / total), (byte)Math.Round(b / total), (byte)Math.Round(a / total));
        }

        private static double Weight(int dx, int dy)
        {
            double distance = Math.Sqrt(dx * dx + dy * dy);
            switch (Engine.EProjectionType)
            {
                case EProjectionType.Linear:
                    return Math.Max(0, 1 - distance / 3);
                case EProjectionType.Tent:
                    return (1 - Math.Abs(dx) / 3.0) * (1 - Math.Abs(dy) / 3.0);
                case EProjectionType.Gauss:
                    return Math.Exp(-distance * distance / 2);
                default:
                    return 1;
            }
        }
    }
}
