using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using VoiceNotes;
using VoiceNotes.ViewModels;
using WindowsPhone;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        public AppTests()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
        }

        /// <summary>
        /// Runs the app on the host with the given input; returns the screens it printed, each
        /// with the messages shown before it.
        /// </summary>
        private static string[] Run(App app, string input)
        {
            TextWriter standardOutput = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            try
            {
                HostLoop.Run(app);
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            return output.ToString().Split("--------" + Environment.NewLine);
        }

        [Fact]
        public void StartOpensMainPageWithItsViewModel()
        {
            App app = new App();

            string[] screens = Run(app, string.Empty);

            Assert.IsType<MainViewModel>(((MainPage)app.RootFrame.Content).DataContext);
            Assert.IsType<XnaFrameworkDispatcherService>(app.ApplicationLifetimeObjects[0]);
            Assert.IsType<PhoneApplicationService>(app.ApplicationLifetimeObjects[1]);
            Assert.Contains("[2] (Record) disabled", screens[1]);
            Assert.Contains("Saved notes can be found here.", screens[1]);
        }
    }
}
