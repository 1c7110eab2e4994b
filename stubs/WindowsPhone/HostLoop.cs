// Stand-in for the Windows Phone 7 host: starts the app as the phone does, draws its page as text
// on standard output and reads the user's commands from standard input until "back" or the end of
// the input, then closes the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;

namespace WindowsPhone
{
    public static class HostLoop
    {
        /// <summary>
        /// Runs the app from its start to its close, or to an exception that no handler marks
        /// handled, which ends it as on the phone.
        /// </summary>
        public static void Run(Application app)
        {
            IsolatedStorageSettings.Unload();
            Microphone.Unload();
            List<IApplicationService> services = app.ApplicationLifetimeObjects.OfType<IApplicationService>().ToList();
            foreach (IApplicationService service in services)
            {
                service.StartService(new ApplicationServiceContext());
            }
            try
            {
                if (Loop(app))
                {
                    PhoneApplicationService.Current.RaiseClosing();
                }
            }
            finally
            {
                foreach (IApplicationService service in services)
                {
                    service.StopService();
                }
            }
        }

        private static bool Loop(Application app)
        {
            Screen screen = new Screen();
            string command = null;
            do
            {
                try
                {
                    if (command == null)
                    {
                        PhoneApplicationService.Current.RaiseLaunching();
                        XElement manifest = XamlLoader.Read(app.GetType().Assembly, "WMAppManifest.xml");
                        string page = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
                        PhoneApplicationFrame.Created.Navigate(new Uri("/" + page, UriKind.Relative));
                    }
                    else
                    {
                        // Timers tick only here, between commands, and during a wait command; a
                        // real DispatcherTimer ticks by itself whenever the UI thread is idle.
                        DispatcherTimer.Pump(TimeSpan.Zero);
                        screen.Do(command);
                    }
                    screen.Draw(app.RootVisual);
                }
                catch (Exception exception)
                {
                    if (!app.RaiseUnhandledException(exception is TargetInvocationException ? exception.InnerException : exception))
                    {
                        return false;
                    }
                }
            }
            while ((command = Console.ReadLine()) != null && command != "back");
            return true;
        }

        /// <summary>
        /// The page as text: each visible element in XAML order; text boxes, buttons and list items
        /// get the number that the commands use.
        /// </summary>
        private class Screen
        {
            private readonly List<FrameworkElement> _controls = new List<FrameworkElement>();

            internal void Draw(FrameworkElement root)
            {
                _controls.Clear();
                List<string> lines = new List<string>();
                Draw(root, lines);
                Console.WriteLine("--------");
                lines.ForEach(Console.WriteLine);
            }

            internal void Do(string command)
            {
                string[] words = command.Split(new[] { ' ' }, 3);
                int number = 0;
                double seconds;
                FrameworkElement control = words.Length > 1 && int.TryParse(words[1], out number) && number >= 1 && number <= _controls.Count ? _controls[number - 1] : null;
                if (words[0] == "wait" && words.Length == 2 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    DispatcherTimer.Pump(TimeSpan.FromSeconds(seconds));
                }
                else if (words[0] == "type" && control is TextBox)
                {
                    if (Enabled(control))
                    {
                        control.SetByUser("Text", words.Length > 2 ? words[2] : string.Empty);
                    }
                }
                else if (words[0] == "tap" && control != null && !(control is TextBox))
                {
                    Tap(control);
                }
                else
                {
                    Console.WriteLine("Commands: type n text, tap n, wait seconds, back");
                }
            }

            private static void Tap(FrameworkElement control)
            {
                control.ReadBindings();
                Button button = control as Button;
                ListBox list = control.Parent as ListBox;
                if (!Enabled(control))
                {
                    return;
                }
                if (button != null)
                {
                    button.Command.Execute(button.CommandParameter);
                }
                else if (list.SelectedItem != control.DataContext)
                {
                    list.SetByUser("SelectedItem", control.DataContext);
                }
            }

            private static bool Enabled(FrameworkElement element)
            {
                Button button = element as Button;
                // CanExecute is asked again at each draw and each tap, whereas a Silverlight
                // button asks again only when the command raises CanExecuteChanged.
                return element.IsEnabled && (element.Parent == null || Enabled(element.Parent))
                    && (button == null || button.Command == null || button.Command.CanExecute(button.CommandParameter));
            }

            private string Number(FrameworkElement control)
            {
                _controls.Add(control);
                return string.Format("[{0}] ", _controls.Count);
            }

            private void Draw(object content, List<string> lines)
            {
                FrameworkElement element = content as FrameworkElement;
                if (element == null)
                {
                    return;
                }
                element.ReadBindings();
                if (element.Visibility == Visibility.Collapsed)
                {
                    return;
                }
                string disabled = Enabled(element) ? string.Empty : " disabled";
                if (element is TextBlock)
                {
                    lines.Add(((TextBlock)element).Text);
                }
                else if (element is TextBox)
                {
                    lines.Add(Number(element) + ((TextBox)element).Text + disabled);
                }
                else if (element is Button)
                {
                    lines.Add(Number(element) + "(" + ((Button)element).Content + ")" + disabled);
                }
                else if (element is Panel)
                {
                    foreach (FrameworkElement child in ((Panel)element).Children)
                    {
                        Draw(child, lines);
                    }
                }
                else if (element is ContentControl)
                {
                    Draw(((ContentControl)element).Content, lines);
                }
                else if (element is ListBox)
                {
                    DrawItems((ListBox)element, lines);
                }
            }

            /// <summary>
            /// Each item: its number, * when selected, then its template's lines indented. As on the
            /// phone, a selected item that is no longer among the items is cleared.
            /// </summary>
            private void DrawItems(ListBox list, List<string> lines)
            {
                List<object> items = list.ItemsSource.Cast<object>().ToList();
                if (list.SelectedItem != null && !items.Contains(list.SelectedItem))
                {
                    list.SetByUser("SelectedItem", null);
                }
                foreach (object item in items)
                {
                    FrameworkElement view = list.ItemTemplate.LoadContent();
                    view.Parent = list;
                    view.DataContext = item;
                    lines.Add(Number(view).TrimEnd() + (item == list.SelectedItem ? " *" : string.Empty) + (Enabled(view) ? string.Empty : " disabled"));
                    List<string> parts = new List<string>();
                    Draw(view, parts);
                    lines.AddRange(parts.Select(p => "    " + p));
                }
            }
        }
    }
}
