/*
 * Converts objects to and from XML strings with XmlSerializer, building a new serializer for the
 * requested type on each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.Xbox.Samples.Video.Common.Serialization
{
    public static class XmlSerialization
    {
        public static object Deserialize(System.Type typeToFetch, string xmlString)
        {
            XmlSerializer serializer = new XmlSerializer(typeToFetch);
            using (StringReader reader = new StringReader(xmlString))
            {
                // This overload returns an untyped object, which the caller must cast to the
                // requested type.
                return serializer.Deserialize(reader);
            }
        }

        public static T Deserialize<T>(string xmlString) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xmlString))
            {
                // The as-cast returns null if the XML yields an object that is not a T, instead of
                // throwing.
                return serializer.Deserialize(reader) as T;
            }
        }

        public static string Serialize<T>(T item) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // Writing through a StringWriter makes the XML declaration name UTF-16 as its
            // encoding.
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, item);
            return writer.ToString();
        }
    }
}
