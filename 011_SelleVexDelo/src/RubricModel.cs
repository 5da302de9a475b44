/*
 * Immutable rubric with a name and a code. ToString returns the name, so any text display of the
 * object shows the name.
 */
namespace SelleVex.Delo
{
    public sealed class RubricModel
    {
        public RubricModel(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; }
        public string Code { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
