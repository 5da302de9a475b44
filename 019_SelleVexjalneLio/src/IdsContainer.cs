/*
 * Wraps an array of ids, assigned once by the constructor and read-only afterwards.
 */
namespace SelleVex.jalneLio
{
    internal sealed class IdsContainer
    {
        public string[] ids { get; }

        internal IdsContainer(string[] confirmIds) => ids = confirmIds;
    }
}
