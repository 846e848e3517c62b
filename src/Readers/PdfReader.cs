/*
 * Extracts a PDF's text for the search. A file above the size limit is logged as skipped and gives
 * null; otherwise each page's content-ordered text is appended with a line break, up to the page
 * cap. Any exception is passed to the error callback with the path and gives null, so callers get
 * null for both skipped and unreadable files.
 */
using System;
using System.IO;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace TormeRa.Readers
{
    /// <summary>
    /// Reads the text of PDF files through PdfPig, page by page.
    /// </summary>
    public class PdfReader : IFileReader
    {
        private readonly long _maxSizeBytes;
        private readonly int _maxPages;
        private readonly Action<string, string> _logError;
        private readonly Action<string> _logMessage;

        public PdfReader(int maxSizeMb, int maxPages, Action<string, string> logError, Action<string> logMessage)
        {
            // Casting to long before multiplying keeps limits above 2047 MB from overflowing int:
            // 50 gives 52,428,800 bytes. A limit of 0 skips every non-empty file.
            _maxSizeBytes = (long)maxSizeMb * 1024 * 1024;
            _maxPages = maxPages;
            _logError = logError;
            _logMessage = logMessage;
        }

        public bool CanRead(string fileExtension)
        {
            return fileExtension.Equals("pdf", StringComparison.OrdinalIgnoreCase);
        }

        public string ReadText(string filePath)
        {
            try
            {
                long size = new FileInfo(filePath).Length;
                if (size > _maxSizeBytes)
                {
                    // Large PDFs are slow to parse, so they are skipped rather than read.
                    _logMessage?.Invoke("PDF skipped, larger than " + _maxSizeBytes / (1024 * 1024) + " MB: " + filePath);
                    return null;
                }
                var sb = new StringBuilder();
                using (PdfDocument document = PdfDocument.Open(filePath))
                {
                    foreach (var page in document.GetPages())
                    {
                        // page.Number starts at 1, so a cap of 3 reads pages 1 to 3 and stops at
                        // page 4; 0 or less reads every page.
                        if (_maxPages > 0 && page.Number > _maxPages) break;
                        // Content order keeps the words apart where the PDF has no space glyphs.
                        sb.AppendLine(ContentOrderTextExtractor.GetText(page));
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }
    }
}
