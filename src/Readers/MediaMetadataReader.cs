/*
 * Builds one text string of "Label: value; " pairs from the metadata of audio, video and image
 * files. CanRead and ReadText both look up the lowercased extension in three extension lists given
 * to the constructor. ReadText sends audio and video files to TagLib and image files to
 * MetadataExtractor. It catches any exception from either path, passes the path and message to the
 * error callback and returns null. The image path reads XMP, IPTC, EXIF and PNG directories by
 * label first, then short text tags from all other directories, with a shared set dropping
 * repeated pairs.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.IO;

// TagLib-Sharp for audio/video metadata
using TagLib;

// MetadataExtractor for images
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Iptc;
using MetadataExtractor.Formats.Xmp;
using MetadataExtractor.Formats.Png; // For Image Width, Height in PNG

namespace TormeRa.Readers
{
    /// <summary>
    /// Reads metadata (ID3 tags, EXIF, IPTC, XMP) from audio, video, and image files.
    /// </summary>
    public class MediaMetadataReader : IFileReader
    {
        /// <summary>
        /// Each list is searched with Contains for " .ext ", so every entry needs a space on both
        /// sides, the first and last included, e.g. " .mp3 .flac ".
        /// </summary>
        private readonly string _audioExtensions;
        private readonly string _videoExtensions;
        private readonly string _imageExtensions;
        /// <summary>
        /// Receives the file path and the exception message; it may be null, since ReadText calls
        /// it with ?.
        /// </summary>
        private readonly Action<string, string> _logError;

        public MediaMetadataReader(string audioExtensions, string videoExtensions, string imageExtensions, Action<string, string> logError)
        {
            _audioExtensions = audioExtensions;
            _videoExtensions = videoExtensions;
            _imageExtensions = imageExtensions;
            _logError = logError;
        }

        public bool CanRead(string fileExtension)
        {
            // Expects the extension without its dot: "JPG" becomes " .jpg ", while ".jpg" would
            // become " ..jpg " and match nothing.
            string ext = " ." + fileExtension.ToLower() + " ";
            return _audioExtensions.Contains(ext) ||
                   _videoExtensions.Contains(ext) ||
                   _imageExtensions.Contains(ext);
        }

        public string ReadText(string filePath)
        {
            // Path.GetExtension keeps the dot, so it is trimmed here to build the same term
            // CanRead uses.
            string ext = Path.GetExtension(filePath).TrimStart('.').ToLower();
            string extTerm = " ." + ext + " ";

            try
            {
                // Audio and video are checked first, so an extension listed both there and among
                // images goes to TagLib.
                if (_audioExtensions.Contains(extTerm) || _videoExtensions.Contains(extTerm))
                {
                    return ReadAudioVideoMetadata(filePath);
                }
                else if (_imageExtensions.Contains(extTerm))
                {
                    return ReadImageMetadata(filePath);
                }
                // An unlisted extension returns null, the same result as a failed read.
                return null;
            }
            catch (Exception ex)
            {
                // Errors from either reader, such as an unreadable or unsupported file, are logged
                // here and not rethrown.
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }

        private string ReadAudioVideoMetadata(string filePath)
        {
            var metadata = new StringBuilder();
            // The using declaration disposes the TagLib file, and with it the file handle, when
            // the method returns.
            using var file = TagLib.File.Create(filePath);

            // Fields are added only when set: null strings and empty arrays are skipped, and Track
            // or Year equal to 0 counts as absent. A tagged file might give "Title: Song; Track:
            // 3; ". If nothing is set this returns an empty string, not null.
            if (file.Tag.Album != null) metadata.Append($"Album: {file.Tag.Album}; ");
            if (file.Tag.AlbumArtists != null && file.Tag.AlbumArtists.Length > 0) metadata.Append($"Artists: {string.Join(", ", file.Tag.AlbumArtists)}; ");
            if (file.Tag.Performers != null && file.Tag.Performers.Length > 0) metadata.Append($"Performers: {string.Join(", ", file.Tag.Performers)}; ");
            if (file.Tag.Genres != null && file.Tag.Genres.Length > 0) metadata.Append($"Genres: {string.Join(", ", file.Tag.Genres)}; ");
            if (file.Tag.Publisher != null) metadata.Append($"Publisher: {file.Tag.Publisher}; ");
            if (file.Tag.Title != null) metadata.Append($"Title: {file.Tag.Title}; ");
            if (file.Tag.Track != 0) metadata.Append($"Track: {file.Tag.Track}; ");
            if (file.Tag.Year != 0) metadata.Append($"Year: {file.Tag.Year}; ");
            if (file.Tag.Comment != null) metadata.Append($"Comment: {file.Tag.Comment}; ");

            return metadata.ToString();
        }

        private string ReadImageMetadata(string filePath)
        {
            var directories = ImageMetadataReader.ReadMetadata(filePath);

            StringBuilder sb = new StringBuilder();
            // The set is case-insensitive and holds whole "label: value" strings, so the same
            // title from XMP and IPTC appears once. Different labels with the same value, such as
            // Author and Artist, both stay.
            HashSet<string> added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            void Append(string label, string value)
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                // Skips the "x-default" language qualifier, which XMP language alternatives report
                // as a value.
                if (value.Trim().Equals("x-default", StringComparison.OrdinalIgnoreCase)) return;
                // With a null or empty label the value is added bare.
                var kv = string.IsNullOrEmpty(label) ? value : label + ": " + value;
                if (added.Add(kv))
                    sb.Append(kv).Append("; ");
            }

            // XMP
            foreach (var dx in directories.OfType<XmpDirectory>())
            {
                var xmp = dx.XmpMeta;
                if (xmp == null) continue;

                foreach (var prop in xmp.Properties)
                {
                    var value = prop.Value;
                    if (string.IsNullOrWhiteSpace(value)) continue;

                    // The lowercased namespace plus path is matched by substring, and the first
                    // branch that matches wins. A value whose path matches none of the branches is
                    // still added, without a label.
                    string ns = (prop.Namespace + prop.Path).ToLowerInvariant();
                    if (ns.Contains("dc:title")) Append("Title", value);
                    else if (ns.Contains("dc:description")) Append("Description", value);
                    else if (ns.Contains("dc:subject") || ns.Contains("keyword")) Append("Keywords", value);
                    else if (ns.Contains("creator") || ns.Contains("author")) Append("Author", value);
                    else if (ns.Contains("rights") || ns.Contains("copyright")) Append("Copyright", value);
                    else Append(null, value);
                }
            }

            // IPTC (classic, if present)
            var iptc = directories.OfType<IptcDirectory>().FirstOrDefault();
            // Only the first IPTC directory is read; tags it lacks give null descriptions, which
            // Append ignores.
            if (iptc != null)
            {
                Append("Title", iptc.GetDescription(IptcDirectory.TagObjectName));
                Append("Description", iptc.GetDescription(IptcDirectory.TagCaption));
                Append("Keywords", iptc.GetDescription(IptcDirectory.TagKeywords));
                Append("Author", iptc.GetDescription(IptcDirectory.TagByLine));
                Append("Copyright", iptc.GetDescription(IptcDirectory.TagCopyrightNotice));
                Append("Headline", iptc.GetDescription(IptcDirectory.TagHeadline));
            }

            // EXIF, PNG etc:
            var exif = directories.OfType<ExifIfd0Directory>().FirstOrDefault();
            // Only the first IFD0 and SubIFD directories are used, as with IPTC.
            var exifSub = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            if (exif != null)
            {
                Append("CameraMake", exif.GetDescription(ExifDirectoryBase.TagMake));
                Append("CameraModel", exif.GetDescription(ExifDirectoryBase.TagModel));
                Append("Software", exif.GetDescription(ExifDirectoryBase.TagSoftware));
                Append("ImageDesc", exif.GetDescription(ExifDirectoryBase.TagImageDescription));
                Append("Artist", exif.GetDescription(ExifDirectoryBase.TagArtist));
                Append("Copyright", exif.GetDescription(ExifDirectoryBase.TagCopyright));
            }
            if (exifSub != null)
            {
                Append("DateTaken", exifSub.GetDescription(ExifDirectoryBase.TagDateTimeOriginal));
                Append("ISO", exifSub.GetDescription(ExifDirectoryBase.TagIsoEquivalent));
                Append("FNumber", exifSub.GetDescription(ExifDirectoryBase.TagFNumber));
                Append("Exposure", exifSub.GetDescription(ExifDirectoryBase.TagExposureTime));
                Append("FocalLen", exifSub.GetDescription(ExifDirectoryBase.TagFocalLength));
            }
            var pngDir = directories.OfType<PngDirectory>().FirstOrDefault();
            if (pngDir != null)
            {
                Append("Image Width", pngDir.GetDescription(PngDirectory.TagImageWidth));
                Append("Image Height", pngDir.GetDescription(PngDirectory.TagImageHeight));
            }

            // Remaining directories: short readable tag descriptions only
            foreach (MetadataExtractor.Directory dir in directories)
            {
                // Skips by type, so every directory of these types is skipped here, not only the
                // ones read above.
                if (dir is XmpDirectory || dir is IptcDirectory || dir is ExifIfd0Directory || dir is ExifSubIfdDirectory || dir is PngDirectory) continue;

                foreach (var tag in dir.Tags)
                {
                    string desc = tag.Description;
                    // Keeps text of 300 characters or fewer that has at least one letter: "1920"
                    // is dropped, "1920 pixels" is kept.
                    if (!string.IsNullOrWhiteSpace(desc) && desc.Length <= 300 && desc.Any(char.IsLetter))
                        Append(null, desc);
                }
            }

            string result = sb.ToString();
            // Returns null rather than an empty string when nothing was collected.
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }
    }
}
