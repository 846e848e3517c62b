namespace TormeRa.OutlookStorage
{
    /// <summary>
    /// One attachment of a .msg: its file name and bytes.
    /// </summary>
    public class Attachment
    {
        public string Filename { get; set; }
        public byte[] Data { get; set; }
    }
}
