using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.POIFS.FileSystem;

namespace TormeRa.OutlookStorage
{
    /// <summary>
    /// An Outlook .msg file: an OLE compound file whose properties are streams named
    /// __substg1.0_TTTTYYYY (TTTT the property id, YYYY its type), with one storage per recipient
    /// and per attachment.
    /// </summary>
    public class Message
    {
        public Message(string path)
        {
            DirectoryNode root;
            // POIFS reads the whole file into memory, so the file can be closed at once.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                root = new POIFSFileSystem(stream).Root;
            }
            Subject = ReadString(root, "0037");
            BodyText = ReadString(root, "1000");
            foreach (Entry entry in root)
            {
                var storage = entry as DirectoryEntry;
                if (storage == null) continue;
                if (storage.Name.StartsWith("__recip_version1.0_", StringComparison.Ordinal))
                {
                    Recipients.Add(new Recipient
                    {
                        Type = RecipientType(ReadBytes(storage, "__properties_version1.0")),
                        // The SMTP address when present; otherwise the address in its own type,
                        // which for an Exchange user is an X.500 path.
                        Email = ReadString(storage, "39FE") ?? ReadString(storage, "3003")
                    });
                }
                else if (storage.Name.StartsWith("__attach_version1.0_", StringComparison.Ordinal))
                {
                    Attachments.Add(new Attachment
                    {
                        Filename = ReadString(storage, "3707") ?? ReadString(storage, "3704"),
                        // An attached message or OLE object is a storage, not binary data, and
                        // is listed with size 0.
                        Data = ReadBytes(storage, "__substg1.0_37010102") ?? new byte[0]
                    });
                }
            }
        }

        public string Subject { get; }
        public string BodyText { get; }
        public List<Recipient> Recipients { get; } = new List<Recipient>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>
        /// Reads a string property: Unicode (001F, UTF-16LE) or 8-bit (001E, Windows-1252);
        /// null when the message lacks it.
        /// </summary>
        private static string ReadString(DirectoryEntry storage, string propertyId)
        {
            byte[] data = ReadBytes(storage, "__substg1.0_" + propertyId + "001F");
            Encoding encoding = Encoding.Unicode;
            if (data == null)
            {
                data = ReadBytes(storage, "__substg1.0_" + propertyId + "001E");
                encoding = Encoding.GetEncoding(1252);
            }
            return data == null ? null : encoding.GetString(data).TrimEnd('\0');
        }

        private static byte[] ReadBytes(DirectoryEntry storage, string name)
        {
            if (!storage.HasEntry(name)) return null;
            var document = storage.GetEntry(name) as DocumentEntry;
            if (document == null) return null;
            byte[] data = new byte[document.Size];
            using (var input = new DocumentInputStream(document))
            {
                input.ReadFully(data);
            }
            return data;
        }

        /// <summary>
        /// PR_RECIPIENT_TYPE (0C15, a 32-bit integer) from the recipient's property stream: an
        /// 8-byte header, then 16-byte entries of tag, flags and value.
        /// </summary>
        private static string RecipientType(byte[] properties)
        {
            for (int i = 8; properties != null && i + 16 <= properties.Length; i += 16)
            {
                if (BitConverter.ToUInt32(properties, i) != 0x0C150003) continue;
                switch (BitConverter.ToInt32(properties, i + 8))
                {
                    case 1: return "To";
                    case 2: return "CC";
                    case 3: return "BCC";
                }
            }
            return "To";
        }
    }
}
