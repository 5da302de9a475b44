namespace SelleVex.MelviliaDatabase
{
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Модель входящих сообщений для запросов, не отображаемая на БД
    /// </summary>
    [NotMapped]
    public class In_Message_ForQueries : In_Message
    {
    }
}
