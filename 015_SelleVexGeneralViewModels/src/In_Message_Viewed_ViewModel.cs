/*
 * Holds the same three integer identifiers twice: once as a sealed class with settable properties
 * and once as a value-type struct with public fields.
 */
namespace SelleVex.GeneralViewModels
{
    public sealed class In_Message_Viewed_ViewModel
    {
        public int Id { get; set; }
        public int MESSAGE_ID { get; set; }
        public int UserIdMELVILIA { get; set; }
    }
    public struct InMsgViewed
    {
        /// <summary>
        /// Arguments map in order to Id, MESSAGE_ID and UserIdMELVILIA; default(InMsgViewed) leaves
        /// all three zero.
        /// </summary>
        public InMsgViewed(int id, int msgId, int userId)
        {
            Id = id;
            MESSAGE_ID = msgId;
            UserIdMELVILIA = userId;
        }

        public int Id;
        public int MESSAGE_ID;
        public int UserIdMELVILIA;
    }
}
