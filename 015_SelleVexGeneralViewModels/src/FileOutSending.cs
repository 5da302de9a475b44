/*
 * Describes one file of an outgoing document: its name, attachment name, size as a long, and a
 * byte-sized CountEds. All of them can be set after construction.
 */
namespace SelleVex.GeneralViewModels
{
    public class FileOutSending
    {
        public FileOutSending(string name, string attachName, long size, byte countEds)
        {
            Name = name;
            AttachName = attachName;
            Size = size;
            CountEds = countEds;
        }

        public string Name { get; set; }
        public string AttachName { get; set; }
        public long Size { get; set; }
        public byte CountEds { get; set; }
    }
}
