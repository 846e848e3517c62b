namespace TormeRa
{
    /// <summary>
    /// The icons of the pages as base64 PNG, by name and size in pixels. The art is not part of
    /// this source: every known name gets a blank (transparent) placeholder of one pixel, which
    /// the page scales to the requested size; an unknown name gives null.
    /// </summary>
    public static class GeneralIcons
    {
        public const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        private static readonly string[] KnownIcons = { "search", "help", "upgrade", "folder", "language", "file" };

        public static string GetIcon(string name, int size)
        {
            return System.Array.IndexOf(KnownIcons, name) >= 0 && size > 0 ? BlankPng : null;
        }
    }
}
