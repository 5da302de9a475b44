/*
 * Holds one addressee row of an outgoing document as four values that the constructor sets and
 * that any caller can later change through public setters.
 */
namespace SelleVex.GeneralViewModels
{
    public class AddressOutSending
    {
        public AddressOutSending(string name, string org, string idAbonent, byte sedEntry)
        {
            Name = name;
            Org = org;
            IdAbonent = idAbonent;
            SedEntry = sedEntry;
        }

        public string Name { get; set; }
        public string Org { get; set; }
        public string IdAbonent { get; set; }
        public byte SedEntry { get; set; }
    }
}
