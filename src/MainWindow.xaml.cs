using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace HealthMonitor
{
    /// <summary>
    /// The program's window. Its first content is the hidden login page; the ApplicationViewModel
    /// built here shows it, or a licence page, once the program has loaded.
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        private NotifyIcon notifyIcon;

        public MainWindow()
        {
            InitializeComponent();

            Navigated += StartApplication;
            Navigated += ShowFreeRunToSignedInUser;
            Navigating += RefuseJournalNavigation;
            Navigate(new LoginView { Visibility = Visibility.Hidden });
        }

        /// <summary>
        /// Runs once, when the login page is the window's content, as ApplicationViewModel expects.
        /// </summary>
        private void StartApplication(object sender, NavigationEventArgs e)
        {
            Navigated -= StartApplication;

            ApplicationViewModel applicationViewModel = new ApplicationViewModel(this);
            // The Emulate commands raise no change notice, so they are made before the free-run
            // panel binds to them.
            applicationViewModel.PopulateFreeRun();
            DataContext = applicationViewModel;
        }

        /// <summary>
        /// Pages change only through ApplicationViewModel, which keeps the page being left in the
        /// journal: going back by key or mouse button would pass by its sign-in and licence checks.
        /// </summary>
        private void RefuseJournalNavigation(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Forward)
                e.Cancel = true;
        }

        /// <summary>
        /// No user is known on the sign-in and licence pages, so the free-run panel stays hidden there.
        /// </summary>
        private void ShowFreeRunToSignedInUser(object sender, NavigationEventArgs e)
        {
            bool signedIn = !(e.Content is LoginView || e.Content is RegistrationView || e.Content is EvaluationRegistrationView);
            ApplyTemplate();
            ((FrameworkElement)Template.FindName("FreeRunPanel", this)).Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a balloon from the program's icon in the notification area.
        /// </summary>
        public void ShowNotification(string title, string text, ToolTipIcon icon)
        {
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                notifyIcon.Icon = System.Drawing.SystemIcons.Application;
                notifyIcon.Text = Title;
                Closed += (sender, e) => notifyIcon.Dispose();
            }
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(5000, title, text, icon);
        }

        /// <summary>
        /// Flashes the window's task-bar button count times, or until the window comes to the
        /// foreground.
        /// </summary>
        public void FlashWindow(uint count)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
            info.hwnd = new WindowInteropHelper(this).Handle;
            info.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            info.uCount = count;
            info.dwTimeout = 0;
            FlashWindowEx(ref info);
        }

        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
    }
}
