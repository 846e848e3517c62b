using System.Collections.Generic;

namespace TormeRa.OutlookStorage
{
    // SKELETON: to be written (issue 4).
    public class Message
    {
        public Message(string path) { throw new System.NotImplementedException(); }
        public string Subject { get; }
        public string BodyText { get; }
        public List<Recipient> Recipients { get; } = new List<Recipient>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }

    public class Recipient
    {
        public string Type { get; set; }
        public string Email { get; set; }
    }

    public class Attachment
    {
        public string Filename { get; set; }
        public byte[] Data { get; set; }
    }
}
