namespace SelleVex.MelviliaDatabase.Poco.Bases
{
    /// <summary>
    /// Базовый класс. Являться предком для отправляемого и полученного файла
    /// </summary>
    public abstract class BaseFile : BaseAuditableEntity
    {
        public long Size { get; set; }

        public int CountEDS { get; set; }

        // ReSharper disable once InconsistentNaming
        public string AttachmentId { get; set; }
    }
}
