using System;
using System.Linq;
using System.Management;
using System.Windows.Threading;

namespace TSBackground.Common
{
    /// <summary>
    /// Writes trace-format lines to the deployment log folder from a single background consumer, so
    /// callers never block on file I/O.
    /// </summary>
    public static class Logger
    {
        private static volatile System.Collections.Concurrent.BlockingCollection<LogObject> logQueue = new System.Collections.Concurrent.BlockingCollection<LogObject>(new System.Collections.Concurrent.ConcurrentQueue<LogObject>());
        private static System.Collections.Generic.List<LogObject> _logList = new System.Collections.Generic.List<LogObject>();
        private static string _logLocation = string.Empty;
        private const string _logFileName = "Obnotro.TSBackground.log";
        private const string _fileName = "TSBackground.exe";
        private const string _component = "TSBackground";

        /// <summary>
        /// Writes an object to logqueue which is logged async
        /// </summary>
        public static void Log(LogObject obj)
        {
            // Only enqueues; nothing is written until Start has been called.
            logQueue.Add(obj);
        }

        /// <summary>
        /// Starts the async logloop
        /// </summary>
        public static void Start()
        {
            try
            {
                // Runs forever on a pool thread; calling Start twice would give two consumers
                // racing on the same queue and buffer.
                System.Threading.Tasks.Task.Run(() =>
                {
                    while (true)
                    {
                        try
                        {
                            // Blocks until an entry arrives, so the loop does not spin while idle.
                            LogObject obj = logQueue.Take();
                            
                            // Re-resolved for every entry because the log path variable may only
                            // appear partway through the deployment.
                            _logLocation = GetLogLocation();

                            if (string.IsNullOrEmpty(_logLocation))
                            {
                                // With no folder yet, entries are held in memory and kept in
                                // arrival order until a location exists.
                                _logList.Add(obj);
                            }
                            else
                            {
                                // The current entry is buffered after the held ones, and they are
                                // flushed in order so the file stays in chronological order. Each
                                // leaves the buffer once it is written, so a failed append keeps it
                                // and those after it for the next entry, and writes nothing twice.
                                _logList.Add(obj);
                                while (_logList.Count() > 0)
                                {
                                    WriteLog(_logList[0]);
                                    _logList.RemoveAt(0);
                                }
                            }
                        }
                        catch { }
                    }
                });
            }
            catch { }
        }

        private static void WriteLog(
            LogObject log,
            string component = _component,
            string fileName = _fileName,
            string logFileName = _logFileName)
        {
            string thread = Global.Pid;
            string logPath = System.IO.Path.Combine(_logLocation, logFileName);
            // The message is written as is, so text containing the closing marker would break the
            // trace line format.
            string strLogText = $"<![LOG[{log.Message}]LOG]!>" +
                                $"<time=\"{log.Time}\" " +
                                $"date=\"{log.Date}\" " +
                                $"component=\"{component}\" " +
                                $"context=\"\" " +
                                $"type=\"{((int)log.LogLevel).ToString()}\" " +
                                $"thread=\"{thread}\" " +
                                $"file=\"{fileName}\">";

            // Appends one line per call and opens the file each time, so no handle is held open
            // between entries.
            System.IO.File.AppendAllText(logPath, strLogText + Environment.NewLine);
        }

        /// <summary>
        /// Hämtar sökväg för logfilen
        /// I första hand används sökvägen som finns i TS-variabeln _SMSTSLogPath
        /// Om TS-variabeln inte finns men X-disken finns skapas och används X:\Windows\Temp\SMSTSLog
        /// Annars returneras en tom sträng
        /// </summary>
        private static string GetLogLocation()
        {
            // The task sequence variable takes precedence over the fallback folder.
            if (Global.TSVariables.ContainsKey("_SMSTSLogPath"))
            {
                return Global.TSVariables["_SMSTSLogPath"].ToString();
            }

            // The presence of X:\Windows is used as the sign that a fallback folder can be created
            // there.
            if (System.IO.Directory.Exists(@"X:\Windows"))
            {
                System.IO.Directory.CreateDirectory(@"X:\Windows\Temp\SMSTSLog");
                return @"X:\Windows\Temp\SMSTSLog";
            }

            return string.Empty;
            
        }
    }
}
