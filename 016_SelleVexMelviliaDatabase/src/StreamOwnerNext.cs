using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Модель таблицы следующего хоста пользователя
    /// </summary>
    [Table("OWNER_STREAM_NEXT")]
    public class StreamOwnerNext : BaseOwnerStream
    {
    }
}
