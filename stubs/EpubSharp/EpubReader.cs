// SKELETON: to be written (issue 4).
namespace EpubSharp
{
    public static class EpubReader
    {
        public static EpubBook Read(string path) { throw new System.NotImplementedException(); }
    }

    public class EpubBook
    {
        public string ToPlainText() { throw new System.NotImplementedException(); }
    }
}
