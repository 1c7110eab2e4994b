/*
 * Drives the VoiceNotes app end to end through the console host. Each test feeds HostLoop a script
 * of commands such as type, tap, wait, back, ok, cancel and no, then checks the printed screens,
 * the notes in isolated storage and the bytes written to the speaker file. The constructor gives
 * every test a fresh start: it clears the static container, the isolated store and the speaker
 * file, and it points the microphone at a known byte pattern. Seed prepares stored notes before
 * the run under test. Timing comes from real waits, so byte counts are checked against ranges
 * worked out from the 32000 bytes per second of 16 kHz 16-bit mono sound.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using Lanlelor.MS.WP7.Core.Services.Navigation;
using Microsoft.Phone.Shell;
using VoiceNotes;
using VoiceNotes.ViewModels;
using WindowsPhone;
using Xunit;

namespace Tests
{
    public class AppTests
    {
        /// <summary>
        /// These 1,200,000 bytes last 37.5 seconds at 32000 bytes per second, enough for the
        /// longest recording. Because 251 is prime, the pattern i*7 mod 251 matches itself only at
        /// shifts that are multiples of 251, so a copy that is shifted or has a gap fails the byte
        /// comparisons.
        /// </summary>
        private static readonly byte[] Voice = Enumerable.Range(0, 1200000).Select(i => (byte)(i * 7 % 251)).ToArray();

        private readonly string _microphone = Path.Combine(Path.GetTempPath(), "voice-notes-microphone.raw");
        private readonly string _speaker = Path.Combine(Path.GetTempPath(), "voice-notes-speaker.raw");

        public AppTests()
        {
            // Each test starts the app as a new process would, with no container of an earlier app.
            typeof(App).GetField("_ioc", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Removing the store means notes and files from an earlier test are gone before the
            // app starts.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            File.WriteAllBytes(_microphone, Voice);
            File.Delete(_speaker);
            Environment.SetEnvironmentVariable("MICROPHONE_INPUT", _microphone);
            Environment.SetEnvironmentVariable("SPEAKER_OUTPUT", _speaker);
        }

        private static string Output(Action action)
        {
            TextWriter standardOutput = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // The console is restored in finally, so an action that throws does not leave
                // later output captured.
                Console.SetOut(standardOutput);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the app on the host with the given input; returns the screens it printed, each
        /// with the messages shown before it.
        /// </summary>
        private static string[] Run(App app, string input)
        {
            Console.SetIn(new StringReader(input));
            // Split leaves in element 0 whatever was printed before the first separator line.
            return Output(() => HostLoop.Run(app)).Split("--------" + Environment.NewLine);
        }

        /// <summary>
        /// Saved notes of half a second each, cut from the same voice, as a first run leaves them.
        /// </summary>
        private static void Seed(params string[] titles)
        {
            Run(new App(), string.Empty);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                for (int i = 0; i < titles.Length; i++)
                {
                    using (IsolatedStorageFileStream file = store.CreateFile("Note" + i + ".mp3"))
                    {
                        // 16000 bytes is half a second at 32000 bytes per second, which is the
                        // length the selection test expects as 00:00:00.5000000.
                        file.Write(Voice, 0, 16000);
                    }
                    App.StoredNotes.Add("Note" + i + ".mp3", titles[i]);
                }
            }
            // The settings are saved so that the next App, started by the test itself, reads the
            // seeded titles.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        private static byte[] ReadNote(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Open))
            {
                MemoryStream bytes = new MemoryStream();
                file.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private static bool NoteExists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(path);
            }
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

            MainPage first = (MainPage)app.RootFrame.Content;
            // Navigating to the same page makes a new MainPage, and going back restores the first
            // instance rather than making another.
            App.IoC.Resolve<INavigationService>().NavigateTo(new Uri("/MainPage.xaml", UriKind.Relative));
            Assert.NotSame(first, app.RootFrame.Content);
            App.IoC.Resolve<INavigationService>().GoBack();
            Assert.Same(first, app.RootFrame.Content);
        }

        [Fact]
        public void RecordWritesTheMicrophoneToADatedFileAndListsIt()
        {
            DateTime now = DateTime.Now;

            string[] screens = Run(new App(), "type 1 Memo\ntap 2\nwait 1.2\ntap 2\n");

            string path = App.StoredNotes.Single(n => n.Value == "Memo").Key;
            Assert.Matches(string.Format(@"^{0}/{1}/{2}/VoiceNote\d\d-\d\d-\d\d\.mp3$", now.Year, now.Month, now.Day), path);
            byte[] note = ReadNote(path);
            // The 1.2-second wait gives at least 1.2 × 32000 = 38400 bytes. The upper bound of
            // 44800 bytes, or 1.4 seconds, leaves room for time spent outside the wait.
            Assert.InRange(note.Length, 38400, 44800);
            Assert.Equal(Voice.Take(note.Length), note);
            Assert.Contains("[2] (Stop)", screens[3]);
            Assert.Contains("MessageBox: : New note has been saved.", screens[4]);
            Assert.Contains("    Memo", screens[5]);
        }

        [Fact]
        public void LongRecordingIsWrittenEveryMegabyteAndAppended()
        {
            App app = new App();
            Run(app, "type 1 Long\ntap 2\nwait 33.3\n");
            MainViewModel viewModel = (MainViewModel)((MainPage)app.RootFrame.Content).DataContext;

            int written = viewModel.WritedBytes;
            Output(() => viewModel.StopRecordCommand.Execute(null));

            byte[] note = ReadNote(App.StoredNotes.Single().Key);
            // 33 one-second buffers of 32000 bytes make 1,056,000 bytes, the smallest whole number
            // of buffers above 1,048,576. The note read after Stop may then hold up to one more
            // buffer's worth beyond that.
            Assert.Equal(33 * 32000, written);
            Assert.InRange(note.Length, written + 1, written + 32000);
            Assert.Equal(Voice.Take(note.Length), note);
        }

        [Fact]
        public void SelectingANoteShowsItsTitleSizeAndLength()
        {
            Seed("Memo");

            string[] screens = Run(new App(), "tap 3\n");

            Assert.Contains("[3] *", screens[2]);
            Assert.Contains("Memo" + Environment.NewLine + "16000" + Environment.NewLine + "00:00:00.5000000", screens[2]);
        }

        [Fact]
        public void PlayPausesResumesAndReturnsToPlayAtTheEnd()
        {
            Seed("Memo");

            string[] screens = Run(new App(), "tap 3\ntap 5\nwait 0.2\ntap 5\nwait 0.3\ntap 5\nwait 0.4\n");

            Assert.Contains("[3] * disabled", screens[3]);
            Assert.Contains("[5] (Pause)", screens[3]);
            Assert.Contains("[3] *" + Environment.NewLine, screens[5]);
            Assert.Contains("[5] (Play)", screens[5]);
            Assert.Contains("[5] (Pause)", screens[7]);
            Assert.Contains("[5] (Play)", screens[8]);
            // The speaker file must hold exactly the note's 16000 bytes in order. The 0.2 s and
            // 0.4 s of playing together cover the 0.5 s note, and the pause between them must
            // neither drop nor repeat sound.
            Assert.Equal(Voice.Take(16000), File.ReadAllBytes(_speaker));
        }

        [Fact]
        public void DeleteSelectedNoteAsksFirst()
        {
            Seed("Memo");

            string[] screens = Run(new App(), "tap 3\ntap 6\ncancel\ntap 6\nok\n");

            Assert.Contains("MessageBox: Memo: Delete note?", screens[3]);
            Assert.Contains("    Memo", screens[3]);
            Assert.Contains("Saved notes can be found here.", screens[4]);
            Assert.False(NoteExists("Note0.mp3"));
            Assert.Empty(App.StoredNotes);
        }

        [Fact]
        public void DeleteNoteFromItsListItemAsksFirst()
        {
            Seed("Milk", "Eggs");

            string[] screens = Run(new App(), "tap 3\ntap 6\nno\ntap 6\nok\n");

            Assert.Contains("MessageBox: Eggs: Delete note?", screens[3]);
            Assert.Contains("    Eggs", screens[3]);
            Assert.DoesNotContain("Eggs", screens[4].Replace("MessageBox: Eggs", string.Empty));
            Assert.False(NoteExists("Note1.mp3"));
            Assert.True(NoteExists("Note0.mp3"));
            Assert.Equal("Milk", App.StoredNotes.Single().Value);
        }

        [Fact]
        public void NotesSurviveARestart()
        {
            Run(new App(), "type 1 Memo\ntap 2\ntap 2\nback\n");

            string[] screens = Run(new App(), string.Empty);

            Assert.Contains("    Memo", screens[1]);
        }

        [Fact]
        public void UnhandledErrorShowsItsMessageSavesAndEndsTheApp()
        {
            // This waits until the next whole second begins. The two recordings, made with no wait
            // between them, then fall within the same second and get the same dated name, which
            // has whole-second resolution, as the pattern in the Record test shows.
            Thread.Sleep(1000 - DateTime.Now.Millisecond);

            string[] screens = Run(new App(), "type 1 A\ntap 2\ntap 2\ntype 1 B\ntap 2\ntap 2\ntap 3\n");

            Assert.Equal(7, screens.Length);
            // The error message ends the output, and a fresh App still lists A, so the notes were
            // saved before the app ended.
            Assert.EndsWith("MessageBox: : An unexpected error occurred." + Environment.NewLine, screens[6]);
            Assert.Contains("    A", Run(new App(), string.Empty)[1]);
        }

        [Fact]
        public void FailedNavigationShowsTheMessageAndSaves()
        {
            App app = new App();
            Run(app, string.Empty);
            App.StoredNotes.Add("Kept.mp3", "Kept");

            // Navigating to a page with no XAML goes through the app's failure handling, which
            // prints the same error message. The title added just before is still saved for the
            // next App.
            string output = Output(() => app.RootFrame.Navigate(new Uri("/Missing.xaml", UriKind.Relative)));

            Assert.Equal("MessageBox: : An unexpected error occurred." + Environment.NewLine, output);
            Assert.Contains("    Kept", Run(new App(), string.Empty)[1]);
        }
    }
}
