/*
 * Pulls the plain text out of an OpenDocument zip by streaming content.xml once through an
 * XmlReader and appending its text nodes, putting back spaces and line breaks from the markup. Any
 * failure is passed to the optional logError callback and turned into a null result, so callers
 * get either text or null, never an exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace TormeRa.Readers
{
    /// <summary>
    /// Reads OpenDocument text (.odt) and spreadsheets (.ods): the text of content.xml in the zip.
    /// </summary>
    public class OpenDocumentReader : IFileReader
    {
        /// <summary>
        /// Called with the file path and the exception message; it may be null, in which case
        /// errors are dropped.
        /// </summary>
        private readonly Action<string, string> _logError;

        public OpenDocumentReader(Action<string, string> logError)
        {
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // Expects the extension without its dot and compares it case-insensitively, so ODT and
            // ods match but .odt does not.
            return fileExtension.Equals("odt", StringComparison.OrdinalIgnoreCase) ||
                   fileExtension.Equals("ods", StringComparison.OrdinalIgnoreCase);
        }

        public string ReadText(string filePath)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(filePath))
                {
                    ZipArchiveEntry entry = zip.GetEntry("content.xml");
                    // Thrown inside the try, so a missing content.xml is logged and returns null
                    // like any other read error.
                    if (entry == null) throw new InvalidDataException("content.xml is missing");
                    var sb = new StringBuilder();
                    using (XmlReader xml = XmlReader.Create(entry.Open()))
                    {
                        while (xml.Read())
                        {
                            // Elements are matched by LocalName alone, whatever their namespace
                            // prefix. Example: <text:p>a<text:s/>b</text:p> yields "a b" followed
                            // by Environment.NewLine, and a text:s that asks for several spaces
                            // still gives one.
                            if (xml.NodeType == XmlNodeType.Text || xml.NodeType == XmlNodeType.SignificantWhitespace)
                                sb.Append(xml.Value);
                            // text:s (spaces), text:tab and whitespace between spans keep words
                            // apart; each paragraph, heading or cell paragraph ends a line.
                            else if (xml.NodeType == XmlNodeType.Whitespace ||
                                     (xml.NodeType == XmlNodeType.Element && (xml.LocalName == "s" || xml.LocalName == "tab")))
                                sb.Append(' ');
                            else if ((xml.NodeType == XmlNodeType.EndElement && (xml.LocalName == "p" || xml.LocalName == "h")) ||
                                     (xml.NodeType == XmlNodeType.Element && xml.LocalName == "line-break"))
                                sb.AppendLine();
                        }
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, ex.Message);
                // Null marks an unreadable file; a readable file with no text returns an empty
                // string instead.
                return null;
            }
        }
    }
}
