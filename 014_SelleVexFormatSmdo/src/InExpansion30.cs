/*
 * Expansion block pairing a control set with a variable set.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public sealed class InExpansion30
    {
        public InControlset30 Controlset { get; set; }
        public InVarset30 Varset { get; set; }
    }
}
