using System;

namespace TormeRa.Readers
{
    /// <summary>
    /// Builds the fixed set of readers once and answers every lookup through the registry.
    /// </summary>
    public class FileReaderFactory
    {
        private readonly FileReaderRegistry _registry;

        public FileReaderFactory(Action<string, string> logError, Action<string> logMessage, int maxPdfSizeMb)
        {
            // Extensions are space-separated with a leading dot, and the string starts and ends
            // with a space so each entry can be matched as " .ext " without hitting a longer
            // extension; several entries repeat, such as .for, .def and .cls.
            var readers = CommonFileReaderFactory.CreateBaseReaders(" .txt .html .htm .c .cpp .h .java .jsp .xml .json .php .properties .pl .plx .log .config .tex .sql .css .py .cs .asp .sh .vb .rb .ts .js .swift .go .kt .groovy .for .t .xaml .csv .tmx .srt .sub .vtt .dfxp .ini .md .adoc .mbox .ahk .xsl .lua .dat .bat .com .vbs .ps1 .linq .ldt .ies .ino .text .url .xhtml .shtm .shtml .htc .htt .wml .wmls .sct .iis .ksh .csh .tcsh .zsh .wsc .aspx .asmx .cc .cxx .def .dsp .idl .m .mak .mk .vcproj .dsw .rgs .wsdl .csproj .vbdproj .vbproj .sln .rc .vdproj .vddproj .vdp .vjsprj .vspscc .vsscc .vssscc .vssettings .vstemplate .el .f .for .f77 .f90 .etx .latex .texi .texinfo .tsv .tab .hh .hpp .hxx .manifest .jav .list .properties .zul .pas .p .xslt .asc .ans .lst .acgi .asax .ascx .asm .axs .odl .wcm .bas .vb .s .src .cfg .dif .awk .dpr .cgi .db .inc .clw .def .int .equ .jrxml .sty .cls .bib .cls .aux .bbl .bst ", maxPdfSizeMb, logError, logMessage, 0);
            readers.Add(new OfficeDocumentReader(logError));
            readers.Add(new EmailReader(logError));
            // Audio, video and image extensions are passed as separate lists in that order; .m4p
            // appears in both audio and video.
            readers.Add(new MediaMetadataReader(" .aa .aax .aac .aiff .ape .dsf .flac .m4a .m4b .m4p .mp3 .mpc .mpp .ogg .oga .wav .wma .wv .webm ", " .mkv .ogv .avi .wmv .asf .mp4 .m4p .m4v .mpeg .mpg .mpe .mpv .mpg .m2v ", " .jpg .jpeg .jpe .jfif .png .gif .bmp .tif .tiff .webp .ico .psd .pcx .cr2 .nef .arw .rw2 ", logError));
            readers.Add(new EpubReader(logError));
            readers.Add(new WpdReader(logError));

            // Reader choice depends on the registry's rules over this list, so the order in which
            // readers are added may matter when extensions overlap.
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
