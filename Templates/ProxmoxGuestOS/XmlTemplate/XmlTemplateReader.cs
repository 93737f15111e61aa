using System.IO;
using System.Xml.Serialization;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate
{
    /// <summary>
    /// Reads and writes XML templates of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The template type</typeparam>
    public static class XmlTemplateReader<T> where T : class
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Reads the XML template in the file <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The template file</param>
        /// <returns>The template</returns>
        public static T DeserializeXmlTemplate(string path)
        {
            using (var reader = File.OpenRead(path))
            {
                return (T)Serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes <paramref name="template"/> to the file <paramref name="path"/>.
        /// </summary>
        /// <param name="template">The template</param>
        /// <param name="path">The template file</param>
        public static void SerializeXmlTemplate(T template, string path)
        {
            using (var writer = File.Create(path))
            {
                Serializer.Serialize(writer, template);
            }
        }
    }
}
