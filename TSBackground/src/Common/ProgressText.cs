/*
 * A text with a visibility flag, where the text defaults to empty.
 */
namespace TSBackground.Common
{
    public class ProgressText
    {
        public bool IsVisible { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
