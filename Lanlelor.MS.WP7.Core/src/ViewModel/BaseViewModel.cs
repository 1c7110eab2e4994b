/*
 * Abstract base for view models. It provides property-change notification, an optional UI strings
 * object, lifecycle hooks with empty bodies, and helpers that build relative URIs and hand them to
 * the injected INavigationService. A page can call the hooks when it is navigated to and from. In
 * that case OnNavigatedToWithParams comes first, and only when the query string has at least one
 * entry; OnNavigatedTo follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Lanlelor.MS.WP7.Core.Services.Navigation;


namespace Lanlelor.MS.WP7.Core.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructor; if it is null, every navigation helper throws
        /// NullReferenceException.
        /// </summary>
        INavigationService _navigationService;

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region UI strings
        /// <summary>
        /// Holds the uiString argument as given; it stays null when the one-argument constructor is
        /// used.
        /// </summary>
        public object StringRes
        {
            get;
            protected set;
        }

        #endregion UI strings

        public BaseViewModel(INavigationService navigationService)
        {
            this._navigationService = navigationService;
        }

        public BaseViewModel(INavigationService navigationService, object uiString)
            : this(navigationService)
        {
            this.StringRes = uiString;
        }
        
        /// <summary>
        /// The query maps parameter names to string values. The default does nothing, so subclasses
        /// override only the hooks they need.
        /// </summary>
        public virtual void OnNavigatedToWithParams(IDictionary<string, string> query)
        {

        }

        public virtual void OnNavigatedTo()
        {

        }

        public virtual void OnNavigatedFrom()
        {

        }
        
        protected void NavigateTo(string path)
        {
            _navigationService.NavigateTo(new Uri(path, UriKind.Relative));
        }

        protected void NavigateTo(string path, string queryString)
        {
            // For example, "/Page.xaml" and "?id=5" give "/Page.xaml?id=5". Every "?" in
            // queryString is removed, not only a leading one.
            var parametrizedPath = path + "?" + queryString.Replace("?","");
            this._navigationService.NavigateTo(new Uri(parametrizedPath, UriKind.Relative));
        }

        protected void NavigateWithParamsTo(string path, params object[] parameters)
        {
            // path is a composite format string: for example, "/Detail.xaml?id={0}" with 7 gives
            // "/Detail.xaml?id=7". The values are inserted without URL escaping.
            string prepareUri = string.Format(path, parameters);
            this._navigationService.NavigateTo(new Uri(prepareUri, UriKind.Relative));
        }

        protected void NavigateBack()
        {
            _navigationService.GoBack();
        }
        
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Like BaseModel, this turns a member-access lambda into the property name and throws
        /// ArgumentException for any other lambda body or for a field.
        /// </summary>
        protected void OnPropertyChanged<TSource, TProperty>(Expression<Func<TSource, TProperty>> propertyLambda)
        {
            var member = propertyLambda.Body as MemberExpression;

            if (member == null)
            {
                throw new ArgumentException();
            }

            var propInfo = member.Member as PropertyInfo;

            if (propInfo == null)
            {
                throw new ArgumentException();
            }

            OnPropertyChanged(propInfo.Name);
        }

     
    }
}
