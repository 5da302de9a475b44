/*
 * Holds registration card data. The base class keeps the number, registration number and document
 * date. The sealed derived class adds the document kind, contents, file count, card fields and due
 * strings. Its only mutable member is the address list.
 */
using System;

namespace SelleVex.Delo
{
    public class RcModelSimple
    {
        protected internal RcModelSimple(int isn, string regNum, DateTime docDate)
        {
            Isn = isn;
            RegNum = regNum;
            DocDate = docDate;
        }

        public int Isn { get; }
        public string RegNum { get; }
        public DateTime DocDate { get; }
    }

    public sealed class RcModel : RcModelSimple
    {
        internal RcModel(int isn, string regNum, DateTime docDate, int docKind, string contents, int filesCnt, int cardRegIsn, string cardRegDue, string docGroupDue) : base(isn, regNum, docDate)
        {
            DocKind = docKind;
            Contents = contents;
            FilesCnt = filesCnt;

            // Starts as an empty array instead of null, so callers can loop over it before real
            // recipients are assigned.
            AddrList = new AddrModelSimple[0];

            CardRegIsn = cardRegIsn;
            CardRegDue = cardRegDue;

            DocGroupDue = docGroupDue;
        }

        public int DocKind { get; }
        public string Contents { get; }
        public int FilesCnt { get; }
        public int CardRegIsn { get; }
        public string CardRegDue { get; }
        public string DocGroupDue { get; }

        public AddrModelSimple[] AddrList { get; set; }

        /// <summary>
        /// For RegNum "12/3" this returns "от ", then the date, then " № 12/3". The date is
        /// formatted as a short date in the current culture.
        /// </summary>
        public override string ToString()
        {
            return $"от {DocDate.ToShortDateString()} № {RegNum}";
        }
    }
}
