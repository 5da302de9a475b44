/*
 * Immutable document kind with a name, an identifier and a deleted flag, all set by the
 * constructor.
 */
namespace SelleVex.Delo
{
    public sealed class DocKindModel
    {
        public DocKindModel(string name, string identifier, bool isDeleted)
        {
            Name = name;
            Identifier = identifier;
            IsDeleted = isDeleted;
        }

        public string Name { get; }
        public string Identifier { get; }
        public bool IsDeleted { get; }
    }
}
