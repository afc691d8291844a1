using System.IO;
using System.Xml.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Turns the role's configuration and the report's filter into the text that the role and the
    /// query carry, and back.
    /// </summary>
    public static class SerializationHelper
    {
        public static string SerializeToString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Returns the default of T when the text cannot be read as a T.
        /// </summary>
        public static T DeserializeFromString<T>(string text)
        {
            try
            {
                using (var reader = new StringReader(text))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (System.InvalidOperationException)
            {
                return default(T);
            }
        }
    }
}
