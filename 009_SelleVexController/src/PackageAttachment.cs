/*
 * Describes one attachment of a received package: identifiers and size are fixed at construction,
 * FilePath is settable, and each instance gets its own random UserRequestServiceId.
 */
using System;

namespace SelleVex.Controller
{
    public sealed class PackageAttachment
    {
        public PackageAttachment(string packageId, string id, string attachName, long size)
        {
            PackageId = packageId;
            Id = id;
            AttachName = attachName;
            Size = size;
            UserRequestServiceId = Guid.NewGuid();
        }

        public string PackageId { get; }
        public string Id { get; }
        public string AttachName { get; }
        public long Size { get; }
        public string FilePath { get; set; }
        public Guid UserRequestServiceId { get; set; }
    }
}
