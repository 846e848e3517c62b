namespace TormeRa.OutlookStorage
{
    /// <summary>
    /// One recipient of a .msg: its type (To, CC or BCC) and address.
    /// </summary>
    public class Recipient
    {
        public string Type { get; set; }
        public string Email { get; set; }
    }
}
