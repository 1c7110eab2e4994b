// Stand-in for the Windows Phone 7 host: the application's settings, kept in memory and written to a
// file in the program's isolated store on Save; each value is read back with its own type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = Load()); }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = _values.TryGetValue(key, out stored);
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        /// <summary>
        /// Only this call writes the file; on the phone, settings are also saved when the app
        /// closes, but this stub saves nothing then.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream stream = store.CreateFile(FileName))
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("Key", pair.Key);
                    writer.WriteAttributeString("Type", pair.Value.GetType().AssemblyQualifiedName);
                    new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Forgets what is in memory, so the next use reads the saved file, as a new run of the
        /// program does.
        /// </summary>
        internal static void Unload()
        {
            _applicationSettings = null;
        }

        private static IsolatedStorageSettings Load()
        {
            IsolatedStorageSettings settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return settings;
                }
                using (IsolatedStorageFileStream stream = store.OpenFile(FileName, FileMode.Open))
                {
                    foreach (XElement setting in XElement.Load(stream).Elements())
                    {
                        DataContractSerializer serializer = new DataContractSerializer(Type.GetType(setting.Attribute("Type").Value));
                        using (XmlReader reader = setting.Elements().Single().CreateReader())
                        {
                            settings._values.Add(setting.Attribute("Key").Value, serializer.ReadObject(reader));
                        }
                    }
                }
            }
            return settings;
        }
    }
}
