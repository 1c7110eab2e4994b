/*
 * Navigation operations that view models depend on.
 */
using System;

namespace Lanlelor.MS.WP7.Core.Services.Navigation
{
    public interface INavigationService
    {
        void NavigateTo(Uri uri);
        void GoBack();
    }
}
