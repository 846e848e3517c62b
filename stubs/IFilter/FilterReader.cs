// SKELETON: to be written (issue 4).
namespace EPocalipse.IFilter
{
    public class FilterReader : System.IO.StringReader
    {
        public FilterReader(string path) : base("") { throw new System.NotImplementedException(); }
    }
}
