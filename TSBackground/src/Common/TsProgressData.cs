/*
 * One queued progress update: a top text and bar plus a sub text and bar. These default to empty
 * texts and bars of 0 of 100.
 */
namespace TSBackground.Common
{
    public class TsProgressData
    {
        public string TopText { get; set; } = string.Empty;
        public ProgressBarStatus TopProgressBarStatus { get; set; } = new ProgressBarStatus();
        public string SubText { get; set; } = string.Empty;
        public ProgressBarStatus SubProgressBarStatus { get; set; } = new ProgressBarStatus();
    }
}
