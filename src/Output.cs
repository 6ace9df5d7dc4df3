using System;

namespace AimoFX
{
    /// <summary>
    /// Console output for messages that a host should see.
    /// </summary>
    static class Output
    {
        /// <summary>
        /// Writes the text as one line to the console.
        /// </summary>
        public static void ToConsole(string text)
        {
            Console.WriteLine(text);
        }
    }
}
