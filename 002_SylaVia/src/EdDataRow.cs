/*
 * A row that exposes its cells as a name-keyed column collection.
 */
namespace SylaVia
{
    public sealed class EdDataRow
    {
        internal EdDataRow() { }
        public EdColunmCollection Columns { get; internal set; }
    }
}
