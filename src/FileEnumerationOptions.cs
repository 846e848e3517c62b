using System;
using System.IO;

namespace TormeRa
{
    /// <summary>
    /// Which files a folder read takes in: the subfolder switch and one switch per file type, with
    /// the space-bounded extension lists that the text and media switches cover.
    /// </summary>
    public class FileEnumerationOptions
    {
        public bool IncludeSubfolders { get; set; }
        public bool IncludeText { get; set; }
        public bool IncludeRtf { get; set; }
        public bool IncludePdf { get; set; }
        public bool IncludeDoc { get; set; }
        public bool IncludeDocx { get; set; }
        public bool IncludeXls { get; set; }
        public bool IncludeXlsx { get; set; }
        public bool IncludePpt { get; set; }
        public bool IncludePptx { get; set; }
        public bool IncludeOdt { get; set; }
        public bool IncludeEmailFiles { get; set; }
        public bool IncludeWpd { get; set; }
        public bool IncludeOds { get; set; }
        public bool IncludeEpub { get; set; }
        public bool IncludeAudio { get; set; }
        public bool IncludeVideo { get; set; }
        public bool IncludeImage { get; set; }
        public string TextFileExtensions { get; set; }
        public string AudioFileExtensions { get; set; }
        public string VideoFileExtensions { get; set; }
        public string ImageFileExtensions { get; set; }

        /// <summary>
        /// True when the switch for this file's type is on. The extension is matched as " .ext "
        /// inside the padded lists, so .c does not match .cpp.
        /// </summary>
        public bool IsFileTypeIncluded(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension.Length == 0)
                return false;
            var padded = " " + extension + " ";
            switch (extension)
            {
                case ".rtf": return IncludeRtf;
                case ".pdf": return IncludePdf;
                case ".doc": return IncludeDoc;
                case ".docx":
                case ".docm": return IncludeDocx;
                case ".xls": return IncludeXls;
                case ".xlsx":
                case ".xlsm": return IncludeXlsx;
                case ".ppt": return IncludePpt;
                case ".pptx": return IncludePptx;
                case ".odt": return IncludeOdt;
                case ".ods": return IncludeOds;
                case ".eml":
                case ".msg": return IncludeEmailFiles;
                case ".wpd": return IncludeWpd;
                case ".epub": return IncludeEpub;
            }
            return (IncludeText && Contains(TextFileExtensions, padded))
                || (IncludeAudio && Contains(AudioFileExtensions, padded))
                || (IncludeVideo && Contains(VideoFileExtensions, padded))
                || (IncludeImage && Contains(ImageFileExtensions, padded));
        }

        private static bool Contains(string extensionList, string paddedExtension)
        {
            return extensionList != null && extensionList.IndexOf(paddedExtension, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
