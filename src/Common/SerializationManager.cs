/*
 * XML serialization of the settings contracts: to a string, back from it, and a deep copy made by
 * a round trip.
 */
using System.IO;
using System.Xml.Serialization;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Serializes instances to and from XML strings.
    /// </summary>
    public static class SerializationManager
    {
        public static string SerializeInstance<T>(T instance)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, instance);
                return writer.ToString();
            }
        }

        public static T DeserializeInstance<T>(string value)
        {
            using (var reader = new StringReader(value))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T CloneInstance<T>(T instance)
        {
            return DeserializeInstance<T>(SerializeInstance(instance));
        }
    }
}
