namespace SylaVia
{
    /// <summary>
    /// Запись USER_CARD_DOCGROUP: разрешение (запрет) регистрации в группу документов для картотеки пользователя
    /// </summary>
    public sealed class UserCardDocGroup
    {
        public UserCardDocGroup(string cardDue, string docGroupDue, int allowed)
        {
            CardDue = cardDue;
            DocGroupDue = docGroupDue;
            Allowed = allowed;
        }

        public string CardDue { get; }

        public string DocGroupDue { get; }

        /// <summary>0 — запрещена, 1 — разрешена</summary>
        public int Allowed { get; }
    }
}
