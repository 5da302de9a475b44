namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Базовый класс для квитанций
    /// </summary>
    public class Base_Receipt : BaseAuditableEntity
    {
        /// <summary>
        /// Идентификатор сущности в базе
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Идентификатор пакета, переданыый транспортным средством
        /// </summary>
        public string PackageId { get; set; }
    }
}
