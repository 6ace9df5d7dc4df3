namespace AimoFX
{
    /// <summary>
    /// One pixel of a frame, or the colour of one LED, with its alpha used as brightness.
    /// </summary>
    public class Color
    {
        /// <summary>
        /// Red channel.
        /// </summary>
        public byte R { get; set; }
        /// <summary>
        /// Green channel.
        /// </summary>
        public byte G { get; set; }
        /// <summary>
        /// Blue channel.
        /// </summary>
        public byte B { get; set; }
        /// <summary>
        /// Alpha channel, sent to the devices as brightness.
        /// </summary>
        public byte A { get; set; }

        /// <summary>
        /// A colour from its channels.
        /// </summary>
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}
