// Stand-in for the Windows Phone 7 host: the phone's frame and pages, navigation between pages found
// by their embedded XAML, and the application service that raises the app's lifetime events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<NavigationEventArgs> _backStack = new Stack<NavigationEventArgs>();
        private NavigationEventArgs _current;

        public PhoneApplicationFrame()
        {
            Created = this;
        }

        /// <summary>
        /// The frame that the host navigates to the app's first page: the one the app created last.
        /// </summary>
        internal static PhoneApplicationFrame Created { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>
        /// Opens the page whose embedded XAML the uri's path names, with the uri's query; a uri that
        /// names no page raises NavigationFailed.
        /// </summary>
        public bool Navigate(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                XElement xaml = XamlLoader.Read(assembly, parts[0].TrimStart('/'));
                if (xaml != null)
                {
                    Type type = assembly.GetType(xaml.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value);
                    PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(type);
                    page.NavigationContext = new NavigationContext(parts.Length > 1 ? parts[1] : string.Empty);
                    // The new page's OnNavigatedTo and the Navigated event run before Navigate
                    // returns, whereas navigation on the phone is asynchronous.
                    Show(new NavigationEventArgs(page, source), true);
                    return true;
                }
            }
            // Handled is ignored and nothing is thrown in this stub; Silverlight throws when no
            // handler marks a failed navigation handled.
            if (NavigationFailed != null)
            {
                NavigationFailed(this, new NavigationFailedEventArgs(source, new ArgumentException("No page at " + source)));
            }
            return false;
        }

        public void GoBack()
        {
            Show(_backStack.Pop(), false);
        }

        private void Show(NavigationEventArgs args, bool forward)
        {
            if (_current != null)
            {
                ((PhoneApplicationPage)_current.Content).OnNavigatedFrom(args);
                if (forward)
                {
                    _backStack.Push(_current);
                }
            }
            _current = args;
            Content = args.Content;
            ((PhoneApplicationPage)args.Content).OnNavigatedTo(args);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
        }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public PhoneApplicationPage()
        {
            NavigationContext = new NavigationContext(string.Empty);
        }

        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Loads the embedded XAML of the class into this page, as the phone's XAML build does.
        /// </summary>
        protected void InitializeComponent()
        {
            XamlLoader.LoadComponent(this);
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationContext
    {
        internal NavigationContext(string query)
        {
            QueryString = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The host raises Launching at the start and Closing at the end; this stand-in is never
    /// deactivated, so Activated and Deactivated are not raised.
    /// </summary>
    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Setting this has no effect in this stub; on the phone, Disabled keeps the screen from
        /// locking while the user does nothing.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
        }

        void IApplicationService.StopService()
        {
        }

        internal void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }
        }
    }
}
