/*
 * Holds an incoming sender's id, name and system descriptors as plain strings, with no JSON
 * attributes.
 */
namespace SelleVex.FormatSmdo
{
    public sealed class InSender30
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Sys_Id { get; set; }

        public string System { get; set; }

        public string System_Details { get; set; }
    }
}
