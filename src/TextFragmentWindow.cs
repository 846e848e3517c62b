using System;

namespace TormeRa
{
    /// <summary>
    /// The slice of a file's text that the passage view shows around one match, so a large file
    /// is not rendered whole. FragmentOffset is where the match starts inside Text.
    /// </summary>
    public class TextFragmentWindow
    {
        public string Text { get; private set; }
        public bool FragmentFound { get; private set; }
        public int FragmentOffset { get; private set; }
        public bool IsTruncatedAtStart { get; private set; }
        public bool IsTruncatedAtEnd { get; private set; }

        /// <summary>
        /// Finds the fragment as it is, else trimmed and ignoring case. When it is absent, Text is
        /// the start of the text, up to contextChars * 2 characters.
        /// </summary>
        public static TextFragmentWindow Create(string text, string fragment, int contextChars)
        {
            int index = text.IndexOf(fragment, StringComparison.Ordinal);
            if (index < 0)
                index = text.IndexOf(fragment.Trim(), StringComparison.OrdinalIgnoreCase);
            return index < 0 ? NotFound(text, contextChars) : CreateAtPosition(text, index, fragment.Length, contextChars);
        }

        /// <summary>
        /// Cuts contextChars on each side of the match at index. A match that does not lie inside
        /// the text counts as not found, so the caller never slices past the end.
        /// </summary>
        public static TextFragmentWindow CreateAtPosition(string text, int index, int length, int contextChars)
        {
            if (index < 0 || length < 0 || index + length > text.Length)
                return NotFound(text, contextChars);
            int start = Math.Max(0, index - contextChars);
            int end = Math.Min(text.Length, index + length + contextChars);
            return new TextFragmentWindow
            {
                Text = text.Substring(start, end - start),
                FragmentFound = true,
                FragmentOffset = index - start,
                IsTruncatedAtStart = start > 0,
                IsTruncatedAtEnd = end < text.Length
            };
        }

        private static TextFragmentWindow NotFound(string text, int contextChars)
        {
            int end = Math.Min(text.Length, contextChars * 2);
            return new TextFragmentWindow { Text = text.Substring(0, end), IsTruncatedAtEnd = end < text.Length };
        }
    }
}
