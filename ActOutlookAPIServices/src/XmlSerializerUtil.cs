using System.IO;
using System.Xml.Serialization;

namespace Act.Outlook.API.Services
{
    public static class XmlSerializerUtil
    {
        public static void Serialize<T>(string path, T value)
        {
            // File.Create truncates an existing file, so a serialization failure leaves a partial
            // file.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        /// <summary>
        /// The default of T when the file is missing.
        /// </summary>
        public static T Deserialize<T>(string path)
        {
            if (!File.Exists(path))
                return default(T);
            using (var stream = File.OpenRead(path))
            {
                // Malformed content throws InvalidOperationException, and the cast throws if the
                // root type differs.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
