// Stand-in for the Windows Phone 7 host: the Silverlight application object, its services and the
// message box, which writes to standard output and reads the answer from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public FrameworkElement RootVisual { get; set; }

        public SilverlightHost Host { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Loads the embedded XAML of the class into this object, as the phone's XAML build does.
        /// </summary>
        protected void InitializeComponent()
        {
            XamlLoader.LoadComponent(this);
        }

        /// <summary>
        /// Returns whether a handler marked the exception handled.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);

        void StopService();
    }

    public class ApplicationServiceContext
    {
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        /// <summary>
        /// With OKCancel one line is read: "ok" is OK, anything else, or no line, Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox: {0}: {1}", caption, messageBoxText);
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return Console.ReadLine() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}
