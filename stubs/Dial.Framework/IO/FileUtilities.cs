// Stand-in for the maker's Dial.IO library: binary serialization of [Serializable]
// objects (profiles, settings) to files and byte arrays, and file <-> bytes.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dial.IO
{
    public static class FileUtilities
    {
        public static void Serialize(object graph, string fileName)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                new BinaryFormatter().Serialize(stream, graph);
        }

        public static object Deserialize(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return new BinaryFormatter().Deserialize(stream);
        }

        public static byte[] FileToBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public static void BytesToFile(byte[] content, string fileName)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllBytes(fileName, content);
        }
    }

    public static class DataStreamUtilities
    {
        public static object Deserialize(byte[] content)
        {
            using (var stream = new MemoryStream(content))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
