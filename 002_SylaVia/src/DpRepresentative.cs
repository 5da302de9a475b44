/*
 * Holds a representative's surname, post and phone, each converted from a dynamic value with
 * Convert.ToString.
 */
namespace SylaVia
{
    public sealed class DpRepresentative
    {
        public DpRepresentative(dynamic surname, dynamic duty, dynamic phone)
        {
            Surname = System.Convert.ToString(surname);
            // The duty argument becomes Post.
            Post = System.Convert.ToString(duty);
            Phone = System.Convert.ToString(phone);
        }

        public string Surname { get; }

        public string Post { get; }

        public string Phone { get; }

    }
}
