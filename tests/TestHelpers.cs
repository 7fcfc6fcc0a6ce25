using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Model.Project.DataContractResolvers;

namespace Plugin.SEM.Model.Project.Tests
{
    /// <summary>
    /// Saves and loads as the host does: DataContractSerializer with the model's known types and
    /// the model's resolver.
    /// </summary>
    internal static class Xml
    {
        private static DataContractSerializer Serializer<T>()
        {
            return new DataContractSerializer(typeof(T), new DataContractSerializerSettings
            {
                KnownTypes = SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Model.Project"),
                DataContractResolver = new SemDataContractResolver()
            });
        }

        public static string Save<T>(T value)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                Serializer<T>().WriteObject(writer, value);
            }
            return text.ToString();
        }

        public static T Load<T>(string xml)
        {
            using var reader = XmlReader.Create(new StringReader(xml));
            return (T)Serializer<T>().ReadObject(reader);
        }
    }

    internal static class Changes
    {
        /// <summary>
        /// The property names the object raises from now on, in order.
        /// </summary>
        public static List<string> Record(INotifyPropertyChanged source)
        {
            var names = new List<string>();
            source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            return names;
        }
    }
}
