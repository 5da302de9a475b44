using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Модель таблицы актуального хоста пользователя
    /// </summary>
    [Table("OWNER_STREAM_ACTUAL")]
    public class StreamOwnerActual : BaseOwnerStream
    {
    }
}
