/*
 * Plain holder for a document type and sender details with no JSON attributes. The int constructor
 * sets only docType, and every other property stays null until assigned.
 */
using SelleVex.GeneralViewModels;

namespace SelleVex.FormatSmdo
{
    public class Varset
    {
        public Varset()
        {
        }

        public Varset(int docType)
        {
            this.docType = docType;
        }


        public int docType { get; set; }

        public string realSenderName { get; set; }

        public RegNumber30 realRegNumber { get; set; }

        public OutAddress30 address { get; set; }

        public string unp { get; set; }

        public string email { get; set; }
    }
}
