/*
 * Carries one organization record's fields as a mutable object, including identifiers, address,
 * tax codes, email and note. The internal constructor fills every property, and the public setters
 * let later code change them.
 */
namespace SylaVia
{
    public class OrganizForUpdateModel
    {
        internal OrganizForUpdateModel(
            int isn,
            string due,
            dynamic highNode,
            string classifName,
            object zipCode,
            string city,
            string address,
            string fullname,
            string okpo,
            string inn,
            string regionDue,
            string email,
            int mailForAll,
            int? isnAddrCat,
            string note)
        {
            this.Isn = isn;
            this.Due = due;
            // HighNode is a string, so the dynamic argument is converted at run time here, and a
            // non-string value makes this assignment throw.
            this.HighNode = highNode;
            this.ClassifName = classifName;
            // ZipCode keeps whatever object was passed, typed as dynamic, so any members used on
            // it are resolved only at run time.
            this.ZipCode = zipCode;
            this.City = city;
            this.Address = address;
            this.Fullname = fullname;
            this.Okpo = okpo;
            this.Inn = inn;
            this.RegionDue = regionDue;
            this.Email = email;
            this.MailForAll = mailForAll;
            this.IsnAddrCat = isnAddrCat;
            this.Note = note;
        }

        public int Isn { get; set; }
        public string Due { get; set; }
        public string HighNode { get; set; }
        public string ClassifName { get; set; }
        public dynamic ZipCode { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string Fullname { get; set; }
        public string Okpo { get; set; }
        public string Inn { get; set; }
        public string RegionDue { get; set; }
        public string Email { get; set; }
        public int MailForAll { get; set; }
        public int? IsnAddrCat { get; set; }
        public string Note { get; set; }
    }
}
