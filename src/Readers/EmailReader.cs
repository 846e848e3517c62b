/*
 * Extracts readable text from .eml and .msg mail files. ReadText picks a parser by the path's
 * extension. Any exception from either parser is passed to the injected error callback along with
 * the file path, and the result becomes null.
 */
using MimeKit;
using System;
using System.IO;

namespace TormeRa.Readers
{
    public class EmailReader : IFileReader
    {
        /// <summary>
        /// Receives the file path and the exception message. It may be null, because its only use
        /// goes through a null-conditional invoke.
        /// </summary>
        private readonly Action<string, string> _logError;

        public EmailReader(Action<string, string> logError)
        {
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // The extension is expected without its leading dot, as ReadText produces it. Case is
            // ignored, so "EML" also qualifies.
            return fileExtension.Equals("eml", StringComparison.OrdinalIgnoreCase) ||
                   fileExtension.Equals("msg", StringComparison.OrdinalIgnoreCase);
        }

        public string ReadText(string filePath)
        {
            // Trimming the dot and lowering the case turns "Mail.EML" into "eml", so the switch
            // matches the same extensions that CanRead accepts.
            string extension = Path.GetExtension(filePath).TrimStart('.').ToLower();
            try
            {
                switch (extension)
                {
                    case "eml":
                        return ReadEml(filePath);
                    case "msg":
                        return ReadMsg(filePath);
                    default:
                        // An unrecognised extension gives null without logging, the same result as
                        // a failed parse.
                        return null;
                }
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }

        private string ReadEml(string filePath)
        {
            string text = "";
            MimeMessage mimeMessage = MimeMessage.Load(filePath);

            foreach (var header in mimeMessage.Headers)
            {
                // Header names are compared with exact case. Every matching header is appended, so
                // a message with two To headers yields two To lines.
                if (header.Field == "From")
                {
                    // Stripping the angle brackets turns a value like "Name <box>" into "Name
                    // box".
                    text += "From: " + header.Value.Replace(">", "").Replace("<", "") + Environment.NewLine;
                }
                else if (header.Field == "To")
                {
                    text += "To: " + header.Value.Replace(">", "").Replace("<", "") + Environment.NewLine;
                }
            }
            // TextBody is MimeKit's plain-text body. When it is null, the concatenation leaves the
            // header lines unchanged.
            text += mimeMessage.TextBody;
            return text;
        }

        private string ReadMsg(string filePath)
        {
            string text = "";
            var msg = new TormeRa.OutlookStorage.Message(filePath);
            text += "Subject: " + msg.Subject + Environment.NewLine + Environment.NewLine;
            text += "Body: " + msg.BodyText + Environment.NewLine + Environment.NewLine;
            text += "Recipients: " + msg.Recipients.Count + Environment.NewLine;
            foreach (TormeRa.OutlookStorage.Recipient r in msg.Recipients)
            {
                text += r.Type + " " + r.Email + Environment.NewLine;
            }
            text += Environment.NewLine;
            text += "Attachments: " + msg.Attachments.Count + Environment.NewLine;
            foreach (TormeRa.OutlookStorage.Attachment a in msg.Attachments)
            {
                // Any exception here, such as one raised while reading attachment data, goes to
                // ReadText's catch, and the whole result becomes null.
                text += "Name: " + a.Filename + " Size: " + a.Data.Length + Environment.NewLine;
            }
            text += Environment.NewLine;
            return text;
        }
    }
}
