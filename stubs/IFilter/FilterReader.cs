// Stand-in for EPocalipse.IFilter, a wrapper over the Windows IFilter COM filters that no package
// registry serves. It does the real work itself for Word 97-2003 .doc files, reading the text
// through the document's piece table, and for .rtf files, as the RTF filter of Windows does; for
// any other type it throws, as the library does when no filter is registered for the type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.POIFS.FileSystem;

namespace EPocalipse.IFilter
{
    /// <summary>
    /// A TextReader over the text of a Word 97-2003 or RTF document.
    /// </summary>
    public class FilterReader : StringReader
    {
        public FilterReader(string path) : base(string.Equals(Path.GetExtension(path), ".rtf", StringComparison.OrdinalIgnoreCase) ? ReadRtfText(path) : ReadDocText(path)) { }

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

        /// <summary>
        /// The text of an RTF document: its groups' text in the document's code page, without the
        /// groups that hold no text (font, colour and style tables, the document's information,
        /// pictures and every {\* ...} group).
        /// </summary>
        private static string ReadRtfText(string path)
        {
            byte[] rtf = File.ReadAllBytes(path);
            var text = new StringBuilder();
            var bytes = new List<byte>(); // text bytes not yet decoded in the code page
            Encoding codePage = Encoding.GetEncoding(1252);
            var groups = new Stack<(bool Skip, int Uc)>();
            bool skip = false;
            int uc = 1, fallback = 0;

            void Add(byte b)
            {
                // The characters that stand for a \uN character in readers without Unicode are not text.
                if (fallback > 0) fallback--;
                else if (!skip) bytes.Add(b);
            }
            void Flush()
            {
                text.Append(codePage.GetString(bytes.ToArray()));
                bytes.Clear();
            }
            void Append(char c)
            {
                Flush();
                if (!skip) text.Append(c);
            }
            bool IsLetter(int at) => at < rtf.Length && (rtf[at] | 0x20) >= 'a' && (rtf[at] | 0x20) <= 'z';

            for (int i = 0; i < rtf.Length; i++)
            {
                byte c = rtf[i];
                if (c == '{')
                {
                    groups.Push((skip, uc));
                    fallback = 0;
                }
                else if (c == '}')
                {
                    if (groups.Count > 0) (skip, uc) = groups.Pop();
                    fallback = 0;
                }
                else if (c != '\\')
                {
                    // Line ends in the file are not text.
                    if (c != '\r' && c != '\n') Add(c);
                }
                else if (!IsLetter(i + 1))
                {
                    // A control symbol: a hex byte, an escaped character or an ignorable group's mark.
                    char symbol = i + 1 < rtf.Length ? (char)rtf[++i] : ' ';
                    if (symbol == '\'' && i + 2 < rtf.Length)
                    {
                        Add(Convert.ToByte(Encoding.ASCII.GetString(rtf, i + 1, 2), 16));
                        i += 2;
                    }
                    else if (symbol == '\\' || symbol == '{' || symbol == '}') Add((byte)symbol);
                    else if (symbol == '*') skip = true;
                }
                else
                {
                    // A control word, its optional number and the one space that ends it.
                    int start = ++i;
                    while (IsLetter(i)) i++;
                    string word = Encoding.ASCII.GetString(rtf, start, i - start);
                    int numberStart = i;
                    if (i < rtf.Length && rtf[i] == '-') i++;
                    while (i < rtf.Length && rtf[i] >= '0' && rtf[i] <= '9') i++;
                    int.TryParse(Encoding.ASCII.GetString(rtf, numberStart, i - numberStart), out int number);
                    if (i >= rtf.Length || rtf[i] != ' ') i--;
                    switch (word)
                    {
                        case "fonttbl": case "colortbl": case "stylesheet": case "info": case "pict":
                            skip = true; break;
                        case "par": case "line":
                            Append('\n'); break;
                        case "tab":
                            Append('\t'); break;
                        case "ansicpg":
                            Flush();
                            codePage = Encoding.GetEncoding(number); break;
                        case "uc":
                            uc = number; break;
                        case "u":
                            Append((char)(number < 0 ? number + 65536 : number));
                            fallback = uc; break;
                    }
                }
            }
            Flush();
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
