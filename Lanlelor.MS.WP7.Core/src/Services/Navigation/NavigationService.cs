/*
 * Implements navigation by passing calls to the phone frame given to the constructor; a null frame
 * makes each call throw.
 */
using Microsoft.Phone.Controls;
using System;

namespace Lanlelor.MS.WP7.Core.Services.Navigation
{
    public class NavigationService: INavigationService
    {
        PhoneApplicationFrame _rootFrame;

        public NavigationService(PhoneApplicationFrame rootFrame)
        {
            this._rootFrame = rootFrame;
        }

        #region INavigationService Members

        public void NavigateTo(Uri uri)
        {
            // The URI is passed unchanged; BaseViewModel supplies relative page URIs.
            this._rootFrame.Navigate(uri);
        }

        public void GoBack()
        {
            // At the start of the back stack, CanGoBack is false and the call does nothing.
            if (this._rootFrame.CanGoBack)
                this._rootFrame.GoBack();
        }
        #endregion
    }
}
