/*
 * Holds fixed settings for the application: trial limits, the version string, the trial data and
 * log file locations under the user's local application data folder, and space-delimited lists of
 * file extensions grouped as text, audio, video and image.
 */
namespace TormeRa
{
    using System;
    using System.IO;

    public static class Constants
    {
        public const int ENABLE_FREE_TRIAL = 1;
        public const int TRIAL_DURATION_DAYS = 7;
        public const int CLOCK_ROLLBACK_TOLERANCE_MINUTES = 5;
        public const int POST_TRIAL_MESSAGE_LAUNCHES = 7;
        public const string APP_VERSION = "7.4";
        /// <summary>
        /// Resolves to the SeekFast folder under the current user's local application data, built
        /// with Path.Combine.
        /// </summary>
        public static readonly string TRIAL_FILE_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SeekFast",
            "runtime.dat");

        /// <summary>
        /// Static but not readonly, so other code can reassign this path at run time; it is joined
        /// with a literal backslash rather than Path.Combine.
        /// </summary>
        public static string LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SeekFast\seekfast.log";

        /// <summary>
        /// Every extension is lowercase with a leading dot, and the string opens and closes with a
        /// space, so each entry, first and last alike, sits between two spaces.
        /// </summary>
        public const string textFileExtensions = " .txt .html .htm .c .cpp .h .java .jsp .xml .json .php .properties .pl .plx .log .config .tex .sql .css .py .cs .asp .sh .vb .rb .ts .js .swift .go .kt .groovy .for .t .xaml .csv .tmx .srt .sub .vtt .dfxp .ini .md .adoc .mbox .ahk .xsl .lua .dat .bat .com .vbs .ps1 .linq .ldt .ies .ino .text .url .xhtml .shtm .shtml .htc .htt .wml .wmls .sct .iis .ksh .csh .tcsh .zsh .wsc .aspx .asmx .cc .cxx .def .dsp .idl .m .mak .mk .vcproj .dsw .rgs .wsdl .csproj .vbdproj .vbproj .sln .rc .vdproj .vddproj .vdp .vjsprj .vspscc .vsscc .vssscc .vssettings .vstemplate .el .f .for .f77 .f90 .etx .latex .texi .texinfo .tsv .tab .hh .hpp .hxx .manifest .jav .list .properties .zul .pas .p .xslt .asc .ans .lst .acgi .asax .ascx .asm .axs .odl .wcm .bas .vb .s .src .cfg .dif .awk .dpr .cgi .db .inc .clw .def .int .equ .jrxml .sty .cls .bib .cls .aux .bbl .bst ";
        public const string audioFileExtensions = " .aa .aax .aac .aiff .ape .dsf .flac .m4a .m4b .m4p .mp3 .mpc .mpp .ogg .oga .wav .wma .wv .webm ";
        public const string videoFileExtensions = " .mkv .ogv .avi .wmv .asf .mp4 .m4p .m4v .mpeg .mpg .mpe .mpv .mpg .m2v ";
        public const string imageFileExtensions = " .jpg .jpeg .jpe .jfif .png .gif .bmp .tif .tiff .webp .ico .psd .pcx .cr2 .nef .arw .rw2 ";
        public const int maxResultsWindowsIndexFreeVersion = 10;
    }
}
