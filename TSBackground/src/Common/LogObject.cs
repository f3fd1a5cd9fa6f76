/*
 * One log entry. Date and Time default to the local clock when the object is created, not when it
 * is written.
 */
using System;

namespace TSBackground.Common
{
    public class LogObject
    {
        public string Component { get; set; }
        public string Message { get; set; }
        public LogType LogLevel { get; set; }
        public string Date { get; set; } = DateTime.Now.ToString("MM-dd-yyyy");
        public string Time { get; set; } = DateTime.Now.ToString("HH:mm:ss.ffffff");
    }
}
