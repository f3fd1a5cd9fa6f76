using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TSBackground.Common;
using TSBClasses;

namespace TSBackground.Windows
{
    /// <summary>
    /// The debug tools; each button is named after the ButtonCommand it runs.
    /// </summary>
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
        }

        private void DebugWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.IsDebugWndOpen = true;
        }

        private void DebugWindow_Closed(object sender, EventArgs e)
        {
            Global.IsDebugWndOpen = false;
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var command = (ButtonCommand)Enum.Parse(typeof(ButtonCommand), ((Button)sender).Name);
                RunTool(command);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'Tool_Click', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private static void RunTool(ButtonCommand command)
        {
            switch (command)
            {
                case ButtonCommand.BtTaskMgr:
                    Process.Start("taskmgr.exe");
                    break;
                case ButtonCommand.BtCmd:
                    Process.Start("cmd.exe");
                    break;
                case ButtonCommand.BtCmTrace:
                    Process.Start("CMTrace.exe");
                    break;
                case ButtonCommand.BtSmsTsLog:
                    var logFile = Path.Combine(Global.TSVariables["_SMSTSLogPath"].ToString(), "smsts.log");
                    Process.Start("CMTrace.exe", "\"" + logFile + "\"");
                    break;
            }

            Logger.Log(new LogObject
            {
                Message = "Debug tool '" + command + "' was started.",
                LogLevel = LogType.Info
            });
        }
    }
}
