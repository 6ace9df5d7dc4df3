using System;

namespace AimoFX
{
    /// <summary>
    /// The order in which a device receives the colour channels of each LED.
    /// </summary>
    public enum ColorSpace
    {
        RGB,
        BGR
    }

    /// <summary>
    /// Byte layout of the colour spaces.
    /// </summary>
    public static class ColorSpaceExtensions
    {
        /// <summary>
        /// Bytes per LED in the colour space: 3 for RGB and BGR.
        /// </summary>
        public static int NumberOfChannels(this ColorSpace colorSpace)
        {
            return 3;
        }

        /// <summary>
        /// Returns the channels of the colour in the order of the colour space. Throws
        /// ArgumentNullException for a null colour.
        /// </summary>
        public static byte[] ToByte(this Color color, ColorSpace colorSpace)
        {
            if (color == null)
                throw new ArgumentNullException(nameof(color));
            if (colorSpace == ColorSpace.BGR)
                return new[] { color.B, color.G, color.R };
            return new[] { color.R, color.G, color.B };
        }
    }
}
