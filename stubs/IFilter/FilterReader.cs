// Stand-in for EPocalipse.IFilter, a wrapper over the Windows IFilter COM filters that no package
// registry serves. It does the real work itself for Word 97-2003 .doc files, reading the text
// through the document's piece table; for any other type it throws, as the library does when no
// filter is registered for the type.
using System;
using System.IO;
using System.Text;
using NPOI.POIFS.FileSystem;

namespace EPocalipse.IFilter
{
    /// <summary>
    /// A TextReader over the text of a Word 97-2003 document.
    /// </summary>
    public class FilterReader : StringReader
    {
        public FilterReader(string path) : base(ReadDocText(path)) { }

        private static string ReadDocText(string path)
        {
            if (!string.Equals(Path.GetExtension(path), ".doc", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("No filter is available for " + Path.GetExtension(path) + " files");

            DirectoryNode root;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                root = new POIFSFileSystem(stream).Root;
            }
            byte[] word = ReadStream(root, "WordDocument");
            if (BitConverter.ToUInt16(word, 0) != 0xA5EC) throw new InvalidDataException("Not a Word 97-2003 document");
            ushort flags = BitConverter.ToUInt16(word, 0x0A);
            if ((flags & 0x0100) != 0) throw new InvalidDataException("The document is encrypted");
            // fWhichTblStm tells which of the two table streams holds the piece table.
            byte[] table = ReadStream(root, (flags & 0x0200) != 0 ? "1Table" : "0Table");

            // The FIB's fc/lcb pairs follow two arrays whose lengths the FIB gives (csw words,
            // cslw longs); fcClx is the 34th pair.
            int pos = 32;
            pos += 2 + BitConverter.ToUInt16(word, pos) * 2;
            pos += 2 + BitConverter.ToUInt16(word, pos) * 4;
            int clx = BitConverter.ToInt32(word, pos + 2 + 33 * 8);

            // The Clx holds property modifiers (0x01, 16-bit size) before the piece table (0x02,
            // 32-bit size): n+1 character positions, then n 8-byte piece descriptors.
            while (table[clx] == 0x01) clx += 3 + BitConverter.ToUInt16(table, clx + 1);
            if (table[clx] != 0x02) throw new InvalidDataException("The piece table is missing");
            int plc = clx + 5;
            int pieces = (BitConverter.ToInt32(table, clx + 1) - 4) / 12;
            Encoding cp1252 = Encoding.GetEncoding(1252);
            var text = new StringBuilder();
            for (int k = 0; k < pieces; k++)
            {
                int chars = BitConverter.ToInt32(table, plc + (k + 1) * 4) - BitConverter.ToInt32(table, plc + k * 4);
                uint fc = BitConverter.ToUInt32(table, plc + (pieces + 1) * 4 + k * 8 + 2);
                // A compressed piece holds one Windows-1252 byte per character at fc / 2; any
                // other piece holds UTF-16LE at fc.
                string piece = (fc & 0x40000000) != 0
                    ? cp1252.GetString(word, (int)(fc & 0x3FFFFFFF) / 2, chars)
                    : Encoding.Unicode.GetString(word, (int)fc, chars * 2);
                foreach (char c in piece)
                {
                    // Paragraph, line and page marks end a line, cell marks become tabs, and the
                    // other control marks (fields, objects) are dropped.
                    if (c == '\r' || c == '\x0B' || c == '\x0C') text.Append('\n');
                    else if (c == '\x07') text.Append('\t');
                    else if (c == '\t' || c >= ' ') text.Append(c);
                }
            }
            return text.ToString();
        }

        private static byte[] ReadStream(DirectoryNode root, string name)
        {
            var document = (DocumentEntry)root.GetEntry(name);
            byte[] data = new byte[document.Size];
            using (var input = new DocumentInputStream(document))
            {
                input.ReadFully(data);
            }
            return data;
        }
    }
}
