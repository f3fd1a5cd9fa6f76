/*
 * Writes log entries to their own log file through one background loop. Log only enqueues, Start
 * runs the loop, and entries wait in _logList until a log folder can be found; they are then
 * written ahead of the current entry. The folder comes from the _SMSTSLogPath task sequence
 * variable, or is X:\Windows\Temp\SMSTSLog when X:\Windows exists. Each line takes its component
 * from the entry itself.
 */
using System;
using System.Linq;

namespace TSBackground.Common
{
    public static class OsdLogger
    {
        /// <summary>
        /// A FIFO queue whose Take blocks the loop while it is empty, and to which Log can add from
        /// any thread.
        /// </summary>
        private static volatile System.Collections.Concurrent.BlockingCollection<LogObject> logQueue = new System.Collections.Concurrent.BlockingCollection<LogObject>(new System.Collections.Concurrent.ConcurrentQueue<LogObject>());
        /// <summary>
        /// Only the loop thread touches this. It holds the entries that arrived before any folder
        /// was found.
        /// </summary>
        private static System.Collections.Generic.List<LogObject> _logList = new System.Collections.Generic.List<LogObject>();
        private static string _logLocation = string.Empty;
        private const string _logFileName = "Obnotro.OSDMonitoring.log";
        private const string _fileName = "TSBackground.exe";
        private const string _component = "TSBackground";

        public static void Log(LogObject obj)
        {
            logQueue.Add(obj);
        }

        /// <summary>
        /// Each call starts another loop that reads the same queue. Entries logged before the first
        /// call wait in the queue.
        /// </summary>
        public static void Start()
        {
            try
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    while (true)
                    {
                        try
                        {
                            LogObject obj = logQueue.Take();
                            
                            // The location is looked up again for every entry, so writing begins
                            // as soon as the variable or the drive appears.
                            _logLocation = GetLogLocation();

                            if (string.IsNullOrEmpty(_logLocation))
                            {
                                _logList.Add(obj);
                            }
                            else
                            {
                                // Held entries are written first so the file keeps arrival order.
                                if (_logList.Count() > 0)
                                {
                                    foreach (LogObject log in _logList)
                                    {
                                        WriteLog(log);
                                    }

                                    _logList.Clear();
                                }

                                WriteLog(obj);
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
            // Writes one line per entry: the message inside the LOG markers, then the attributes.
            // The thread attribute holds Global.Pid, and Time and Date are the entry's creation
            // stamps.
            string strLogText = $"<![LOG[{log.Message}]LOG]!>" +
                                $"<time=\"{log.Time}\" " +
                                $"date=\"{log.Date}\" " +
                                $"component=\"{log.Component}\" " +
                                $"context=\"\" " +
                                $"type=\"{((int)log.LogLevel).ToString()}\" " +
                                $"thread=\"{thread}\" " +
                                $"file=\"{fileName}\">";

            System.IO.File.AppendAllText(logPath, strLogText + Environment.NewLine);
        }

        private static string GetLogLocation()
        {
            if (Global.TSVariables.ContainsKey("_SMSTSLogPath"))
            {
                return Global.TSVariables["_SMSTSLogPath"].ToString();
            }

            // This is the fallback when the variable is missing. It creates the folder, which does
            // nothing if the folder already exists, and uses it.
            if (System.IO.Directory.Exists(@"X:\Windows"))
            {
                System.IO.Directory.CreateDirectory(@"X:\Windows\Temp\SMSTSLog");
                return @"X:\Windows\Temp\SMSTSLog";
            }

            return string.Empty;
        }
    }
}
