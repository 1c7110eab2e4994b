using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using MicroIoc;
using Lanlelor.MS.WP7.Core.Services.Navigation;
using VoiceNotes.Resources;


namespace VoiceNotes
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Created on first use of IoC, not in the constructor, because the navigation service
        /// needs the root frame that InitializePhoneApplication creates.
        /// </summary>
        private static IMicroIocContainer _ioc;

        /// <summary>
        /// MicroIoc
        /// </summary>
        public static IMicroIocContainer IoC
        {
            get
            {
                // Lazy and not locked; all callers are expected on the UI thread.
                if (_ioc == null)
                {
                    _ioc = new MicroIocContainer();
                    // The root frame, not RootVisual: RootVisual is only set once the first
                    // navigation completes (see CompleteInitializePhoneApplication), after the
                    // first page has resolved its view model.
                    _ioc.RegisterInstance<INavigationService>(new NavigationService(((App)Application.Current).RootFrame), null);
                    _ioc.RegisterInstance(new UIStrings());
                }
                return _ioc;
            }
        }

        /// <summary>
        /// Maps a recording's isolated storage path to its title. Entries persist only when
        /// ApplicationSettings.Save runs, which happens on deactivation, closing and error paths.
        /// </summary>
        public static IDictionary<string, string> StoredNotes
        {
            get
            {
                IDictionary<string, string> result;
                // On first access the empty dictionary is added to the settings, so later reads
                // return the same instance and edits to it are what gets saved.
                if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue("StoredNotes",
                    out result))
                {
                    result = new Dictionary<string, string>();
                    IsolatedStorageSettings.ApplicationSettings.Add("StoredNotes", result);
                }
                return result;
            }
        }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Settings are held in memory until saved; without this, notes recorded before a
            // tombstone would be lost.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // The note list is saved even when navigation fails, so recordings made so far survive
            // a crash.
            MessageBox.Show(UIStrings.UnhandledException_msg);
            IsolatedStorageSettings.ApplicationSettings.Save();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Saves before the process may end, so the StoredNotes entries match the audio files
            // already written.
            MessageBox.Show(UIStrings.UnhandledException_msg);
            IsolatedStorageSettings.ApplicationSettings.Save();

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against the frame and its handlers being created twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // Navigated fires once the first page is ready; only then is the frame made the root
            // visual.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
