/*
 * Wraps the list of incoming tasks under a single Task property.
 */
using System.Collections.Generic;
namespace SelleVex.FormatSmdo
{
    public sealed class InTaskList30
    {
        public List<InTask30> Task { get; set; }
    }
}
