// Part of the stand-ins in this folder: keeps each stand-in's store as an XML file in the folder named by
// STUBS_DATA (unset means the current folder).
using System;
using System.IO;
using System.Xml.Serialization;

namespace Stubs
{
    internal static class XmlStore
    {
        private static string PathOf(string file)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("STUBS_DATA") ?? string.Empty, file);
        }

        /// <summary>
        /// Returns null when the store does not exist yet.
        /// </summary>
        public static T Load<T>(string file) where T : class
        {
            string path = PathOf(file);
            if (!File.Exists(path))
                return null;
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Save<T>(string file, T data)
        {
            using (FileStream stream = File.Create(PathOf(file)))
                new XmlSerializer(typeof(T)).Serialize(stream, data);
        }

        public static T Copy<T>(T data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, data);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }
    }
}
