/*
 * Code-behind for the main page, whose bindings all come from a MainViewModel resolved from
 * App.IoC.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Audio;
using Lanlelor.MS.WP7.Core.View;
using VoiceNotes.ViewModels;


namespace VoiceNotes
{
    public partial class MainPage : BasePageView
    {
        public MainPage()
        {
            // Set before InitializeComponent, so bindings find the view model as soon as XAML is
            // loaded.
            DataContext = App.IoC.Resolve<MainViewModel>();
            
            InitializeComponent();
        }
    }
}
