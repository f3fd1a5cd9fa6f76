using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TSBackground.COM;
using TSBackground.Common;

namespace TSBackground
{
    /// <summary>
    /// Interaction logic for App.xaml: the start, the variable monitor and the copy to disk.
    /// </summary>
    public partial class App : Application
    {
        private const string _tsEnvironmentProgId = "Microsoft.SMS.TSEnvironment";
        private static readonly string[] _ownVariables = { "TSBStatus", "TSBBackImage", "_SMSTSLogPath" };
        private readonly Stopwatch _elapsed = Stopwatch.StartNew();
        private bool _hasLoggedNoEnvironment;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Global.Pid = Process.GetCurrentProcess().Id.ToString();
            using (var miniNt = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\MiniNT"))
            {
                Global.IsInPE = miniNt != null;
            }
            Global.GetConfig();
            Logger.Start();
            TsProgressUI.CopyToDisk += TsProgressUI_CopyToDisk;
            TsProgressUI.InitialiseCOM();
            TsProgressUI.ProgressPump();

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();

            Task.Run(() => MonitorVariables(mainWindow));
        }

        /// <summary>
        /// Once a second: reads the task sequence variables the layouts and the window use, sets the
        /// TSB values and updates the window.
        /// </summary>
        private void MonitorVariables(MainWindow mainWindow)
        {
            while (true)
            {
                ReadTsVariables();
                SetTsbValues();
                mainWindow.SetStatus();
                Thread.Sleep(1000);
            }
        }

        private static dynamic OpenTsEnvironment()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID(_tsEnvironmentProgId, true));
        }

        private void ReadTsVariables()
        {
            try
            {
                dynamic tsEnv = OpenTsEnvironment();
                foreach (var name in Global.MonitoredTsVariables.Concat(_ownVariables).ToList())
                {
                    string value = tsEnv.Value[name];
                    if (!string.IsNullOrEmpty(value))
                    {
                        Global.TSVariables[name] = value;
                    }
                }

                Global.TSVariables["TSBCurrentAction"] = (string)tsEnv.Value["_SMSTSNextInstructionPointer"];
                Global.TSVariables["TSBFinalAction"] = (string)tsEnv.Value["_SMSTSInstructionTableSize"];
                Marshal.ReleaseComObject(tsEnv);
            }
            catch (Exception ex)
            {
                // Outside a task sequence this fails every second; it is logged once.
                if (!_hasLoggedNoEnvironment)
                {
                    _hasLoggedNoEnvironment = true;
                    Logger.Log(new LogObject
                    {
                        Message = "'ReadTsVariables', Exception: '" + ex.Message + "' ",
                        LogLevel = LogType.Warning
                    });
                }
            }
        }

        private void SetTsbValues()
        {
            try
            {
                var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                if (adapter != null)
                {
                    var address = adapter.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    Global.TSVariables["TSBIpAddress"] = address == null ? string.Empty : address.Address.ToString();
                    Global.TSVariables["TSBMacAddress"] = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                }

                Global.TSVariables["TSBElapsedTime"] = _elapsed.Elapsed.ToString(@"hh\:mm\:ss");
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'SetTsbValues', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Copies the program's folder, with its subfolders, to the same path on the drive that
        /// the task sequence variable OSDisk names.
        /// </summary>
        private void TsProgressUI_CopyToDisk(object sender, EventArgs e)
        {
            try
            {
                dynamic tsEnv = OpenTsEnvironment();
                string osDisk = tsEnv.Value["OSDisk"];
                Marshal.ReleaseComObject(tsEnv);

                string source = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
                string target = Path.Combine(osDisk + "\\", source.Substring(Path.GetPathRoot(source).Length));
                Directory.CreateDirectory(target);
                foreach (var folder in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(target + folder.Substring(source.Length));
                }
                foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    File.Copy(file, target + file.Substring(source.Length), true);
                }

                Logger.Log(new LogObject
                {
                    Message = "Copied '" + source + "' to '" + target + "'",
                    LogLevel = LogType.Info
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'TsProgressUI_CopyToDisk', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }
    }
}
