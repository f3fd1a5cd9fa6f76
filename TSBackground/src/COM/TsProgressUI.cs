/*
 * Receives task sequence progress and dialog callbacks over COM through IProgressUI and turns the
 * progress calls into TsProgressData entries on the shared Global.FifoTsProgressData queue. The
 * static ProgressPump loop takes those entries off one at a time and writes their texts and bar
 * values into Global.TSVariables. InitialiseCOM registers the class so that out-of-process clients
 * reach the instance in this process. Instance flags gate the callbacks: once the success step, an
 * error countdown or a reboot countdown is seen, _overAndOut stops all later progress, and the
 * busy flags drop any call that arrives while another progress call is running. Window work is
 * marshalled onto the WPF application dispatcher.
 */
using Microsoft.Win32;
using ProgressUILib;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using TSBackground.Common;
using TSBackground.EventArguments;
using TSBackground.NativeMethods;

namespace TSBackground.COM
{
    /// <summary>
    /// The Guid gives the CLSID that InitialiseCOM and the registration functions use, and
    /// ComVisible exposes the public methods to COM callers.
    /// </summary>
    [Serializable, Guid("F79474A1-7B80-4A18-BC7B-D3938BD93808")]
    [ProgId("7477C3C1-9742-402b-95D9-180EE228459E"), ComVisible(true)]
    public class TsProgressUI : IProgressUI
    {
        /// <summary>
        /// It is set by the success step, ShowErrorDialog and ShowRebootDialog. Once it is true,
        /// the progress, error and reboot callbacks return early, and nothing here clears it.
        /// </summary>
        private bool _overAndOut;
        /// <summary>
        /// TSBDialog sets this when its uType is 1, and a later ShowErrorDialog then returns
        /// without its countdown.
        /// </summary>
        private bool _hasShownErrorDialog;
        /// <summary>
        /// These busy flags are shared by the progress methods: _showTSProgressBusy by
        /// ShowTSProgress and ShowTSDetailedProgress, and _showActionProgressBusy by the two action
        /// variants. A call that finds either flag set is dropped after logging.
        /// </summary>
        private bool _showTSProgressBusy;
        private bool _showActionProgressBusy;
        /// <summary>
        /// TSBDialog clears this when it opens its window, and Summary_Closed sets it. TSBDialog
        /// polls it to block until the window closes.
        /// </summary>
        private bool _closeDialog;
        /// <summary>
        /// This is static and shared with ProgressPump. It holds the sub bar value last written,
        /// and ProgressPump uses it to reset the bar when a new entry's maximum is below it.
        /// </summary>
        private static double _lastValue;
        /// <summary>
        /// ShowErrorDialog and ShowRebootDialog raise this with the text
        /// "SHOWRESTARTCOUNTDOWN:&lt;seconds&gt;". Because it is static, subscribers hear every
        /// instance.
        /// </summary>
        public static event EventHandler<TSProgressEvent> ProgressArrived;
        /// <summary>
        /// CopyTSBToHdd raises this synchronously.
        /// </summary>
        public static event EventHandler<EventArgs> CopyToDisk;

        /// <summary>
        /// Registers the assembly, then removes the InprocServer32 key that registration writes, so
        /// the CLSID keeps only the LocalServer32 entry made by RegisterFunction. It then registers
        /// the type's class object, so COM clients are handed instances from this running process.
        /// Any failure is logged and swallowed.
        /// </summary>
        public static void InitialiseCOM()
        {
            RegistrationServices regService = new RegistrationServices();

            try
            {
                Type exportedClass = typeof(TsProgressUI);
                Assembly assembly = Assembly.GetAssembly(exportedClass);

                // SetCodeBase records the assembly path, and RegisterAssembly also runs the
                // ComRegisterFunction below.
                regService.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase);
                
                try
                {
                    // A failure here, such as the key not existing, is ignored so that
                    // registration continues.
                    Registry.ClassesRoot.DeleteSubKeyTree($@"CLSID\{{{exportedClass.GUID.ToString()}}}\InprocServer32");
                }
                catch { }

                Guid classGuid = exportedClass.GUID;
                // The returned registration cookie is not kept, so nothing here revokes the
                // registration.
                regService.RegisterTypeForComClients(exportedClass, ref classGuid);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }
        }

