// Stands in for the CAD host that loads the plug-in, and does the host's part and no more: a main
// window, the host's services (message box, trace log, its window handle, and a sign-in stand-in
// that gives the token and user of App.config), then the plug-in's start. WPF: runs on Windows.
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using IssuesPresentation;
using IssuesProvider;

namespace Host
{
    internal class HostServices : IClientServices
    {
        private readonly Window _window;

        public HostServices(Window window)
        {
            _window = window;
        }

        public void LogMessage(string message, LogSeverity severity = LogSeverity.Info, bool userVisible = false, Exception ex = null)
        {
            Trace.WriteLine(severity + ": " + message + (null == ex ? "" : " " + ex));
        }

        public MessageBoxResult MsgBox(string message, string caption, MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Error)
        {
            return MessageBox.Show(_window, message, caption, btn, image);
        }

        public IntPtr MainWindow
        {
            get { return new WindowInteropHelper(_window).Handle; }
        }

        public string GetToken(string party)
        {
            return ConfigurationManager.AppSettings["Token"];
        }

        public string CurrentUserName
        {
            get { return ConfigurationManager.AppSettings["User"]; }
        }

        public string CurrentUserDisplay
        {
            get { return ConfigurationManager.AppSettings["User"]; }
        }

        // The stand-in's sign-in never changes.
        public event EventHandler<SignInStatusChangedEventArgs> SignInStatusChanged
        {
            add { }
            remove { }
        }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var app = new Application();
            var window = new Window { Title = "Host", Width = 640, Height = 480 };
            window.Show();
            IssuesPlugin.Start(new HostServices(window), null, ConfigurationManager.AppSettings["Repository"]);
            app.Run(window);
        }
    }
}
