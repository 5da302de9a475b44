/*
 * Package kinds numbered 0 to 3; only НеОпределён, the default, carries a Description attribute.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    public enum PackageTypeKind {
        [Description("Не определён")]
        НеОпределён = 0,
        Документ = 1,
        КвитанцияАдресата = 2,
        КвитанцияМаршрутизатора = 3
    }
}
