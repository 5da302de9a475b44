/*
 * Holds one rights entry of two string identifiers and an allowed flag, all set by the constructor
 * and writable afterwards.
 */
namespace SelleVex.Delo.Models
{
    public class CardDocGroupRightsModel
    {
        public CardDocGroupRightsModel(
            string due,
            string cardDue,
            bool isAllowed)
        {
            Due = due;
            CardDue = cardDue;
            IsAllowed = isAllowed;
        }

        public string Due { get; set; }
        public string CardDue { get; set; }
        public bool IsAllowed { get; set; }
    }
}
