namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Базовый класс для файлов (вложений)
    /// </summary>
    public abstract class BaseFile : BaseAuditableEntity
    {
        /// <summary>
        /// Размер файла
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Количество ЭП
        /// </summary>
        public int CountEDS { get; set; }

        /// <summary>
        /// Идентификатор вложения
        /// </summary>
        public string AttachmentId { get; set; }
    }
}
