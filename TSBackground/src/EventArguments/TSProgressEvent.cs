using System;

namespace TSBackground.EventArguments
{
    public class TSProgressEvent : EventArgs
    {
        public string ProgressText { get; set; }
    }
}
