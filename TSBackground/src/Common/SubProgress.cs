/*
 * Holds a running action, two integer bar values with their show flags, and a sub message. The
 * strings default to empty.
 */
namespace TSBackground.Common
{
    public class SubProgress
    {
        public string RunningAction { get; set; } = string.Empty;
        public int Bar1Value { get; set; }
        public int Bar2Value { get; set; }
        public bool ShowBar1 { get; set; }
        public bool ShowBar2 { get; set; }
        public string SubMessage { get; set; } = string.Empty;
    }
}
