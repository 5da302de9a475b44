/*
 * Holds one link between registration-control records: the linked card, the link type, and the
 * reverse link's ISN, name and category. Constructors and setters are internal, so only this
 * assembly builds these objects.
 */
namespace SylaVia
{
    /// <summary> Связанные записи регистрационно-контрольных документов</summary>
    public class DpRefLink
    {
        internal DpRefLink() { }

        public int Isn { get; internal set; }

        public DpFlatRc RcLink { get; internal set; }

        public DpTypeLink TypeLink { get; internal set; }

        public int? BackLinkIsn { get; internal set; }

        public string BackLinkName { get; internal set; }

        public LinkCategory BackLinkCategory { get; internal set; }

        public string RcKind { get; internal set; }
    }

    /// <summary> Краткая информация о типе связи </summary>
    public sealed class DpTypeLink
    {
        internal DpTypeLink(int isn, string name) { Isn = isn; Name = name; }

        public int Isn { get; }

        public string Name { get; }

        /// <summary>
        /// Unlike Isn and Name, which are fixed by the constructor, Category has a public setter
        /// and can change after construction.
        /// </summary>
        public LinkCategory Category { get; set; }
    }
}
