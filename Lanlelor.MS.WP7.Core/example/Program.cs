// A short example of the library, used as an app uses it: a command, a converter, the storage
// helper, a model's notifications, and navigation with parameters and back.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Data;
using Lanlelor.MS.WP7.Core.Commands;
using Lanlelor.MS.WP7.Core.Converters;
using Lanlelor.MS.WP7.Core.Helpers;
using Lanlelor.MS.WP7.Core.Model;
using Lanlelor.MS.WP7.Core.Services.Navigation;
using Lanlelor.MS.WP7.Core.View;
using Lanlelor.MS.WP7.Core.ViewModel;
using Microsoft.Phone.Controls;

namespace Example
{
    /// <summary>
    /// Under DataContract only members marked DataMember take part in data contract serialization;
    /// in this class that is Text alone, read and written through its property.
    /// </summary>
    [DataContract]
    public class Note : BaseModel
    {
        private string _text;

        [DataMember]
        public string Text
        {
            get { return _text; }
            set
            {
                // The Changing call comes before the field is written and the Changed call after
                // it, so the first is made while _text still holds the old value.
                OnPropertyChanging<Note, string>(n => n.Text);
                _text = value;
                OnPropertyChanged<Note, string>(n => n.Text);
            }
        }
    }

    public class ExampleViewModel : BaseViewModel
    {
        public ExampleViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            // The second lambda is the test for CanExecute: only a null id fails it.
            OpenCommand = new DelegateCommand(id => NavigateWithParamsTo("/ExamplePage.xaml?id={0}", id), id => id != null);
        }

        public DelegateCommand OpenCommand { get; private set; }

        public void Start()
        {
            NavigateTo("/ExamplePage.xaml");
        }

        public void Back()
        {
            NavigateBack();
        }

        public override void OnNavigatedToWithParams(IDictionary<string, string> query)
        {
            // The indexer throws KeyNotFoundException when the query holds no "id" entry.
            Console.WriteLine("OnNavigatedToWithParams: id = {0}", query["id"]);
        }

        public override void OnNavigatedTo()
        {
            Console.WriteLine("OnNavigatedTo");
        }

        public override void OnNavigatedFrom()
        {
            Console.WriteLine("OnNavigatedFrom");
        }
    }

    public class ExamplePage : BasePageView
    {
        public ExamplePage()
        {
            // Every page takes the one view model that Main stores, so Program.ViewModel must be
            // assigned before the first ExamplePage is built, or the page's DataContext is null.
            DataContext = Program.ViewModel;
            InitializeComponent();
        }
    }

    internal static class Program
    {
        internal static ExampleViewModel ViewModel;

        private static void Main()
        {
            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            frame.Navigated += (s, e) => Console.WriteLine("Navigated: {0}", e.Uri);
            ViewModel = new ExampleViewModel(new NavigationService(frame));

            ViewModel.OpenCommand.CanExecuteChanged += (s, e) => Console.WriteLine("CanExecuteChanged");
            // Traced through the constructor's test, null gives False and the boxed 7 gives True.
            Console.WriteLine("CanExecute(null): {0}, CanExecute(7): {1}", ViewModel.OpenCommand.CanExecute(null), ViewModel.OpenCommand.CanExecute(7));
            ViewModel.OpenCommand.RaiseCanExecuteChanged();

            IValueConverter converter = new BooleanToVisibilityConverter();
            Console.WriteLine("Convert(true): {0}, ConvertBack(Collapsed): {1}", converter.Convert(true, typeof(Visibility), null, null), converter.ConvertBack(Visibility.Collapsed, typeof(bool), null, null));

            Note note = new Note();
            note.PropertyChanging += (s, e) => Console.WriteLine("PropertyChanging: {0}", e.PropertyName);
            note.PropertyChanged += (s, e) => Console.WriteLine("PropertyChanged: {0}", e.PropertyName);
            note.Text = "Buy milk";

            IOStorageHelper.SaveData("note.xml", note);
            Console.WriteLine("ReadData: {0}", IOStorageHelper.ReadData<Note>("note.xml").Text);
            IOStorageHelper.SaveFile("files", "data.bin", new byte[] { 1, 2, 3 });
            Console.WriteLine("ReadFile: {0}", string.Join(",", IOStorageHelper.ReadFile("files", "data.bin")));
            // missing.bin is never saved, so the second value shows what ReadFile returns for a
            // file that is absent.
            Console.WriteLine("ElementExists: {0}, missing file is null: {1}", IOStorageHelper.ElementExists("files", "data.bin"), IOStorageHelper.ReadFile("files", "missing.bin") == null);

            // Start comes first, so the page opened by Execute(7) has an earlier page behind it
            // for the first Back to return to.
            ViewModel.Start();
            ViewModel.OpenCommand.Execute(7);
            ViewModel.Back();
            // Nothing is left to go back to: ignored.
            ViewModel.Back();
        }
    }
}
