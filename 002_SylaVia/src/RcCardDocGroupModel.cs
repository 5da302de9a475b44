/*
 * Immutable pair of a document group and a card, each given by an Isn, a Due and a name. The
 * values are set once by one of two internal constructors.
 */
namespace SylaVia
{
    public sealed class RcCardDocGroupModel
    {
        /// <summary>
        /// The parameterless constructor stands for an unresolved lookup: both Isn values are 0 and
        /// every text property holds the same fixed placeholder.
        /// </summary>
        internal RcCardDocGroupModel()
        {
            this.DocGroupIsn = 0;
            this.DocGroupDue = "не удалось определить";
            this.DocGroupName = "не удалось определить";
            this.CardIsn = 0;
            this.CardDue = "не удалось определить";
            this.CardName = "не удалось определить";
        }

        internal RcCardDocGroupModel(
            int dgIsn, 
            string dgDue, 
            string dgName,
            int cardIsn,
            string cardDue,
            string cardName)
        {
            this.DocGroupIsn = dgIsn;
            this.DocGroupDue = dgDue;
            this.DocGroupName = dgName;
            this.CardIsn = cardIsn;
            this.CardDue = cardDue;
            this.CardName = cardName;
        }

        public int DocGroupIsn { get; }
        public string DocGroupDue { get; }
        public string DocGroupName { get; }

        public int CardIsn { get; }
        public string CardDue { get; }
        public string CardName { get; }
    }
}
