using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Lanlelor.MS.WP7.Core.ViewModel;

namespace Lanlelor.MS.WP7.Core.View
{
    public class BasePageView : PhoneApplicationPage
    {
        public BasePageView()
        {

        }

        /// <summary>
        /// Base class runs first; the view model is told about parameters only when the query
        /// string has at least one entry and the data context derives from BaseViewModel, then
        /// its OnNavigatedTo hook runs.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (this.NavigationContext.QueryString.Count > 0 && this.DataContext is BaseViewModel)
            {
                (this.DataContext as BaseViewModel).OnNavigatedToWithParams(this.NavigationContext.QueryString);
            }
            if (this.DataContext is BaseViewModel)
            {
                (this.DataContext as BaseViewModel).OnNavigatedTo();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (this.DataContext is BaseViewModel)
            {
                (this.DataContext as BaseViewModel).OnNavigatedFrom();
            }
        }
    }
}
