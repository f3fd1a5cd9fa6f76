/*
 * Shows a full-screen background image and a layout read from XAML files, and switches which named
 * grids in that layout are visible according to a status value in Global.TSVariables. The
 * constructor sets the background and loads every layout file into LayoutGrid, first adding the
 * bracketed names in each file to Global.MonitoredTsVariables. The Loaded handler then walks
 * LayoutGrid and records its named grids in _namedGrids, which ShowGrids uses when the public
 * SetStatus sees a new status. A right-click handler or F8 opens a debug window after an AD
 * credential check or a typed password that must decrypt the configured DebugPassword back to
 * itself. ScaleValue follows the window size against a 926 by 520 reference and is copied to
 * Global.Scalevalue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TSBackground.Common;
using TSBackground.Controls;
using TSBackground.EventArguments;
using TSBackground.NativeMethods;
using TSBackground.UserControls;
using TSBackground.Windows;
using TSBClasses.ADAuth;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace TSBackground
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The window most recently opened by OpenDebug or Global_DebugPressed; Global_DebugPressed
        /// closes it through this field while Global.IsDebugWndOpen is set.
        /// </summary>
        private DebugWindow debugWindow;
        /// <summary>
        /// Static AES key and IV, overwritten by MakeKeyAndIV on each DecryptText call, so they
        /// only hold values derived from the last password typed.
        /// </summary>
        private static byte[] _key = null;
        private static byte[] _iv = null;
        /// <summary>
        /// Absolute application base directory; the Layout and Backgrounds folders are resolved
        /// under it, which keeps the image path valid for new Uri in SetBackground.
        /// </summary>
        private string RootFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Grid name to grid, filled once by BuildGridDictionary on load. Add throws on a duplicate
        /// name; the catch in that call logs it and the rest of that grid's children are skipped.
        /// </summary>
        private Dictionary<string, Grid>
            _namedGrids = new Dictionary<string, Grid>();

        /// <summary>
        /// Base64 DebugPassword from config, reread on each right-click in password mode and
        /// checked by PasswordBox_KeyUp.
        /// </summary>
        private string sDebugPassword = string.Empty;
        /// <summary>
        /// Last status passed to ShowGrids, so an unchanged status does not redo the grid
        /// visibility.
        /// </summary>
        private string OldStatus = string.Empty;
        /// <summary>
        /// True until the first SetStatus call that finds variables; gates the one-time hiding of
        /// the first UX window and the ProgressUI check.
        /// </summary>
        private bool FirstSet = true;

        /// <summary>
        ///     Holds the active background filename.
        /// </summary>
        private string activeBackground = string.Empty;

        /// <summary>
        /// Defaults to 1.0 and routes both change and coercion to the static callbacks below, which
        /// forward to the overridable instance methods.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(MainWindow), new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// Applies the instance coercion only when o is a MainWindow; any other object gets the
        /// value back unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            MainWindow mainWindow = o as MainWindow;
            if (mainWindow != null)
            {
                return mainWindow.OnCoerceScaleValue((double) value);
            }

            return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mainWindow = o as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.OnScaleValueChanged((double) e.OldValue, (double) e.NewValue);
            }
        }

        /// <summary>
        /// NaN becomes 1.0 and anything below 0.1 is raised to 0.1, so 0.05 coerces to 0.1 while
        /// 2.5 passes through.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
            {
                return 1.0;
            }

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Mirrors the new scale into Global.Scalevalue so code without a reference to the window
        /// can read it.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
            Global.Scalevalue = newValue;
        }

        public double ScaleValue
        {
            get { return (double) GetValue(ScaleValueProperty); }
            set { SetValue(ScaleValueProperty, value); }
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateScale();
        }

        /// <summary>
        /// Uses the smaller of the width and height ratios against the 926 by 520 layout so the
        /// scaled layout fits both ways. At 1920 by 1080, 1920/926 is about 2.073 and 1080/520
        /// about 2.077, so the scale is about 2.073 and width is the limit.
        /// </summary>
        private void CalculateScale()
        {
            double yScale = ActualHeight / 520.0;
            double scale = Math.Min(ActualWidth / 926.0, yScale);
            // The static callback applies the instance coercion only for a MainWindow; SetValue
            // runs the registered coercion again either way.
            ScaleValue = (double) OnCoerceScaleValue(MainGrid, scale);
        }

        public MainWindow()
        {
            InitializeComponent();

            KeyboardManager.DisableSystemKeys();
#pragma warning disable CC0022 // Should dispose object
            // SystemEvents.DisplaySettingsChanged is static, so the handler re-maximizes this
            // window on every display change.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
#pragma warning restore CC0022 // Should dispose object
            // Runs before LoadGrids; activeBackground is still empty here, so the first call loads
            // an image.
            SetBackground();
            LoadGrids();
            Activate();
            KeyboardManager.F8Pressed += KeyboardManager_F8Pressed;
            Global.DebugPressed += Global_DebugPressed;
            // Topmost is set only outside PE; OpenDebug and Global_DebugPressed clear it again so
            // the debug window can come forward.
            if (!Global.IsInPE)
                Topmost = true;
        }

        /// <summary>
        /// Derives a PBKDF2 stream from the password with 1000 iterations; the first 32 bytes form
        /// the AES-256 key and the next 16 bytes the 128-bit IV, so the IV depends on the password
        /// as well.
        /// </summary>
        private static void MakeKeyAndIV(string password)
        {
            byte[] salt = Encoding.UTF8.GetBytes("<salt-placeholder>");
            int aesKeySizeInBits = 256;
            int blockSizeInBits = 128;
            Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, salt, 1000);
            _key = keyGenerator.GetBytes(aesKeySizeInBits / 8);
            _iv = keyGenerator.GetBytes(blockSizeInBits / 8);
        }

        /// <summary>
        /// Toggles the debug window on Global.IsDebugWndOpen: closes the stored window when set,
        /// otherwise drops Topmost and opens a new one. Dispatcher.Invoke runs both on the window's
        /// UI thread.
        /// </summary>
        private void Global_DebugPressed(object sender, DebugPressedArg e)
        {
            try
            {
                if (Global.IsDebugWndOpen)
                    Dispatcher?.Invoke(new Action(() => debugWindow.Close()));
                else
                    Dispatcher?.Invoke(new Action(() =>
                    {
                        Topmost = false;
                        debugWindow = new DebugWindow();
                        debugWindow.Show();
                    }));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'Global_DebugPressed', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Unsubscribes while the corner handler runs, so an F8 press during the modal AuthBox
        /// cannot start the handler again, then resubscribes. The null event args are fine because
        /// the corner handler never reads them.
        /// </summary>
        private void KeyboardManager_F8Pressed(object sender, FKeyPressesArg e)
        {
            try
            {
                KeyboardManager.F8Pressed -= KeyboardManager_F8Pressed;
                Corner_MouseRightButtonDown(this, null);
                KeyboardManager.F8Pressed += KeyboardManager_F8Pressed;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'KeyboardManager_F8Pressed', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Parses each .xaml under Layout, subfolders included, into a child of LayoutGrid, then
        /// applies optional colors from Global.Conf. One try covers the whole file loop, so an
        /// exception in one file stops the files after it.
        /// </summary>
        private void LoadGrids()
        {
            try
            {
                foreach (var file in Directory.GetFiles(Path.Combine(RootFolder, "Layout"), "*.xaml",
                    SearchOption.AllDirectories))
                {
                    // Runs before parsing so the bracketed names are monitored even when
                    // XamlReader later fails on this file.
                    GetAdditionalVariables(file);

                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        var fe = XamlReader.Load(fs) as FrameworkElement;
                        LayoutGrid.Children.Add(fe);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'LoadGrids - 0', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            // One bad color string throws out of this block, skipping every later color and the
            // two progress bar defaults below.
            try
            {
                if (Global.Conf.ContainsKey("ProgressUIBackColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressUIBackColor"]);
                    CircleBigDecoration.SegmentColor = brush;
                }

                if (Global.Conf.ContainsKey("ProgressUIForeColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressUIForeColor"]);
                    CircleBigProgress.SegmentColor = brush;
                }

                if (Global.Conf.ContainsKey("ProgressUITextColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressUITextColor"]);
                    TbPercentage.Foreground = brush;
                }

                if (Global.Conf.ContainsKey("ActivityIndicatorBackColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ActivityIndicatorBackColor"]);
                    CircleSmallDecoration.SegmentColor = brush;
                }

                if (Global.Conf.ContainsKey("ProgressTextColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressTextColor"]);
                    ProgressText.Foreground = brush;
                }

                if (Global.Conf.ContainsKey("SubProgressTextColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["SubProgressTextColor"]);
                    SubProgressText.Foreground = brush;
                }

                if (Global.Conf.ContainsKey("ProgressBarBackColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressBarBackColor"]);
                    // Stored in TSVariables so layout XAML can bind to it; the TSB prefix keeps it
                    // out of the monitored list in GetAdditionalVariables.
                    Global.TSVariables.Add("TSBProgressBarBackColor", brush);
                }
                else
                {
                    Global.TSVariables.Add("TSBProgressBarBackColor", Brushes.WhiteSmoke);
                }

                if (Global.Conf.ContainsKey("ProgressBarForeColor"))
                {
                    var brush = (SolidColorBrush) new BrushConverter()
                        .ConvertFromString(Global.Conf["ProgressBarForeColor"]);
                    Global.TSVariables.Add("TSBProgressBarForeColor", brush);
                }
                else
                {
                    Global.TSVariables.Add("TSBProgressBarForeColor", Brushes.Aquamarine);
                }

                if (Global.Conf.ContainsKey("WaitSpinnerColor"))
                {
                    WaitSpinner.Foreground =
                        (SolidColorBrush) new BrushConverter().ConvertFromString(Global.Conf["WaitSpinnerColor"]);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "There was a problem loading grids. Exception: [" + ex.Message + "]",
                    LogLevel = LogType.Error
                });
            }

            // Assigned after the loading, even when it failed, so bindings in the loaded XAML
            // resolve against Global.TSVariables.
            DataContext = Global.TSVariables;
        }

        /// <summary>
        /// Captures the text inside each pair of square brackets in the raw file, so a binding path
        /// "[MyVar]" yields MyVar. Names starting with TSB and names already listed are skipped,
        /// and any bracketed text counts, not only bindings.
        /// </summary>
        private void GetAdditionalVariables(string file)
        {
            var regex = new Regex(@"\[([^]]*)\]");
            var text = File.ReadAllText(file);
            var matches = regex.Matches(text);
            foreach (Match match in matches)
            {
                try
                {
                    var result = match.Groups[1].Value;
                    if (!Global.MonitoredTsVariables.Contains(result) && !result.StartsWith("TSB"))
                    {
                        Global.MonitoredTsVariables.Add(result);
                        Logger.Log(new LogObject
                        {
                            Message = "Added '" + result + "' to list of monitored TS Variables",
                            LogLevel = LogType.Info
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogObject
                    {
                        Message = "'GetAdditionalVariables' Exception: [" + ex.Message + "]",
                        LogLevel = LogType.Error
                    });
                }
            }
        }

        /// <summary>
        /// Starts from Backgrounds\Background.jpg and switches to the file named by TSBBackImage
        /// under Backgrounds only if it exists. The case-insensitive compare with activeBackground
        /// avoids reloading the same image on every SetStatus.
        /// </summary>
        private void SetBackground()
        {
            //Get default background path and validate and replace with custom if validated
            var imagePath = Path.Combine(RootFolder, "Backgrounds", "Background.jpg");
            try
            {
                if (Global.TSVariables.ContainsKey("TSBBackImage"))
                {
                    //get file path from variable, check if it's a valid file on the local system, and use that instead if we can
                    var tempImagePath = Path.Combine(RootFolder, "Backgrounds",
                        Global.TSVariables["TSBBackImage"].ToString());
                    if (File.Exists(tempImagePath))
                        imagePath = tempImagePath;
                }

                if (activeBackground.Equals(imagePath, StringComparison.InvariantCultureIgnoreCase))
                {
                    //we matched, nothing to do
                    return;
                }
            }
            catch (Exception ex)
            {
                // After an exception in the first block, loading still goes ahead with whatever
                // imagePath held at that point.
                Logger.Log(new LogObject
                {
                    Message = "'SetBackground - 0', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            try
            {
                MainWnd.Background =
                    new ImageBrush(new BitmapImage(new Uri(imagePath)));
                // Updated only after the brush is built; on failure it keeps its old value, so the
                // next SetStatus tries the same image again and shows another message box.
                activeBackground = imagePath;
                Logger.Log(new LogObject
                {
                    Message = "Set background: [" + imagePath + "]",
                    LogLevel = LogType.Info
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "[ERROR] TSBackground.exe failed to load background '" + imagePath + "', Exception: " +
                              ex.Message,
                    LogLevel = LogType.Error
                });
                MessageBox.Show("[ERROR] TSBackground.exe failed to load background '" + imagePath + "', Exception: " +
                                ex.Message);
            }
        }

        /// <summary>
        /// Invoke runs the update synchronously on the UI thread. Nothing happens until TSVariables
        /// has entries; the first such call does the one-time setup, later calls only switch grids
        /// and refresh the background.
        /// </summary>
        public void SetStatus()
        {
            try
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (Global.TSVariables.Count() == 0)
                            return;

                        if (FirstSet)
                        {
#pragma warning disable CC0022 // Should dispose object
                            if (!Global.IsInPE)
                                Utils.HideFirstUXWnd();
#pragma warning restore CC0022 // Should dispose object

                            // ProgressUI is shown only when the config value is TRUE in any case
                            // and the circular animation is not hidden.
                            if (Global.Conf["ReplaceTSProgressUI"].ToUpper().Equals("TRUE") &&
                                !Global.HideCircularAnimation)
                            {
                                ProgressUI.Visibility = Visibility.Visible;
                                Logger.Log(new LogObject
                                {
                                    Message = "Detected 'ReplaceTSProgressUI' = 'True'",
                                    LogLevel = LogType.Info
                                });
                            }

                            FirstSet = false;
                        }

                        // TSBStatus wins over the StartUpGrids config value; with neither, status
                        // stays empty and the grids are left as they are.
                        var status = string.Empty;

                        if (Global.TSVariables.ContainsKey("TSBStatus"))
                            status = Global.TSVariables["TSBStatus"].ToString().Trim();
                        else if (Global.Conf.ContainsKey("StartUpGrids"))
                            status = Global.Conf["StartUpGrids"].Trim();

                        // FirstSet is already false on the first call, so the first non-empty
                        // status is shown at once; for example "Welcome" differs from the empty
                        // OldStatus and goes to ShowGrids.
                        if (!string.IsNullOrEmpty(status) && !FirstSet && !status.Equals(OldStatus))
                        {
                            ShowGrids(status);
                            OldStatus = status;
                        }

                        // Called on every update so a changed TSBBackImage takes effect;
                        // SetBackground returns early when the path is unchanged.
                        SetBackground();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogObject
                        {
                            Message = "There was a problem setting status. Exception: [" + ex.Message + "]",
                            LogLevel = LogType.Error
                        });
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "There was a problem setting status. Exception: [" + ex.Message + "]",
                    LogLevel = LogType.Error
                });
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // This forces the window to resize itself to the display size, so that images will always fill the background in full screen when using 100% scaling.
                WindowState = WindowState.Normal;
                // Going through Normal first makes the second assignment an actual change, so the
                // window maximizes again at the new display size.
                WindowState = WindowState.Maximized;

                Logger.Log(new LogObject
                {
                    Message = "'SystemEvents_DisplaySettingsChanged' was triggered.",
                    LogLevel = LogType.Info
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'SystemEvents_DisplaySettingsChanged', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Uses a substring test, so status "Welcome Progress" shows grids named Welcome and
        /// Progress and also one named Pro. Others get Hidden rather than Collapsed, so they keep
        /// their layout space.
        /// </summary>
        private void ShowGrids(string grids)
        {
            try
            {
                foreach (var gridname in _namedGrids.Keys)
                {
                    _namedGrids[gridname].Visibility = grids.Contains(gridname)
                        ? Visibility.Visible
                        : Visibility.Hidden;
                }

                Logger.Log(new LogObject
                {
                    Message = "Set visible Grids = '" + grids + "'",
                    LogLevel = LogType.Info
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'ShowGrids', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Does nothing while a debug window is open. With AD authentication a modal AuthBox
        /// collects credentials; otherwise the password canvas is shown and PasswordBox_KeyUp does
        /// the check.
        /// </summary>
        private void Corner_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Logger.Log(new LogObject
            {
                Message = "User right clicked upper left corner.",
                LogLevel = LogType.Info
            });
            try
            {
                if (Global.IsDebugWndOpen)
                    return;

                if (Global.IsUsingAdAuthentication)
                {
                    var authbox = new AuthBox();
                    
                    authbox.Owner = this;
                    authbox.ShowActivated = true;
                    authbox.ShowDialog();

                    // The short-circuit means AdAuthenticator.AuthenticateServer is called only
                    // when domain, user name and password are all non-empty.
                    if (!string.IsNullOrEmpty(authbox.CredsData.LogonDomain) &&
                        !string.IsNullOrEmpty(authbox.CredsData.UserName) &&
                        !string.IsNullOrEmpty(authbox.CredsData.Password) &&
                        AdAuthenticator.AuthenticateServer(authbox.CredsData))
                        OpenDebug();

                    authbox.Close();
                }
                else
                {
                    sDebugPassword = string.Empty;
                    // A missing or empty DebugPassword leaves the canvas hidden and only logs a
                    // warning, so password mode then cannot open the debug window.
                    if (Global.Conf.ContainsKey("DebugPassword"))
                        sDebugPassword = Global.Conf["DebugPassword"];

                    if (!string.IsNullOrEmpty(sDebugPassword))
                    {
                        passwordCanvas.Visibility = Visibility.Visible;
                        passwordBox.Focus();
                    }
                    else
                    {
                        Logger.Log(new LogObject
                        {
                            Message = "Missing debug password.",
                            LogLevel = LogType.Warning
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'Corner_MouseRightButtonDown', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only Return is handled; the else pairs with the inner password test, so other keys do
        /// nothing. DecryptText builds the key from the typed text and decrypts the stored value,
        /// so the check passes only when the stored text is the password encrypted under a key from
        /// itself. Otherwise the canvas is hidden, the box cleared and the attempt logged.
        /// </summary>
        private void PasswordBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                    if (passwordBox.Password.Equals(DecryptText(sDebugPassword)) &&
                        !string.IsNullOrEmpty(sDebugPassword))
                        try
                        {
                            OpenDebug();
                        }
                        catch
                        {
                        }
                    else
                    {
                        passwordCanvas.Visibility = Visibility.Hidden;
                        passwordBox.Clear();
                        Logger.Log(new LogObject
                        {
                            Message = "Detected wrong debug password.",
                            LogLevel = LogType.Error
                        });
                    }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'PasswordBox_KeyUp', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// The password box and canvas are reset only in password mode, since the AD path never
        /// showed them. Setting Global.IsDebugWndOpen makes the corner handler ignore later clicks.
        /// </summary>
        private void OpenDebug()
        {
            try
            {
                if (!Global.IsUsingAdAuthentication)
                {
                    passwordBox.Clear();
                    passwordCanvas.Visibility = Visibility.Hidden;
                }
                Topmost = false;
                debugWindow = new DebugWindow();
                debugWindow.Show();
                Global.IsDebugWndOpen = true;
                Logger.Log(new LogObject
                {
                    Message = "Entered debug mode.",
                    LogLevel = LogType.Info
                });
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'OpenDebug', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// On every activation, passes the window to Utils.MoveWndToZ when running in PE or when
        /// CcmExec.exe exists under the Windows folder's CCM directory.
        /// </summary>
        private void MainWnd_Activated(object sender, EventArgs e)
        {
            try
            {
                var ccmExecPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "CCM",
                    "CcmExec.exe");
                if (Global.IsInPE || File.Exists(ccmExecPath))
                    Utils.MoveWndToZ(this);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'MainWnd_Activated', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        /// <summary>
        /// Recurses only through Grid children; any other element ends its branch, so a named Grid
        /// inside a non-Grid container is not recorded. Children that are not FrameworkElements
        /// arrive as null and stop there, and unnamed grids are walked but not stored.
        /// </summary>
        private void BuildGridDictionary(FrameworkElement element)
        {
            try
            {
                var grid = element as Grid;
                if (grid != null)
                {
                    if (!string.IsNullOrEmpty(grid.Name) && !grid.Name.Equals("LayoutGrid"))
                        _namedGrids.Add(grid.Name, grid);

                    foreach (var child in grid.Children)
                        BuildGridDictionary(child as FrameworkElement);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'BuildGridDictionary', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void MainWnd_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribes first so this setup runs once even if Loaded is raised again.
                Loaded -= MainWnd_Loaded;

                Utils.MoveWndToZ(this);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'MainWnd_Loaded - 0', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            try
            {
                // Runs after the constructor added the layout files to LayoutGrid, so their grids
                // are found; FindLogicalNode searches MainGrid's logical tree by name.
                var rootElement = LogicalTreeHelper.FindLogicalNode(MainGrid, "LayoutGrid") as FrameworkElement;
                BuildGridDictionary(rootElement);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'MainWnd_Loaded - 0', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            Logger.Log(new LogObject
            {
                Message = "MainWnd was loaded.",
                LogLevel = LogType.Info
            });
        }

        /// <summary>
        /// Empty input gives an empty string. Otherwise the text is Base64-decoded, AES-decrypted
        /// with the key from the typed password, and read byte by byte until ReadByte returns -1.
        /// Encoding.Unicode decodes UTF-16LE, so the stored plaintext must be UTF-16. A Base64
        /// FormatException is not caught here and reaches the PasswordBox_KeyUp catch, which logs
        /// it and leaves the canvas open.
        /// </summary>
        private string DecryptText(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return string.Empty;

            // Key and IV should match those used to encrypt data
            MakeKeyAndIV(passwordBox.Password);

            try
            {
                using (var cryptoProvider = new AesCryptoServiceProvider())
                {
                    using (var decryptor = cryptoProvider.CreateDecryptor(_key, _iv))
                    {
                        using (var encryptedStream = new MemoryStream(Convert.FromBase64String(encryptedText)))
                        {
                            using (var decryptStream = new CryptoStream(encryptedStream, decryptor, CryptoStreamMode.Read))
                            {
                                var decryptedStream = new List<byte>();
                                int nextByte;
                                do
                                {
                                    nextByte = decryptStream.ReadByte();
                                    if (nextByte != -1) decryptedStream.Add(Convert.ToByte(nextByte));
                                } while (nextByte != -1);

                                return Encoding.Unicode.GetString(decryptedStream.ToArray());
                            }
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                // A wrong password gives a wrong key, whose decryption fails its padding check;
                // null matches no typed password.
                return null;
            }
        }

        /// <summary>
        /// Takes focus back while the canvas is visible, so keys keep going to the box until Return
        /// hides it or opens the debug window.
        /// </summary>
        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (passwordCanvas.Visibility == Visibility.Visible)
                    passwordBox.Focus();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogObject
                {
                    Message = "'PasswordBox_LostFocus', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }
    }
}
