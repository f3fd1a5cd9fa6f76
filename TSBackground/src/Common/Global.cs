using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace TSBackground.Common
{
    /// <summary>
    /// State shared by the window, the COM class, the loggers and the variable monitor. It holds no
    /// WPF-typed member.
    /// </summary>
    public static class Global
    {
        private const string _configFileName = "TSBackground.xml";

        /// <summary>
        /// The settings of TSBackground.xml, by element name.
        /// </summary>
        public static Dictionary<string, string> Conf { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Task sequence variables and the TSB display values; keys are case-insensitive.
        /// </summary>
        public static ObservableDictionary<string, object> TSVariables { get; } = new ObservableDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Names of the task sequence variables that the layouts bind.
        /// </summary>
        public static List<string> MonitoredTsVariables { get; } = new List<string>();

        public static BlockingCollection<TsProgressData> FifoTsProgressData { get; } = new BlockingCollection<TsProgressData>(new ConcurrentQueue<TsProgressData>());

        public static bool IsInPE { get; set; }
        public static bool IsDebugWndOpen { get; set; }
        public static bool IsUsingAdAuthentication { get; set; }
        public static bool HideCircularAnimation { get; set; }
        public static double Scalevalue { get; set; } = 1.0;
        public static string Pid { get; set; } = string.Empty;
        public static string SuccessStepName { get; set; } = string.Empty;

        /// <summary>
        /// Raised by the remote-control side, which this program does not hold.
        /// </summary>
        public static event EventHandler<DebugPressedArg> DebugPressed;

        /// <summary>
        /// Fills Conf anew from TSBackground.xml beside the program: one child element of the root
        /// a setting.
        /// </summary>
        public static void GetConfig()
        {
            Conf.Clear();
            try
            {
                var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _configFileName));
                foreach (var setting in config.Root.Elements())
                {
                    Conf[setting.Name.LocalName] = setting.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'GetConfig', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            SuccessStepName = Conf.ContainsKey("SuccessStepName") ? Conf["SuccessStepName"] : string.Empty;
            HideCircularAnimation = Conf.ContainsKey("HideCircularAnimation") && Conf["HideCircularAnimation"].ToUpper().Equals("TRUE");
            IsUsingAdAuthentication = Conf.ContainsKey("ADGroup") && !string.IsNullOrEmpty(Conf["ADGroup"]);
        }
    }
}
