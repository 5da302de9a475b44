namespace SelleVex.Mail
{
    /// <summary>
    /// Главный класс для работы с почтой
    /// </summary>
    public static class EmailMaster
    {
        /// <summary>
        /// Проверка подключения к почте для исходящей почты
        /// </summary>
        public static void CheckConnection(string emailFrom, string emailLogin, string emailPassword,
            string serverSmtp, int serverSmtpPort, string serverPop, int serverPopPort)
        {
            EmailSender.TestSmtp(emailFrom, serverSmtp, serverSmtpPort, emailLogin, emailPassword);
        }
    }
}
