/*
 * The main window of eBooking. One instance is kept and reused for the next opening by the host
 * (MainWindowFactory). The window passes its size, handle, keys and closing to MainWindowModel,
 * shows the embedded forms of the model and opens the working-hours editor.
 */
using EBooking.WorkingHours;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace EBooking
{
    public partial class MainWindow : Window
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(MainWindow).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(MainWindow).ToString(), "1");

        private MainWindowModel model;
        private bool hostClosing;

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            DataContextChanged += MainWindow_DataContextChanged;
        }

        /// <summary>The window last created; it is reused while it is open (see RecycleMainWindow).</summary>
        public static MainWindow Instance { get; private set; }

        /// <summary>True when the last window can be shown again instead of creating a new one.</summary>
        public static bool RecycleMainWindow()
        {
            return Instance != null && Instance.IsLoaded && !Instance.hostClosing;
        }

        private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (model != null)
            {
                model.ActivateNeeded -= Model_ActivateNeeded;
                model.CloseNeeded -= Model_CloseNeeded;
                model.MainWindowSizeChangeNeeded -= Model_MainWindowSizeChangeNeeded;
            }
            model = DataContext as MainWindowModel;
            if (model != null)
            {
                model.ActivateNeeded += Model_ActivateNeeded;
                model.CloseNeeded += Model_CloseNeeded;
                model.MainWindowSizeChangeNeeded += Model_MainWindowSizeChangeNeeded;
                model.MessageService = (text, caption) => MessageBox.Show(this, text, caption);
                model.MainWindowSize = new Size(ActualWidth, ActualHeight);
                if (IsLoaded)
                {
                    InitModel();
                }
            }
        }

        private void InitModel()
        {
            model.WindowHandle = new WindowInteropHelper(this).Handle;
            model.SavingWindowPositionIsOn = true;
            model.Init(Dispatcher);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                InitModel();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (model != null)
            {
                model.MainWindowSize = e.NewSize;
                model.WindowX1 = Left;
                model.WindowY1 = Top;
                model.WindowX2 = Left + ActualWidth;
                model.WindowY2 = Top + ActualHeight;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (model != null)
            {
                e.Handled = model.MainWindowPreviewKeyDown(e.Key, e.SystemKey);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (model != null)
            {
                if (!hostClosing)
                {
                    model.UserRequestedCloseWindow = true;
                }
                model.SaveConfiguration(new Rect(Left, Top, ActualWidth, ActualHeight));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Closed|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            if (model != null)
            {
                model.MainWindowClosed();
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Model_ActivateNeeded()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        private void Model_CloseNeeded()
        {
            hostClosing = true;
            Close();
        }

        private void Model_MainWindowSizeChangeNeeded(Size size, double left, double top, WindowState state)
        {
            WindowState = state;
            Left = left;
            Top = top;
            Width = size.Width;
            Height = size.Height;
        }

        private void PatientSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededPatientSummary();

        private void UnknownPatientSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededUnknownPatientSummary();

        private void AppointmentsSummary_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededAppointmentsSummary();

        private void ClickDocAppForApprovalSum_Click(object sender, RoutedEventArgs e) => model?.OpenEmbededClickDocAppForApprovalSum();

        /// <summary>Opens the rule-based working-hours editor for the logged user.</summary>
        private void WorkingHours_Click(object sender, RoutedEventArgs e)
        {
            if (model == null)
            {
                return;
            }
            var whModel = new WorkingHoursMainModel(model.WHDataManager, model.LoginInfo.AisUserId.ToString(), model);
            var window = new WorkingHoursWindow() { Owner = this, DataContext = whModel };
            whModel.Init(Dispatcher);
            window.ShowDialog();
            whModel.Dispose();
        }
    }
}
