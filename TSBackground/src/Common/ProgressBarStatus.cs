/*
 * A bar's value and maximum, with the maximum defaulting to 100.
 */
namespace TSBackground.Common
{
    public class ProgressBarStatus
    {
        public double Value { get; set; }
        public double ValueMax { get; set; } = 100;
    }
}
