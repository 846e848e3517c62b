/*
 * Assembles the full set of file readers and wraps them in a registry that does the lookup and
 * reading. The constructor starts from the shared base readers, configured with the text
 * extensions, the PDF size limit and the log callbacks. It then appends the office, email, media
 * metadata, EPUB and WPD readers. Every public method forwards to that registry.
 */
using System;

namespace TormeRa.Readers
{
    public class FileReaderFactory
    {
        private readonly FileReaderRegistry _registry;

        public FileReaderFactory(Action<string, string> logError, Action<string> logMessage, int maxPdfSizeMb)
        {
            var readers = CommonFileReaderFactory.CreateBaseReaders(Constants.textFileExtensions, maxPdfSizeMb, logError, logMessage, 0);
            readers.Add(new OfficeDocumentReader(logError));
            readers.Add(new EmailReader(logError));
            readers.Add(new MediaMetadataReader(Constants.audioFileExtensions, Constants.videoFileExtensions, Constants.imageFileExtensions, logError));
            readers.Add(new EpubReader(logError));
            readers.Add(new WpdReader(logError));

            _registry = new FileReaderRegistry(readers);
        }

        public IFileReader GetReader(string filePath)
        {
            return _registry.GetReader(filePath);
        }

        public string GetReaderName(string filePath)
        {
            return _registry.GetReaderName(filePath);
        }

        public string ReadFile(string filePath)
        {
            return _registry.ReadFile(filePath);
        }
    }
}
