/*
 * Lists three operation kinds with short Russian Description attributes;
 * DelContactOperKindExtensions repeats these texts by hand. ChangeMember is 0.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    public enum DelContactOperKind {
        [Description("изм. предст.")]
        ChangeMember = 0,
        [Description("сверка спр.")]
        DictLogs = 1,
        [Description("отключен от АИС МВ")]
        DisconectFromAis = 2
    }
}
