namespace TSBackground.Common
{
    /// <summary>
    /// The number is the type attribute of a trace-format log line.
    /// </summary>
    public enum LogType
    {
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
