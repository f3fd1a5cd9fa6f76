/*
 * Holds a single key character and text, with Text defaulting to empty.
 */
using System;

namespace TSBClasses
{
    [Serializable]
    public class TextMessage
    {
        public char key { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
