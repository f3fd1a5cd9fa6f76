using System;

namespace TSBClasses
{
    /// <summary>
    /// Normalized coordinates let the receiver scale to its own screen, e.g. XPos 0.5 on a
    /// 1920-wide screen is pixel 960.
    /// </summary>
    [Serializable()]
    public class MouseEvent
    {
        public MouseEventType MouseEventType { get; set; }

        /// <summary>
        /// Normalized coordinate, horizontal, 0.0 .. 1.0
        /// </summary>
        public double XPos { get; set; }
        /// <summary>
        /// Normalized coordinate, vertical, 0.0 .. 1.0
        /// </summary>
        public double YPos { get; set; }
        /// <summary>
        /// ScrollMouseWheel Position 1.0 .. -1.0
        /// </summary>
        public double Amount { get; set; }

    }
}
