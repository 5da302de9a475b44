namespace VellaDor
{
    /// <summary>
    /// Контстаны общие для проекта
    /// </summary>
    public sealed class CA_Consts
    {
        /// <summary>
        /// Имя файла форк-консоли
        /// </summary>
        public const string ED_AGENT_NAME = "EdAgent";
        /// <summary>
        /// Имя файла форк-консоли
        /// </summary>
        public const string ED_AGENT_NAME_EXE = "EdAgent.exe";

        /// <summary>
        /// Обозначение главного канала форк-консоли
        /// </summary>
        public const string MELVILIA_PIPE_MAIN = "MELVILIA_PIPE_MAIN";
        /// <summary>
        /// Обозначение канала форк-консоли для получения контента при использовании хеша
        /// </summary>
        public const string MELVILIA_PIPE_HASH = "MELVILIA_PIPE_HASH";
        /// <summary>
        /// Обозначение канала форк-консоли для криптографической операции, требующей ввода пароля
        /// </summary>
        public const string MELVILIA_PIPE_FORM = "MELVILIA_PIPE_FORM";

        /// <summary>
        /// Строковое обозначения успешного результата проверки подписи
        /// </summary>
        public const string SUCCESS = "SUCCESS";
        /// <summary>
        /// Строковое обозначения неуспешного результата проверки подписи
        /// </summary>
        public const string FAIL = "FAIL";

        /// <summary>
        /// Сепаратор запроса к форк-консоли
        /// </summary>
        public const string STR_SPL = "<!>";
    }
}
