/*
 * Immutable pair of a user id and a name, both set once by the constructor.
 */
namespace SELLEVEX
{
    public sealed class UserInfo
    {
        public UserInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id
        {
            get;
        }

        public string Name
        {
            get;
        }
    }
}
