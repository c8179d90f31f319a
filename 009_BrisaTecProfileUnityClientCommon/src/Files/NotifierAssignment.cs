/*
 * Plain holder for one disk assignment: whom it applies to, plus the disk settings
 * BrivoTraExeConfig writes as its attributes and text.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public class NotifierAssignment
    {
        public string Sid { get; set; }

        public string Name { get; set; }

        public string Compression { get; set; }

        public string Size { get; set; }

        public string Format { get; set; }

        public string MultiSession { get; set; }
        public string Path { get; set; }
        public string Kind { get; set; }
    }
}
