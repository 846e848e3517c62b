using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TormeRa.Cache
{
    /// <summary>
    /// Writes and reads a folder's files as a run of records, each the path and then the text as
    /// BinaryWriter strings (a 7-bit encoded byte length, then UTF-8), up to the end of the stream.
    /// </summary>
    public class FolderCacheSerializer
    {
        public void Write(Stream stream, IEnumerable<FileData> files)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                foreach (var file in files)
                {
                    writer.Write(file.FilePath);
                    writer.Write(file.Text ?? "");
                }
            }
        }

        /// <summary>
        /// Throws when the stream ends inside a record.
        /// </summary>
        public List<FileData> Read(Stream stream)
        {
            var files = new List<FileData>();
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                while (stream.Position < stream.Length)
                    files.Add(new FileData(reader.ReadString(), reader.ReadString()));
            }
            return files;
        }

        /// <summary>
        /// The bytes that Write takes for one file.
        /// </summary>
        public long GetRecordSize(FileData file)
        {
            return GetStringSize(file.FilePath) + GetStringSize(file.Text ?? "");
        }

        private static long GetStringSize(string value)
        {
            long bytes = Encoding.UTF8.GetByteCount(value);
            var prefix = 1;
            for (var rest = bytes >> 7; rest > 0; rest >>= 7)
                prefix++;
            return prefix + bytes;
        }
    }
}
