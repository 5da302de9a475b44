/*
 * Holds a postal address as separate parts from street to postbox, plus a whole value and a
 * nontypical text. With no JSON attributes, the property names as written become the keys.
 */
namespace SelleVex.FormatSmdo
{
    public class OutAddress30
    {
        public string street { get; set; }

        public string house { get; set; }

        public string building { get; set; }

        public string flat { get; set; }

        public string settlement { get; set; }

        public string district { get; set; }

        public string region { get; set; }

        public string country { get; set; }

        public string postcode { get; set; }

        public string postbox { get; set; }

        public string value { get; set; }

        public string nontypical { get; set; }
    }
}
