/*
 * Tests that a view model's navigation calls reach a phone frame, and that the frame's page hands
 * its navigation events back to that view model. TestViewModel logs each callback into Heard.
 * TestPage binds to the shared static view model. Each test drives calls through the view model
 * and checks the log and the frame's state.
 */
using System.Collections.Generic;
using Lanlelor.MS.WP7.Core.Services.Navigation;
using Lanlelor.MS.WP7.Core.View;
using Lanlelor.MS.WP7.Core.ViewModel;
using Microsoft.Phone.Controls;
using Xunit;

namespace Tests
{
    public class TestViewModel : BaseViewModel
    {
        /// <summary>
        /// Logs callbacks in arrival order: "key=value" per query pair, then "to" or "from"; the
        /// tests compare the whole list.
        /// </summary>
        public readonly List<string> Heard = new List<string>();

        public TestViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        public void Open(string path, string query)
        {
            NavigateTo(path, query);
        }

        public void OpenItem(int id)
        {
            NavigateWithParamsTo("/TestPage.xaml?id={0}", id);
        }

        public void Start()
        {
            NavigateTo("/TestPage.xaml");
        }

        public void Back()
        {
            NavigateBack();
        }

        public override void OnNavigatedToWithParams(IDictionary<string, string> query)
        {
            foreach (KeyValuePair<string, string> pair in query)
            {
                Heard.Add(pair.Key + "=" + pair.Value);
            }
        }

        public override void OnNavigatedTo()
        {
            Heard.Add("to");
        }

        public override void OnNavigatedFrom()
        {
            Heard.Add("from");
        }
    }

    public class TestPage : BasePageView
    {
        public TestPage()
        {
            // Reads the static field, so the field must be set before any navigation creates a
            // page.
            DataContext = NavigationTests.ViewModel;
        }
    }

    public class NavigationTests
    {
        internal static TestViewModel ViewModel;

        private readonly PhoneApplicationFrame _frame = new PhoneApplicationFrame();

        public NavigationTests()
        {
            // xUnit builds a new class instance per test, so each test starts with a fresh frame
            // and an empty log.
            ViewModel = new TestViewModel(new NavigationService(_frame));
        }

        [Fact]
        public void PageHandsItsQueryAndHooksToTheViewModel()
        {
            ViewModel.Start();
            TestPage first = (TestPage)_frame.Content;
            ViewModel.OpenItem(7);
            ViewModel.Back();

            // Start logs "to". OpenItem logs "from" on leaving, then "id=7" and "to" on arriving.
            // Back logs "from" and "to" again.
            Assert.Equal(new[] { "to", "from", "id=7", "to", "from", "to" }, ViewModel.Heard);
            Assert.Same(first, _frame.Content);
        }

        [Fact]
        public void QueryLosesItsQuestionMarkAndBackWithNothingBehindIsIgnored()
        {
            ViewModel.Back();
            ViewModel.Open("/TestPage.xaml", "?a=1");

            // The first Back adds nothing. "?a=1" arrives as "a=1" before "to". No "from" appears,
            // since no page was shown before.
            Assert.Equal(new[] { "a=1", "to" }, ViewModel.Heard);
            Assert.False(_frame.CanGoBack);
        }
    }
}
