namespace TormeRa
{
    /// <summary>
    /// Where one context line of a result stands in its file's text, so the passage view can be
    /// cut around it without searching for it again.
    /// </summary>
    public class SearchResultLocation
    {
        public bool HasFragmentLocation { get; set; }
        public int FragmentIndex { get; set; }
        public int FragmentLength { get; set; }
    }
}
