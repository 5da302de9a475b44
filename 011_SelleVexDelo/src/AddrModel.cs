/*
 * Immutable recipient records: the abstract base keeps the send and document reference numbers
 * with the recipient text, and the sealed variant adds an organization.
 */
using SylaVia;

namespace SelleVex.Delo
{

    public abstract class AddrModelBase
    {
        protected internal AddrModelBase(int isnRefSend, int isnRefDoc, string sendTo)
        {
            IsnRefSend = isnRefSend;
            IsnRefDoc = isnRefDoc;
            SendTo = sendTo;
        }

        public int IsnRefSend { get; }
        public int IsnRefDoc { get; }
        public string SendTo { get; }
    }

    public sealed class AddrModelSimple : AddrModelBase
    {
        /// <summary>
        /// The constructor is internal, so only code in this assembly builds these records.
        /// </summary>
        internal AddrModelSimple(int isnRefSend, OrganizModel organiz, int isnRefDoc, string sendTo) : base(isnRefSend, isnRefDoc, sendTo)
        {
            Organiz = organiz;
        }

        public OrganizModel Organiz { get; }
    }
}
