using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Lantedor.Serialization
{
    /// <summary>
    /// XML serialization to strings.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Serializes an object with <see cref="XmlSerializer"/> to compact XML: no indentation,
        /// no xsi/xsd namespace declarations.
        /// </summary>
        /// <param name="instance">The object to serialize.</param>
        /// <param name="type">The type to serialize it as.</param>
        /// <param name="omitXmlDeclaration">True to leave out the <c>&lt;?xml ...?&gt;</c> declaration.</param>
        /// <returns>The XML text.</returns>
        public static string SerializeToCompactXml(object instance, Type type, bool omitXmlDeclaration)
        {
            var serializer = new XmlSerializer(type);
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            var settings = new XmlWriterSettings
            {
                Indent = false,
                OmitXmlDeclaration = omitXmlDeclaration,
                Encoding = new UTF8Encoding(false),
            };
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                serializer.Serialize(writer, instance, namespaces);
            }
            return builder.ToString();
        }
    }
}
