namespace TormeRa
{
    // SKELETON: to be written (issue 6).
    public class TextFragmentWindow
    {
        public string Text { get; private set; }
        public bool FragmentFound { get; private set; }
        public int FragmentOffset { get; private set; }
        public bool IsTruncatedAtStart { get; private set; }
        public bool IsTruncatedAtEnd { get; private set; }
        public static TextFragmentWindow Create(string text, string fragment, int contextChars) { throw new System.NotImplementedException(); }
        public static TextFragmentWindow CreateAtPosition(string text, int index, int length, int contextChars) { throw new System.NotImplementedException(); }
    }
}
