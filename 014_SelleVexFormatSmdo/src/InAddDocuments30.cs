/*
 * Holds additional documents as a list of InFolder30 folders.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;

    public sealed class InAddDocuments30
    {
        public List<InFolder30> Folder { get; set; }
    }
}
