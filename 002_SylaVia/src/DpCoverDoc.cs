/*
 * Builds a read-only cover document record by converting eight dynamic inputs to fixed types in
 * the constructor. After construction, only NULL_CORR_NAME can change, and only from inside the
 * assembly.
 */
namespace SylaVia
{
    using System;
    public sealed class DpCoverDoc
    {
        internal DpCoverDoc(dynamic isn, dynamic contents, dynamic corresp, dynamic outNum, dynamic outDate, dynamic signer, dynamic consists, dynamic note)
        {
            // Convert.ToInt32 gives 0 for null and throws for text that is not a number, so a bad
            // key stops construction.
            this.Isn = Convert.ToInt32(isn);
            this.Contents = Convert.ToString(contents);
            this.Corresp = Convert.ToString(corresp);
            this.OutNum = Convert.ToString(outNum);
            DateTime dateTime;
            try
            {
                // A date that does not parse leaves OutDate null instead of failing construction.
                if(DateTime.TryParse(Convert.ToString(outDate), out dateTime))
                {
                    this.OutDate = dateTime;
                }
            }
            catch { }
            this.Signer = Convert.ToString(signer);
            this.Consists = Convert.ToString(consists);
            this.Note = Convert.ToString(note);
        }
        public int Isn { get; }
        public string Contents { get; }
        public string Corresp { get; }
        public string OutNum { get; }
        public DateTime? OutDate { get; }
        public string Signer { get; }
        public string Consists { get; }
        public string Note { get; }
        public bool NULL_CORR_NAME { get; internal set; }
    }
}
