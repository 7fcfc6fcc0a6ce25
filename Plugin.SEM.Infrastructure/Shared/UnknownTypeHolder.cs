using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// Takes the place of saved data whose type is no longer known: the element loads without
    /// failing, and its content is kept as it was read and written back unchanged.
    /// </summary>
    public class UnknownTypeHolder : IXmlSerializable
    {
        private string content;

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            content = reader.ReadInnerXml();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteRaw(content ?? string.Empty);
        }
    }
}
