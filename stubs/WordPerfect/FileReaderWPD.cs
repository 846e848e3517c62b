// Stand-in for FileReaderWPDLibrary, a WordPerfect reading library that no package registry
// serves. It does the real work itself: it walks the document area of a WordPerfect 5.x or 6.x+
// file, keeps the characters and line ends, and skips the formatting codes.
using System;
using System.IO;
using System.Text;

namespace FileReaderWPDLibrary
{
    public class FileReaderWPD
    {
        // Total sizes, codes included, of the fixed-length groups 0xC0-0xCF (5.x) and 0xF0-0xFE
        // (6.x and later).
        private static readonly int[] Wp5FixedSizes = { 4, 9, 11, 3, 3, 5, 6, 7, 4, 5, 6, 6, 8, 10, 10, 12 };
        private static readonly int[] Wp6FixedSizes = { 4, 5, 3, 3, 6, 6, 3, 3, 4, 4, 4, 5, 5, 8, 8 };

        /// <summary>
        /// Returns the document's text; throws for a file without the WordPerfect header.
        /// </summary>
        public string ReadFileWPD(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length < 16 || b[0] != 0xFF || b[1] != 'W' || b[2] != 'P' || b[3] != 'C')
                throw new InvalidDataException("Not a WordPerfect document");
            // Major version 0 is WordPerfect 5.x; 2 is 6.0 and later.
            bool wp6 = b[10] >= 2;
            var text = new StringBuilder();
            int i = BitConverter.ToInt32(b, 4);
            while (i >= 0 && i < b.Length)
            {
                byte c = b[i];
                int size = 1;
                if (c >= 0x20 && c <= 0x7E) text.Append((char)c);
                else if (!wp6 && c < 0x20)
                {
                    // 5.x: 0x0A is a hard return, 0x0D a soft one (a line wrap).
                    if (c == 0x0A) text.Append('\n');
                    else if (c == 0x0D) text.Append(' ');
                }
                else if (!wp6 && c >= 0x80 && c <= 0xBF)
                {
                    if (c == 0x8C || c == 0x90 || c == 0x99) text.Append('\n');
                    else if (c == 0xA0 || (c >= 0x93 && c <= 0x95)) text.Append(' ');
                    else if (c >= 0xA9 && c <= 0xAB) text.Append('-');
                }
                else if (!wp6 && c >= 0xC0 && c <= 0xCF) size = Wp5FixedSizes[c - 0xC0];
                // 5.x variable group: code, subfunction, 16-bit length of the rest.
                else if (!wp6 && c >= 0xD0 && c < 0xFF && i + 4 <= b.Length) size = 4 + BitConverter.ToUInt16(b, i + 2);
                else if (wp6 && c >= 0x80 && c <= 0xCF)
                {
                    // 6.x single-byte codes: spaces, a hard hyphen, and the end-of-line family
                    // 0xB4-0xCF, where the soft ends are line wraps.
                    if (c <= 0x81 || (c >= 0xBA && c <= 0xBC) || c >= 0xCD) text.Append(' ');
                    else if (c == 0x84) text.Append('-');
                    else if (c >= 0xB4) text.Append('\n');
                }
                // 6.x variable group: code, subgroup, 16-bit total size; it ends with the code.
                else if (wp6 && c >= 0xD0 && c <= 0xEF && i + 4 <= b.Length) size = Math.Max(1, (int)BitConverter.ToUInt16(b, i + 2));
                else if (wp6 && c >= 0xF0 && c <= 0xFE) size = Wp6FixedSizes[c - 0xF0];
                i += size;
            }
            return text.ToString();
        }
    }
}
