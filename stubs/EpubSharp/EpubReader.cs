// Stand-in for EpubSharp, an EPUB library that no package registry serves here. It does the real
// work by handing on to the VersOne.Epub package: the book's reading order, as text.
using System.Text;
using System.Text.RegularExpressions;

namespace EpubSharp
{
    public static class EpubReader
    {
        public static EpubBook Read(string path)
        {
            // RELAXED lets through the validation slips common in real-world books.
            return new EpubBook(VersOne.Epub.EpubReader.ReadBook(path, VersOne.Epub.Options.EpubReaderOptionsPreset.RELAXED));
        }
    }

    public class EpubBook
    {
        private readonly VersOne.Epub.EpubBook _book;

        internal EpubBook(VersOne.Epub.EpubBook book)
        {
            _book = book;
        }

        /// <summary>
        /// The HTML of each reading-order document with its tags removed and entities decoded.
        /// </summary>
        public string ToPlainText()
        {
            var text = new StringBuilder();
            foreach (var file in _book.ReadingOrder)
            {
                string html = Regex.Replace(file.Content, @"<(script|style|head)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Block ends become line ends so paragraphs do not run together.
                html = Regex.Replace(html, @"</(p|div|h\d|li|tr)\s*>|<br\s*/?>", "\n", RegexOptions.IgnoreCase);
                text.AppendLine(System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")));
            }
            return text.ToString();
        }
    }
}