        /// <summary>
        /// Called during assembly registration. It builds "{guid}" from the type's GuidAttribute,
        /// for example "{F79474A1-7B80-4A18-BC7B-D3938BD93808}" for this class, and creates
        /// CLSID\{guid}\LocalServer32 under HKEY_CLASSES_ROOT.
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterFunction(Type t)
        {
            AttributeCollection attributes = TypeDescriptor.GetAttributes(t);

            GuidAttribute guidAttribute = attributes[typeof(GuidAttribute)] as GuidAttribute;

            string curId = "{" + guidAttribute.Value + "}";

            using (RegistryKey localServer = Registry.ClassesRoot.CreateSubKey(
                string.Format(@"CLSID\{0}\LocalServer32", curId)))
            {
                // Records the module path as the default value of LocalServer32 so the class can be
                // activated out of process.
                localServer.SetValue(string.Empty, t.Module.FullyQualifiedName);
            }
        }

        /// <summary>
        /// Opens the same LocalServer32 key, which CreateSubKey creates if it is missing, and
        /// deletes its default value. RegistryKey.DeleteValue throws if that value is absent.
        /// </summary>
        [ComUnregisterFunction()]
        public static void UnregisterFunction(Type t)
        {
            AttributeCollection attributes = TypeDescriptor.GetAttributes(t);

            GuidAttribute guidAttribute = attributes[typeof(GuidAttribute)] as GuidAttribute;

            string curId = "{" + guidAttribute.Value + "}";

            using (RegistryKey localServer = Registry.ClassesRoot.CreateSubKey(
                string.Format(@"CLSID\{0}\LocalServer32", curId)))
            {
                localServer.DeleteValue(string.Empty);
            }
        }

