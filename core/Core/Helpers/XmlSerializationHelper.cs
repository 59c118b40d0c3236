using System.IO;
using System.Xml.Serialization;

namespace LorraVo.Core.Helpers
{
    /// <summary>
    /// Reads and writes objects as XML files.
    /// </summary>
    public static class XmlSerializationHelper
    {
        public static T Deserialize<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the value to the file, creating its folder.
        /// </summary>
        public static void Serialize<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
