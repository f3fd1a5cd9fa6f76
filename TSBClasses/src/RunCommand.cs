/*
 * Executable and argument text for a run command, both defaulting to empty.
 */
using System;

namespace TSBClasses
{
    [Serializable]
    public class RunCommand
    {
        public string Exe { get; set; } = string.Empty;
        public string Argument { get; set; } = string.Empty;
    }
}
