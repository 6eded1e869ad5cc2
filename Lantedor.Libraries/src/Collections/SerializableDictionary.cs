using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Lantedor.Collections.Generic
{
    /// <summary>
    /// A dictionary that <see cref="XmlSerializer"/> can write and read: each entry is an
    /// <c>&lt;item&gt;</c> holding a <c>&lt;key&gt;</c> and a <c>&lt;value&gt;</c>, each serialized
    /// with the XmlSerializer of its type.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemElement = "item";
        private const string KeyElement = "key";
        private const string ValueElement = "value";

        /// <summary>The serializer of the keys.</summary>
        private static readonly XmlSerializer s_keySerializer = new XmlSerializer(typeof(TKey));

        /// <summary>The serializer of the values.</summary>
        private static readonly XmlSerializer s_valueSerializer = new XmlSerializer(typeof(TValue));

        /// <inheritdoc />
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the entries from the element the reader is on, adding them to this dictionary.
        /// </summary>
        /// <param name="reader">The reader, on the dictionary's element.</param>
        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                reader.ReadStartElement(ItemElement);
                reader.ReadStartElement(KeyElement);
                var key = (TKey)s_keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement(ValueElement);
                var value = (TValue)s_valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                Add(key, value);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the entries inside the dictionary's element.
        /// </summary>
        /// <param name="writer">The writer, inside the dictionary's element.</param>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                writer.WriteStartElement(ItemElement);
                writer.WriteStartElement(KeyElement);
                s_keySerializer.Serialize(writer, entry.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(ValueElement);
                s_valueSerializer.Serialize(writer, entry.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
