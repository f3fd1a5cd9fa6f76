/*
 * Captured image with its size and an update flag; ShotEvent carries one ShotData as event
 * arguments.
 */
using System;
using System.Drawing;

namespace TSBClasses
{
    [Serializable()]
    public class ShotData
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public Bitmap Image { get; set; }
        public bool IsUpdate { get; set; }

    }

    public class ShotEvent : EventArgs
    {
        public ShotData Shot { get; set; }
    }

}
