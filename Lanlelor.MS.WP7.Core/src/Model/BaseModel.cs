/*
 * Base for data-contract models that raise PropertyChanging and PropertyChanged notifications.
 * Each event can be raised by name or by a lambda that selects the property, which the code turns
 * into the property's name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Lanlelor.MS.WP7.Core.Model
{
    [DataContract]
    public class BaseModel : INotifyPropertyChanged, INotifyPropertyChanging
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// For example, a lambda (Person p) =&gt; p.Name raises "Name". A body that is not a member
        /// access, such as a method call, throws ArgumentException, and so does a member access to
        /// a field rather than a property.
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

            // Only the property name is used, so the result matches a call made with the name
            // string.
            OnPropertyChanged(propInfo.Name);
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Extracts the property name with the same rules as the OnPropertyChanged lambda overload.
        /// </summary>
        protected void OnPropertyChanging<TSource, TProperty>(Expression<Func<TSource, TProperty>> propertyLambda)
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

            OnPropertyChanging(propInfo.Name);
        }

        #endregion
    }

    
}
