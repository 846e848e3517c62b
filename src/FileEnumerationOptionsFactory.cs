namespace TormeRa
{
    /// <summary>
    /// Copies the saved checkbox settings one-to-one and reads them anew on every call, so settings
    /// saved before a search take effect.
    /// </summary>
    public static class FileEnumerationOptionsFactory
    {
        public static FileEnumerationOptions CreateFromSettings()
        {
            // Keep the leading and trailing space in each extension list when editing. They make
            // every entry, including the first and last, bounded by spaces, so a lookup for " .c "
            // matches only .c and not .cpp or .cs.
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
                TextFileExtensions = " .txt .html .htm .c .cpp .h .java .jsp .xml .json .php .properties .pl .plx .log .config .tex .sql .css .py .cs .asp .sh .vb .rb .ts .js .swift .go .kt .groovy .for .t .xaml .csv .tmx .srt .sub .vtt .dfxp .ini .md .adoc .mbox .ahk .xsl .lua .dat .bat .com .vbs .ps1 .linq .ldt .ies .ino .text .url .xhtml .shtm .shtml .htc .htt .wml .wmls .sct .iis .ksh .csh .tcsh .zsh .wsc .aspx .asmx .cc .cxx .def .dsp .idl .m .mak .mk .vcproj .dsw .rgs .wsdl .csproj .vbdproj .vbproj .sln .rc .vdproj .vddproj .vdp .vjsprj .vspscc .vsscc .vssscc .vssettings .vstemplate .el .f .for .f77 .f90 .etx .latex .texi .texinfo .tsv .tab .hh .hpp .hxx .manifest .jav .list .properties .zul .pas .p .xslt .asc .ans .lst .acgi .asax .ascx .asm .axs .odl .wcm .bas .vb .s .src .cfg .dif .awk .dpr .cgi .db .inc .clw .def .int .equ .jrxml .sty .cls .bib .cls .aux .bbl .bst ",
                AudioFileExtensions = " .aa .aax .aac .aiff .ape .dsf .flac .m4a .m4b .m4p .mp3 .mpc .mpp .ogg .oga .wav .wma .wv .webm ",
                VideoFileExtensions = " .mkv .ogv .avi .wmv .asf .mp4 .m4p .m4v .mpeg .mpg .mpe .mpv .mpg .m2v ",
                ImageFileExtensions = " .jpg .jpeg .jpe .jfif .png .gif .bmp .tif .tiff .webp .ico .psd .pcx .cr2 .nef .arw .rw2 ",
            };
        }
    }
}
