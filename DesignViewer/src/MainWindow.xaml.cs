using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using TSBackground.Common;
using System.IO;

namespace DesignViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The XAML ScaleTransform binds ScaleX and ScaleY to this property, so setting it rescales
        /// the whole main grid.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue",
                              typeof(double),
                              typeof(MainWindow),
                              new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnScaleValueChanged), new CoerceValueCallback(OnCoerceScaleValue)));

        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            MainWindow mainWindow = o as MainWindow;
            if (mainWindow != null)
                return mainWindow.OnCoerceScaleValue((double)value);
            else return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MainWindow mainWindow = o as MainWindow;
            if (mainWindow != null)
                mainWindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0;

            // The floor keeps the view from collapsing on a tiny window. For example, a height of
            // 50 gives 50/580 ≈ 0.086, which is raised to 0.1.
            value = Math.Max(0.1, value);
            return value;
        }

        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {

        }

        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateScale();
        }

        private void CalculateScale()
        {
            // 580 and 936 are the window's design height and width, so scale 1.0 reproduces the
            // design size. The smaller axis ratio wins to keep the aspect ratio. For example, at
            // 1404x870 both ratios are 1.5, and at 936x290 the result is min(1.0, 0.5) = 0.5.
            double yScale = ActualHeight / 580f; //580
            double xScale = ActualWidth / 936f; //936
            double value = Math.Min(xScale, yScale);
            ScaleValue = (double)OnCoerceScaleValue(this.MainGrid, value);

        }

        /// <summary>
        /// The background, the Layout folder and TSVariables.txt are all read relative to the
        /// executable's folder.
        /// </summary>
        private string _rootFolder = System.AppDomain.CurrentDomain.BaseDirectory; 

        private string _gridlist = string.Empty;
        private Dictionary<string, Grid> _namedGrids = new Dictionary<string, Grid>();
        /// <summary>
        /// Keys are case-insensitive. The field is static, so every window shares the same values.
        /// </summary>
        private static ObservableDictionary<string, object> _variables = new ObservableDictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                
        public MainWindow()
        {
            InitializeComponent();
        }

        private void SetBackground()
        {
            string backpath = Path.Combine(_rootFolder, "Backgrounds", "Background.jpg");
            try
            {
                LayoutGrid.Background = new ImageBrush(new BitmapImage(new Uri(backpath)));
            }
            catch (Exception ex)
            {
                // A failed background load is reported and the rest of the build still runs.
                MessageBox.Show("[ERROR] Failed to load background '" + backpath + "', Exception: " + ex.Message);
            }
        }

        private void LoadGrids()
        {
            Global.GetConfig();
            UIElement element;
            // This call sits outside the try, so a missing Layout folder throws here.
            string[] files = Directory.GetFiles(Path.Combine(_rootFolder, "Layout"), "*.xaml", SearchOption.AllDirectories);

            try
            {
                // The first file that fails to load stops all the files after it. Files are
                // stacked in the order Directory.GetFiles returns them.
                foreach (string file in files)
                {
                    using (FileStream s = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        element = XamlReader.Load(s) as FrameworkElement;
                        LayoutGrid.Children.Add(element);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[ERROR] TSBackground.exe failed to load layout, Exception: " + ex.Message);
            }
        }

        private void BuildGridDictionary(FrameworkElement element)
        {
            if (element is Grid)
            {
                Grid grid = element as Grid;
                // LayoutGrid itself is skipped, so only grids loaded from layout files get a
                // checkbox.
                if (!string.IsNullOrEmpty(grid.Name) && !grid.Name.Equals("LayoutGrid"))
                {
                    _namedGrids.Add(grid.Name, grid);
                }

                // Recursion descends only through Grid children. A named grid inside any other
                // panel type is never found, and non-Grid children are simply ignored.
                foreach (object child in grid.Children)
                {
                    BuildGridDictionary(child as FrameworkElement);
                }
            }
        }

        private void MainWnd_Loaded(object sender, RoutedEventArgs e)
        {
            BuildLayoutGrid();
        }

        private void BuildLayoutGrid()
        {
            // DataContext is set again only at the end, once every variable has been added.
            this.DataContext = null;
            // The progress section stays hidden until its checkbox is checked.
            ProgressUI.Visibility = System.Windows.Visibility.Hidden;
            SetBackground();
            LoadGrids();


            FrameworkElement loadedGrid = System.Windows.LogicalTreeHelper.FindLogicalNode(MainGrid, "LayoutGrid") as FrameworkElement;

            BuildGridDictionary(loadedGrid);
            // This is added after the layout scan, and Add throws if a layout file already has a
            // grid named "Progress". Duplicate grid names across layout files throw the same way.
            _namedGrids.Add("Progress", ProgressUI);
            foreach (string gridname in _namedGrids.Keys)
            {
                CheckBox box = new CheckBox()
                {
                    Content = gridname,
                    Margin = new Thickness(2),
                    FontSize = 10
                };
                box.Checked += Box_Checked;
                box.Unchecked += Box_Unchecked;
                SpGridBoxes.Children.Add(box);
            }

            string[] variables = File.ReadAllLines(Path.Combine(_rootFolder, "TSVariables.txt"));
            foreach (string variable in variables)
            { 
                // Every line must contain '='. A line without one makes token[1] throw, and
                // nothing here catches it. Text after a second '=' is dropped.
                string[] token = variable.Split('=');
                string skey = token[0].Trim();
                string sval = token[1].Trim();
                _variables.Add(skey, sval);
            }
            _variables.Add("TSBIpAddress", "10.11.12.13");
            _variables.Add("TSBMacAddress", "AA:BB:CC:00:11:22");
            _variables.Add("TSBElapsedTime", "00:15:16");
            _variables.Add("TSBCurrentAction", 45);
            _variables.Add("TSBFinalAction", 212);            

            // A colour string BrushConverter cannot parse is reported and skips every setting after
            // it. In that case the progress bar colour variables may never be added.
            try
            {
                if (Global.Conf.ContainsKey("ProgressUIBackColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressUIBackColor"]);
                    CircleBigDecoration.SegmentColor = color;

                }
                if (Global.Conf.ContainsKey("ProgressUIForeColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressUIForeColor"]);
                    CircleBigProgress.SegmentColor = color;
                }
                if (Global.Conf.ContainsKey("ProgressUITextColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressUITextColor"]);
                    TbPercentage.Foreground = color;
                }
                if (Global.Conf.ContainsKey("ActivityIndicatorBackColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ActivityIndicatorBackColor"]);
                    CircleSmallDecoration.SegmentColor = color;
                }
                if (Global.Conf.ContainsKey("ProgressTextColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressTextColor"]);
                    ProgressText.Foreground = color;
                }
                if (Global.Conf.ContainsKey("SubProgressTextColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["SubProgressTextColor"]);
                    SubProgressText.Foreground = color;
                }
                if (Global.Conf.ContainsKey("ProgressBarBackColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressBarBackColor"]);
                    _variables.Add("TSBProgressBarBackColor", color);
                }
                else
                {
                    _variables.Add("TSBProgressBarBackColor", Brushes.WhiteSmoke);
                }
                if (Global.Conf.ContainsKey("ProgressBarForeColor"))
                {
                    SolidColorBrush color = (SolidColorBrush)new BrushConverter().ConvertFromString(Global.Conf["ProgressBarForeColor"]);
                    _variables.Add("TSBProgressBarForeColor", color);
                }
                else
                {
                    _variables.Add("TSBProgressBarForeColor", Brushes.Aquamarine);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[ERROR] Failed to load colours, Exception: " + ex.Message);
            }

            this.DataContext = _variables;
        }

        private void Box_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox box = sender as CheckBox;
                if (_gridlist.Split(',').Contains(box.Content.ToString()))
                {
                    _gridlist = string.Join(",", _gridlist.Split(',').Where(name => !name.Equals(box.Content.ToString())));
                    ShowGrids(_gridlist);
                }

            }
        }

        private void Box_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox box = sender as CheckBox;
                if (!_gridlist.Split(',').Contains(box.Content.ToString()))
                {
                    // Each checked name is stored followed by a comma.
                    _gridlist = _gridlist + box.Content.ToString() + ",";
                    ShowGrids(_gridlist);
                }

            }
        }

        private void ShowGrids(string grids)
        {
            grids = grids.TrimEnd(',');
            foreach (string name in _namedGrids.Keys)
            {
                // A grid is visible when its name is an entry of the comma list, and every other
                // grid is hidden. Checking "Progress" gives the list "Progress,".
                _namedGrids[name].Visibility = (grids.Split(',').Contains(name)) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void BtClear_Click(object sender, RoutedEventArgs e)
        {
            // Everything must be emptied before rebuilding, because the rebuild adds the same grid
            // names and keys again.
            _gridlist =string.Empty;            
            _namedGrids.Clear();
            SpGridBoxes.Children.Clear();
            LayoutGrid.Children.Clear();
            _variables.Clear();

            BuildLayoutGrid();
        }
    }
}
