// Stand-in for the Windows Phone 7 host: the Silverlight elements that the views use, and their
// bindings, which are read when the screen is drawn or a control is used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class FrameworkElement
    {
        private object _dataContext;

        internal readonly List<KeyValuePair<PropertyInfo, Binding>> Bindings = new List<KeyValuePair<PropertyInfo, Binding>>();

        public FrameworkElement()
        {
            IsEnabled = true;
        }

        public FrameworkElement Parent { get; internal set; }

        /// <summary>
        /// Inherited from the parent unless set here.
        /// </summary>
        public object DataContext
        {
            get { return _dataContext ?? (Parent == null ? null : Parent.DataContext); }
            set { _dataContext = value; }
        }

        public Visibility Visibility { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Bindings are read only when this runs, at a draw or a tap; Silverlight instead updates a
        /// bound property when its source raises PropertyChanged.
        /// </summary>
        internal void ReadBindings()
        {
            foreach (KeyValuePair<PropertyInfo, Binding> binding in Bindings)
            {
                binding.Key.SetValue(this, binding.Value.Read(this, binding.Key.PropertyType));
            }
        }

        /// <summary>
        /// What the user changes; a TwoWay binding of the property writes it back to its source.
        /// </summary>
        internal void SetByUser(string property, object value)
        {
            foreach (KeyValuePair<PropertyInfo, Binding> binding in Bindings)
            {
                if (binding.Key.Name == property)
                {
                    // The source is written at once, even for a TextBox, whose Silverlight binding
                    // writes back only when the box loses focus.
                    binding.Value.Write(this, value);
                }
            }
            GetType().GetProperty(property).SetValue(this, value);
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DataTemplate
    {
        private readonly XamlLoader _loader;
        private readonly XElement _content;

        internal DataTemplate(XamlLoader loader, XElement content)
        {
            _loader = loader;
            _content = content;
        }

        public FrameworkElement LoadContent()
        {
            return (FrameworkElement)_loader.Create(_content);
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new List<FrameworkElement>();
        }

        public IList<FrameworkElement> Children { get; private set; }
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }

    public class ListBox : FrameworkElement
    {
        public IEnumerable ItemsSource { get; set; }

        public object SelectedItem { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay,
        TwoWay
    }

    public class Binding
    {
        internal IDictionary<string, object> NameScope;

        public string Path { get; set; }

        public BindingMode Mode { get; set; }

        public string ElementName { get; set; }

        public IValueConverter Converter { get; set; }

        internal object Read(FrameworkElement target, Type targetType)
        {
            object value = Source(target);
            foreach (string part in Parts())
            {
                // A path part that the value's type lacks throws a NullReferenceException here,
                // while Silverlight leaves such a binding unset without throwing.
                value = value == null ? null : value.GetType().GetProperty(part).GetValue(value);
            }
            if (Converter != null)
            {
                // The converter always gets a null parameter here, whereas Silverlight passes the
                // binding's ConverterParameter.
                value = Converter.Convert(value, targetType, null, CultureInfo.CurrentCulture);
            }
            return targetType == typeof(string) && value != null ? value.ToString() : value;
        }

        internal void Write(FrameworkElement target, object value)
        {
            if (Mode != BindingMode.TwoWay)
            {
                return;
            }
            object source = Source(target);
            string[] parts = Parts();
            for (int i = 0; i < parts.Length - 1; i++)
            {
                source = source.GetType().GetProperty(parts[i]).GetValue(source);
            }
            PropertyInfo property = source.GetType().GetProperty(parts[parts.Length - 1]);
            if (Converter != null)
            {
                value = Converter.ConvertBack(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            property.SetValue(source, value);
        }

        private object Source(FrameworkElement target)
        {
            return ElementName == null ? target.DataContext : NameScope[ElementName];
        }

        private string[] Parts()
        {
            return string.IsNullOrEmpty(Path) ? new string[0] : Path.Split('.');
        }
    }
}
