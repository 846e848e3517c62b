/*
 * Builds the file enumeration options from saved user settings: a subfolder flag and one include
 * flag per document, email, audio, video and image type, plus extension lists taken from
 * Constants.
 */
namespace TormeRa
{
    public static class FileEnumerationOptionsFactory
    {
        public static FileEnumerationOptions CreateFromSettings()
        {
            // Settings are read at call time, so the result reflects current check boxes; changes
            // made later need a new call to take effect.
            return new FileEnumerationOptions
            {
                IncludeSubfolders = Properties.Settings.Default.checkBoxIncludeSubfolders,
                IncludeText = Properties.Settings.Default.checkBoxTxt,
                IncludeRtf = Properties.Settings.Default.checkBoxRtf,
                IncludePdf = Properties.Settings.Default.checkBoxPdf,
                IncludeDoc = Properties.Settings.Default.checkBoxDoc,
                IncludeDocx = Properties.Settings.Default.checkBoxDocx,
                IncludeXls = Properties.Settings.Default.checkBoxXls,
                IncludeXlsx = Properties.Settings.Default.checkBoxXlsx,
                IncludePpt = Properties.Settings.Default.checkBoxPpt,
                IncludePptx = Properties.Settings.Default.checkBoxPptx,
                IncludeOdt = Properties.Settings.Default.checkBoxOdt,
                IncludeEmailFiles = Properties.Settings.Default.checkBoxEmailFiles,
                IncludeWpd = Properties.Settings.Default.checkBoxWpd,
                IncludeOds = Properties.Settings.Default.checkBoxOds,
                IncludeEpub = Properties.Settings.Default.checkBoxEpub,
                IncludeAudio = Properties.Settings.Default.checkBoxAudio,
                IncludeVideo = Properties.Settings.Default.checkBoxVideo,
                IncludeImage = Properties.Settings.Default.checkBoxImage,
                TextFileExtensions = Constants.textFileExtensions,
                AudioFileExtensions = Constants.audioFileExtensions,
                VideoFileExtensions = Constants.videoFileExtensions,
                ImageFileExtensions = Constants.imageFileExtensions,
            };
        }
    }
}