        /// <summary>
        /// Queues a top-level step update with empty sub text and a default sub bar of 0 of 100.
        /// The call is dropped without logging when more than 15 entries are waiting, and dropped
        /// after logging when progress is over or another progress call is busy.
        /// </summary>
        [ComVisible(true)]
        public void ShowTSProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, UInt32 uStep, uint uMaxStep)
        {
            if (Global.FifoTsProgressData.Count > 15)
                return;

			string logMsg = $"pszOrgName = '{pszOrgName}', pszTaskSequenceName = '{pszTaskSequenceName}', pszCustomTitle = '{pszCustomTitle}', pszCurrentAction = '{pszCurrentAction}', uStep = '{uStep}', uMaxStep = '{uMaxStep}'";
			OsdLogger.Log(new LogObject(){ Component = nameof(ShowTSProgress), Message = logMsg, LogLevel = LogType.Info });

			if (_overAndOut || _showTSProgressBusy || _showActionProgressBusy)
			{
				_showTSProgressBusy = false;
				return;
			}

            _showTSProgressBusy = true;

            try
            {
                // A case-insensitive match against Global.SuccessStepName ends progress: it hides
                // the progress grid and sets _overAndOut. Returning inside the try skips the final
                // busy reset, but _overAndOut already turns away later progress calls. A null
                // action throws here and is logged.
                if (pszCurrentAction.ToLower().Equals(Global.SuccessStepName.ToLower()))
                {
					Global.TSVariables["TSBProgressGridVisible"] = Visibility.Collapsed;
					
					_overAndOut = true;
					return;
				}
				
				// For example, step 3 of 10 gives a top bar of 3 of 10, which ProgressPump copies
				// to TSBTopProgressBarValue and TSBTopProgressBarMax.
				Global.FifoTsProgressData.Add(new TsProgressData() 
					{
						TopText = pszCurrentAction,
						TopProgressBarStatus = new ProgressBarStatus()
						{
							Value = uStep,
							ValueMax = uMaxStep
						},
						SubText = string.Empty,
						SubProgressBarStatus = new ProgressBarStatus()						
					});
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            _showTSProgressBusy = false;
        }

		/// <summary>
		/// Uses the same gating as ShowTSProgress, with no success-step check. The entry also
		/// carries the action's own text and step counts for the sub bar.
		/// </summary>
		[ComVisible(true)]
        public void ShowActionProgress(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, uint uStep, uint uMaxStep, string pszActionExecInfo, uint uActionExecStep, uint uActionExecMaxStep)
        {
            if (Global.FifoTsProgressData.Count > 15)
                return;

			string logMsg = $"pszOrgName = '{pszOrgName}', pszTaskSequenceName = '{pszTaskSequenceName}', pszCustomTitle = '{pszCustomTitle}', pszCurrentAction = '{pszCurrentAction}', uStep = '{uStep}', uMaxStep = '{uMaxStep}', pszActionExecInfo = '{pszActionExecInfo}', uActionExecStep = '{uActionExecStep}', uActionExecMaxStep = '{uActionExecMaxStep}'";
			OsdLogger.Log(new LogObject(){ Component = nameof(ShowActionProgress), Message = logMsg, LogLevel = LogType.Info });

			if (_overAndOut || _showActionProgressBusy || _showTSProgressBusy)
			{
				_showActionProgressBusy = false;
				return;
			}

            _showActionProgressBusy = true;

            try
            {
                Global.FifoTsProgressData.Add(new TsProgressData()
                {
                    TopText = pszCurrentAction,
                    TopProgressBarStatus = new ProgressBarStatus()
                    {
                        Value = uStep,
                        ValueMax = uMaxStep
                    },
                    SubText = pszActionExecInfo,
                    SubProgressBarStatus = new ProgressBarStatus()
                    {
                        Value = uActionExecStep,
                        ValueMax = uActionExecMaxStep
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            _showActionProgressBusy = false;
        }

        /// <summary>
        /// Only pauses for 25 ms; nothing is closed here.
        /// </summary>
        [ComVisible(true)]
        public void CloseProgressDialog()
        {
            Thread.Sleep(25);
        }

        /// <summary>
        /// Shows no dialog itself. Unless progress is over or TSBDialog has already shown a uType 1
        /// dialog, it ends progress, raises ProgressArrived with the countdown text and blocks the
        /// COM caller for the timeout.
        /// </summary>
        [ComVisible(true)]
        public void ShowErrorDialog(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszErrorMessage, uint uErrorCode, uint uTimeoutInSeconds, int bWillReboot, string pszTaskSequenceStepName)
        {
			if (_overAndOut)
				return;
			
			if (_hasShownErrorDialog)
			{
				return;
			}

			try
            {
				_overAndOut = true;
				ProgressArrived?.Invoke(this, new TSProgressEvent(){ ProgressText = $"SHOWRESTARTCOUNTDOWN:{uTimeoutInSeconds.ToString()}" });
				int i = 0;
				// Sleeps once for each second of the timeout: i runs from 0 to uTimeoutInSeconds -
				// 1, so a timeout of 30 waits about 30 seconds and a timeout of 0 returns at once.
				while(i++ < uTimeoutInSeconds)
				{
					Thread.Sleep(1000);
				}
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            Thread.Sleep(25);
        }

        [ComVisible(true)]
        public void ShowSwapMediaDialog(string pszTaskSequenceName, uint uMediaNumber)
        {
        }

        /// <summary>
        /// Runs the same countdown as ShowErrorDialog, but without the _hasShownErrorDialog check.
        /// </summary>
        [ComVisible(true)]
        public void ShowRebootDialog(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszRebootMessage, uint uTimeoutInSeconds)
        {
			if (_overAndOut)
				return;
			
            try
            {
				_overAndOut = true;
				ProgressArrived?.Invoke(this, new TSProgressEvent(){ ProgressText = $"SHOWRESTARTCOUNTDOWN:{uTimeoutInSeconds.ToString()}" });
				int i = 0;
				while(i++ < uTimeoutInSeconds)
				{
					Thread.Sleep(1000);
				}
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }
        }

        /// <summary>
        /// Runs the native message box on the UI thread, owned by the main window.
        /// Dispatcher.Invoke blocks the caller until the box is dismissed.
        /// </summary>
        [ComVisible(true)]
        public void ShowMessage(string pszText, string pszCaption, uint uType)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IntPtr windowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;

                    Win32.MessageBox(windowHandle, pszText, pszCaption, uType);
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }
        }

        [ComVisible(true)]
        public void ShowMessageEx(string pszText, string pszCaption, uint uType, out int pResult)
        {
            // This value is returned as pResult when the dispatcher call throws, because result
            // keeps it in that case.
            int result = 3;

            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IntPtr windowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    result = Win32.MessageBox(windowHandle, pszText, pszCaption, uType);
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            pResult = result;
        }

        [ComVisible(true)]
        public void ShowTSProgressComplete(string pszOrgName, string pszTaskSequenceName, string pszCustomTitle, string pszCurrentAction, UInt32 uStep, UInt32 uMaxStep)
        {
        }

        /// <summary>
        /// Runs the gather synchronously on the calling thread and logs it at warning level.
        /// </summary>
        [ComVisible(true)]
        public void GatherLocal()
        {
            Logger.Log(new LogObject(){ Message = $"Executing gather process.", LogLevel = LogType.Warning });

            Wmi.Gather gather = new Wmi.Gather();
            gather.ExecuteGather();
        }

        /// <summary>
        /// Raises CopyToDisk on the calling thread, so the COM caller waits for every handler.
        /// </summary>
        [ComVisible(true)]
        public void CopyTSBToHdd()
        {
            Logger.Log(new LogObject(){ Message = $"'{MethodBase.GetCurrentMethod().Name}' was called.", LogLevel = LogType.Warning });
            CopyToDisk.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Shows a topmost Summary window on the UI thread without blocking the dispatcher. It then
        /// blocks the COM caller until the window closes and records whether uType was 1.
        /// </summary>
        [ComVisible(true)]
        public void TSBDialog(string pszText, string pszCaption, string pszButtonText, uint uType, uint uCountDown)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Windows.Summary summary = new Windows.Summary(pszText,
                                                              pszCaption,
                                                              pszButtonText,
                                                              uType,
                                                              uCountDown);
                
                summary.ShowActivated = true;
                summary.Topmost = true;
                // This is reset inside the same Invoke, before Closed is hooked, so a true left by
                // an earlier dialog cannot end the wait below early.
                _closeDialog = false;
                summary.Closed += Summary_Closed;
                summary.Show();
            });

            // Polls every 50 ms on a pool thread while this thread waits on it, so the UI thread
            // stays free to run the window.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (!_closeDialog)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }).Wait();

            // A uType of 1 makes later ShowErrorDialog calls return at once.
            _hasShownErrorDialog = uType == 1;
        }

        private void Summary_Closed(object sender, EventArgs e)
        {
            _closeDialog = true;
        }

        /// <summary>
        /// Starts OsdLogger, so the callback log entries queued earlier are written from now on,
        /// and launches an endless consumer of Global.FifoTsProgressData. Each call starts another
        /// consumer.
        /// </summary>
        public static void ProgressPump()
        {
            Logger.Log(new LogObject()
            {
                Message = $"Starting '{nameof(ProgressPump)}'",
                LogLevel = LogType.Info
            });

            OsdLogger.Start();

            System.Threading.Tasks.Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        // Blocks until an entry arrives, and Take hands each entry to exactly one
                        // consumer.
                        TsProgressData pd = Global.FifoTsProgressData.Take();

                        // If the previous sub value is above this entry's maximum, the sub bar
                        // restarts at 0 instead of taking the new value. For example, a last value
                        // of 80 followed by an entry of 10 of 50 gives 0, and a next entry of 20
                        // of 50 gives 20.
                        if (_lastValue > pd.SubProgressBarStatus.ValueMax)
                        {
                            _lastValue = 0;
                        }
                        else
                        {
                            _lastValue = pd.SubProgressBarStatus.Value;
                        }

                        // The writes run through the pump thread's own dispatcher. Their catch
                        // logs as 'ProgressPump - 1', while 'ProgressPump - 2' covers Take and the
                        // value check.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                        {
                            try
                            {
                                Global.TSVariables["TSBProgressText"] = pd.TopText;
                                Global.TSVariables["TSBTopProgressBarMax"] = pd.TopProgressBarStatus.ValueMax;
                                Global.TSVariables["TSBTopProgressBarValue"] = pd.TopProgressBarStatus.Value;
                                Global.TSVariables["TSBSubProgressText"] = pd.SubText;
                                Global.TSVariables["TSBSubProgressBarMax"] = pd.SubProgressBarStatus.ValueMax;
                                // The sub value comes from _lastValue, not straight from the
                                // entry.
                                Global.TSVariables["TSBSubProgressBarValue"] = _lastValue;
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogObject()
                                {
                                    Message = $"'ProgressPump - 1', Exception: '{ex.Message}' ",
                                    LogLevel = LogType.Error
                                });
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogObject()
                        {
                            Message = $"'ProgressPump - 2', Exception: '{ex.Message}' ",
                            LogLevel = LogType.Error
                        });
                    }

                    // Pauses 20 ms per entry, so at most about 50 updates reach TSVariables each
                    // second.
                    Thread.Sleep(20);
                }

            });
        }

        /// <summary>
        /// Behaves like ShowTSProgress and shares its busy flag. uLevel is only logged, and errors
        /// are logged under 'ShowTSProgress'.
        /// </summary>
        public void ShowTSDetailedProgress(
            string pszOrgName,
            string pszTaskSequenceName,
            string pszCustomTitle, 
            string pszCurrentAction,
            uint uStep, 
            uint uMaxStep,
            uint uLevel)
        {
            if (Global.FifoTsProgressData.Count > 15)
            {
                return;
            }

            string logMsg = $"pszOrgName = '{pszOrgName}', pszTaskSequenceName = '{pszTaskSequenceName}', pszCustomTitle = '{pszCustomTitle}', "
                            + $"pszCurrentAction = '{pszCurrentAction}', uStep = '{uStep}', uMaxStep = '{uMaxStep}', uLevel = '{uLevel}'";

            OsdLogger.Log(new LogObject(){ Component = nameof(ShowTSDetailedProgress), Message = logMsg, LogLevel = LogType.Info });

            if (_overAndOut || _showTSProgressBusy || _showActionProgressBusy)
            {
                _showTSProgressBusy = false;
                return;
            }

            _showTSProgressBusy = true;

            try
            {
                if (pszCurrentAction.ToLower().Equals(Global.SuccessStepName.ToLower()))
                {
                    Global.TSVariables["TSBProgressGridVisible"] = Visibility.Collapsed;
                    
                    _overAndOut = true;
                    return;
                }
                
                Global.FifoTsProgressData.Add(new TsProgressData() 
                    {
                        TopText = pszCurrentAction,
                        TopProgressBarStatus = new ProgressBarStatus()
                        {
                            Value = uStep,
                            ValueMax = uMaxStep
                        },
                        SubText = string.Empty,
                        SubProgressBarStatus = new ProgressBarStatus()						
                    });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'ShowTSProgress',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            _showTSProgressBusy = false;
        }

        /// <summary>
        /// Only logs its arguments.
        /// </summary>
        public void ShowTSDetailedProgressComplete(
            string pszOrgName, 
            string pszTaskSequenceName, 
            string pszCustomTitle,
            string pszCurrentAction, 
            uint uStep, 
            uint uMaxStep, 
            uint uLevel)
        {
            //For logging and debugging
            string logMsg = $"pszOrgName = '{pszOrgName}', pszTaskSequenceName = '{pszTaskSequenceName}', pszCustomTitle = '{pszCustomTitle}', "
                            + $"pszCurrentAction = '{pszCurrentAction}', uStep = '{uStep}', uMaxStep = '{uMaxStep}', uLevel = '{uLevel}'";

            OsdLogger.Log(new LogObject(){ Component = nameof(ShowTSDetailedProgressComplete), Message = logMsg, LogLevel = LogType.Info });
        }

        /// <summary>
        /// Behaves like ShowActionProgress apart from also logging uLevel. Errors are logged under
        /// 'ShowActionProgress'.
        /// </summary>
        public void ShowActionDetailedProgress(
            string pszOrgName, 
            string pszTaskSequenceName, 
            string pszCustomTitle,
            string pszCurrentAction, 
            uint uStep, 
            uint uMaxStep, 
            string pszActionExecInfo,
            uint uActionExecStep, 
            uint uActionExecMaxStep, 
            uint uLevel)
        {
            if (Global.FifoTsProgressData.Count > 15)
            {
                return;
            }

            string logMsg = $"pszOrgName = '{pszOrgName}', pszTaskSequenceName = '{pszTaskSequenceName}', pszCustomTitle = '{pszCustomTitle}', "
                            + $"pszCurrentAction = '{pszCurrentAction}', uStep = '{uStep}', uMaxStep = '{uMaxStep}', "
                            + $"pszActionExecInfo = '{pszActionExecInfo}', uActionExecStep = '{uActionExecStep}', "
                            + $"uActionExecMaxStep = '{uActionExecMaxStep}', uLevel = '{uLevel}'";

            OsdLogger.Log(new LogObject(){ Component = nameof(ShowActionDetailedProgress), Message = logMsg, LogLevel = LogType.Info });

            if (_overAndOut || _showActionProgressBusy || _showTSProgressBusy)
            {
                _showActionProgressBusy = false;
                return;
            }

            _showActionProgressBusy = true;

            try
            {
                Global.FifoTsProgressData.Add(new TsProgressData()
                {
                    TopText = pszCurrentAction,
                    TopProgressBarStatus = new ProgressBarStatus()
                    {
                        Value = uStep,
                        ValueMax = uMaxStep
                    },
                    SubText = pszActionExecInfo,
                    SubProgressBarStatus = new ProgressBarStatus()
                    {
                        Value = uActionExecStep,
                        ValueMax = uActionExecMaxStep
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject(){ Message = $"'ShowActionProgress',  Exception: '{ex.Message}' ", LogLevel = LogType.Error });
            }

            _showActionProgressBusy = false;
        }
    }
}
