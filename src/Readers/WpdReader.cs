using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using FileReaderWPDLibrary;

namespace TormeRa.Readers
{
    public class WpdReader : IFileReader
    {
        private readonly Action<string, string> _logError;

        public WpdReader(Action<string, string> logError)
        {
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // The extension is expected without a leading dot.
            return fileExtension.Equals("wpd", StringComparison.OrdinalIgnoreCase);
        }

        public string ReadText(string filePath)
        {
            try
            {
                // Use the library to read the WPD file
                FileReaderWPD reader = new FileReaderWPD();
                // A null result is passed to CleanContent, which returns it unchanged, so this
                // method can return null.
                string content = reader.ReadFileWPD(filePath);
                
                // Check if there was an error
                if (!string.IsNullOrEmpty(content) && Regex.IsMatch(content, @"^[\w.]*Exception:"))
                {
                    // Content that begins with an exception's type name and a colon is the
                    // library's error text, not the document's.
                    _logError?.Invoke(filePath, content);
                    return TryFallbackRead(filePath);
                }
                
                // Clean up the content further if needed
                return CleanContent(content);
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, $"WP_Reader error: {ex.Message}");
                return TryFallbackRead(filePath);
            }
        }

        // Fallback method to read the file directly
        private string TryFallbackRead(string filePath)
        {
            try
            {
                byte[] fileBytes = File.ReadAllBytes(filePath);
                StringBuilder result = new StringBuilder();
                
                bool foundStart = false;
                int asciiCount = 0;
                
                // WPD files often have text content starting after some binary header
                for (int i = 0; i < fileBytes.Length; i++)
                {
                    // If we find consecutive ASCII bytes, start capturing
                    byte b = fileBytes[i];
                    // Tab, LF and CR count as text, so line breaks inside a run are kept.
                    if ((b >= 32 && b <= 126) || b == 9 || b == 10 || b == 13)
                    {
                        asciiCount++;
                        
                        // If we've found a run of ASCII characters, consider it text start
                        if (asciiCount >= 3 && !foundStart)
                        {
                            foundStart = true;
                            
                            // Add any previous ASCII characters we've seen
                            if (i >= 2)
                            {
                                // The run reaches 3 on its third byte, so this copies the two
                                // earlier bytes as well. If bytes 10, 11 and 12 are printable,
                                // then at i = 12 it appends bytes 10 to 12.
                                for (int j = Math.Max(0, i - asciiCount + 1); j <= i; j++)
                                {
                                    result.Append((char)fileBytes[j]);
                                }
                            }
                        }
                        else if (foundStart)
                        {
                            // We're in text mode, add the character
                            result.Append((char)b);
                        }
                    }
                    else
                    {
                        // Reset on a non-text byte
                        if (foundStart && asciiCount > 5)
                        {
                            // We've been in text mode, but hit a non-text byte
                            // Add a space if we haven't already
                            if (result.Length > 0 && result[result.Length - 1] != ' ' && result[result.Length - 1] != '\n')
                            {
                                // Only runs longer than 5 bytes get a separating space. This keeps
                                // words from separate runs apart without doubling spaces or
                                // following a newline.
                                result.Append(' ');
                            }
                        }
                        
                        asciiCount = 0;
                        // Any non-text byte ends the run, so the next text needs 3 printable bytes
                        // in a row again. Runs of 1 or 2 printable bytes are never kept.
                        foundStart = false;
                    }
                }
                
                return CleanContent(result.ToString());
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, $"Fallback read error: {ex.Message}");
                // On a read failure, the caller gets an empty string instead of an exception.
                return string.Empty;
            }
        }
        
        // Common method to clean up content extracted from binary files
        private string CleanContent(string content)
        {
            // Null or empty input is returned unchanged rather than converted to an empty string.
            if (string.IsNullOrEmpty(content))
                return content;
                
            // Remove control characters and other problematic binary content
            content = content.Replace("\0", "");
            
            // Remove other non-printable characters except for common whitespace
            StringBuilder cleaned = new StringBuilder();
            foreach (char c in content)
            {
                if (c == '\t' || c == '\n' || c == '\r' || !char.IsControl(c))
                {
                    cleaned.Append(c);
                }
            }
            content = cleaned.ToString();
            
            // Clean up multiple spaces and newlines
            content = Regex.Replace(content, @"[\r\n]{3,}", "\n\n"); // Replace 3+ newlines with 2
            // A run of 3 or more CR/LF characters becomes two LFs. For example, "\r\n\r\n" (4
            // chars) becomes "\n\n", while a single "\r\n" is kept.
            content = Regex.Replace(content, @"[ \t]{2,}", " "); // Replace multiple spaces/tabs with single space
            
            // Clean up specific patterns of single character words that appear in fragmented text
            content = Regex.Replace(content, @"(?<!\S)[^\s\w](?!\S)", ""); // Remove isolated single characters that are neither letters nor digits
            
            // Trim whitespace from start and end
            return content.Trim();
        }
    }
} 
