/*
 * Holds one contact: a read-only Isn, deleted flag and surname, plus a settable Post, which
 * ToString returns as the display text.
 */
namespace SylaVia
{
    public class ContactModel
    {
        public ContactModel(int isn, bool deleted, string surname, string post)
        {
            Isn = isn;
            Deleted = deleted;
            Surname = surname;
            Post = post;
        }
        public int Isn { get; }
        public bool Deleted { get; }
        public string Surname { get; }
        public string Post { get; set; }

        public override string ToString()
        {
            return Post;
        }
    }
}
