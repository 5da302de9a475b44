/*
 * Official person: a name and the list of positions held.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;

    public sealed class InOfficialPerson30
    {
        public InName30 Name { get; set; }
        public List<InOfficial30> Official { get; set; }
    }
}
