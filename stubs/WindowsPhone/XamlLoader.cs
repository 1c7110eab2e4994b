// Stand-in for the Windows Phone 7 host: builds the objects of a XAML file, as the phone's XAML build
// and parser do. Only what the project's views use: element types of the default Silverlight namespace
// and of clr-namespace: ones, properties, events of the root object, x:Name, x:Key, property
// elements, content, {StaticResource} and {Binding}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private readonly object _root;
        private readonly IDictionary<string, object> _names = new Dictionary<string, object>();

        private XamlLoader(object root)
        {
            _root = root;
        }

        /// <summary>
        /// Loads the embedded "ClassName.xaml" of the object's assembly into the object, if there is one.
        /// </summary>
        internal static void LoadComponent(object root)
        {
            XElement xaml = Read(root.GetType().Assembly, root.GetType().Name + ".xaml");
            if (xaml != null)
            {
                new XamlLoader(root).Apply(root, xaml);
            }
        }

        /// <summary>
        /// The embedded file of that name or path, or null.
        /// </summary>
        internal static XElement Read(Assembly assembly, string name)
        {
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("/" + name));
            if (resource == null)
            {
                return null;
            }
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                return XElement.Load(stream);
            }
        }

        internal object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate(this, element.Elements().Single());
            }
            object instance = Activator.CreateInstance(type);
            Apply(instance, element);
            return instance;
        }

        private void Apply(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        _names[attribute.Value] = target;
                    }
                    continue;
                }
                EventInfo handler = target.GetType().GetEvent(name);
                if (handler != null)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, _root, attribute.Value));
                    continue;
                }
                PropertyInfo property = Property(target, name);
                if (attribute.Value.StartsWith("{Binding"))
                {
                    ((FrameworkElement)target).Bindings.Add(new KeyValuePair<PropertyInfo, Binding>(property, ParseBinding(attribute.Value)));
                }
                else
                {
                    property.SetValue(target, Value(attribute.Value, property.PropertyType));
                }
            }

            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    PropertyInfo property = Property(target, name.Substring(name.IndexOf('.') + 1));
                    object collection = property.GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        object value = Create(item);
                        if (collection is IDictionary)
                        {
                            ((IDictionary)collection).Add(item.Attribute(XName.Get("Key", XamlNamespace)).Value, value);
                        }
                        else if (collection is IList)
                        {
                            ((IList)collection).Add(value);
                        }
                        else
                        {
                            property.SetValue(target, value);
                        }
                    }
                }
                else
                {
                    AddContent(target, Create(child));
                }
            }
        }

        /// <summary>
        /// Content goes only into a Panel's Children or a ContentControl's Content. Silverlight
        /// also honours the ContentProperty attribute of other types, such as the Child of a
        /// Border, which this stub fails to cast.
        /// </summary>
        private static void AddContent(object parent, object child)
        {
            FrameworkElement element = (FrameworkElement)child;
            element.Parent = (FrameworkElement)parent;
            if (parent is Controls.Panel)
            {
                ((Controls.Panel)parent).Children.Add(element);
            }
            else
            {
                ((Controls.ContentControl)parent).Content = element;
            }
        }

        private static PropertyInfo Property(object target, string name)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                throw new InvalidOperationException(string.Format("{0} has no property {1}.", target.GetType().Name, name));
            }
            return property;
        }

        /// <summary>
        /// {Binding Path, Key=Value, ...}, where a value may be a {StaticResource Key}.
        /// </summary>
        private Binding ParseBinding(string text)
        {
            Binding binding = new Binding { NameScope = _names };
            string body = text.Substring("{Binding".Length, text.Length - "{Binding".Length - 1);
            foreach (string part in Regex.Split(body, @",(?![^{]*\})").Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    binding.Path = part;
                    continue;
                }
                PropertyInfo property = typeof(Binding).GetProperty(part.Substring(0, equals).Trim());
                property.SetValue(binding, Value(part.Substring(equals + 1).Trim(), property.PropertyType));
            }
            return binding;
        }

        private static object Value(string text, Type type)
        {
            // {StaticResource} is looked up only in Application.Current.Resources here, while
            // Silverlight also searches the resources of the element and of its ancestors before
            // those of the application.
            if (text.StartsWith("{StaticResource "))
            {
                return Application.Current.Resources[text.Substring(16, text.Length - 17).Trim()];
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            // Attribute text goes only through Enum.Parse or through Convert.ChangeType with the
            // invariant culture. Silverlight applies type converters, so text that needs one, such
            // as a Thickness or a Brush, fails here where the phone would convert it.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Element types come from the default namespace or from clr-namespace:Name;assembly=Assembly.
        /// The assembly is loaded when it can be; the type is then looked for in all that are loaded.
        /// </summary>
        private static Type ResolveType(XName name)
        {
            // Only System.Windows and System.Windows.Controls are searched for elements of the
            // default namespace. Silverlight's default XAML namespace also maps others, such as
            // System.Windows.Media and System.Windows.Shapes, whose elements are unknown here.
            string[] spaces = { "System.Windows", "System.Windows.Controls" };
            if (name.NamespaceName.StartsWith("clr-namespace:"))
            {
                string[] parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
                spaces = new[] { parts[0] };
                if (parts.Length > 1)
                {
                    try
                    {
                        Assembly.Load(parts[1].Substring("assembly=".Length));
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string space in spaces)
                {
                    Type type = assembly.GetType(space + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }
    }
}
