using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Automation.Common.Objects
{
    /// <summary>
    /// A dictionary that writes itself as &lt;item key="" value=""/&gt; elements, so it can travel in
    /// task files and debug messages.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty) return;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                var key = (TKey)System.Convert.ChangeType(reader.GetAttribute("key"), typeof(TKey));
                this[key] = (TValue)System.Convert.ChangeType(reader.GetAttribute("value"), typeof(TValue));
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("key", System.Convert.ToString(pair.Key));
                writer.WriteAttributeString("value", System.Convert.ToString(pair.Value));
                writer.WriteEndElement();
            }
        }
    }
}
