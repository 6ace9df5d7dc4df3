using System.Collections.Generic;
using System.Windows;

namespace AimoFX
{
    /// <summary>
    /// Points of a device's LEDs, in LED order.
    /// </summary>
    public class PointList : List<Point>
    {
    }
}
