using System.ComponentModel.DataAnnotations.Schema;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Poco.Bases;

namespace SelleVex.MelviliaDatabase.Poco
{
    /// <summary>
    /// Получатели исходящих документов
    /// </summary>
    [Table("OUT_ADDRESSEE")]
    public class Out_Addressee : BaseAuditableEntity
    {
        /// <summary>
        /// Идентификатор сообщения
        /// </summary>
        [Column("MESSAGE_ID")]
        // ReSharper disable once InconsistentNaming
        public int Message_Id { get; set; }
        /// <summary>
        /// Идентификатор для адресата
        /// </summary>
        [Column("ISN_REF_SEND")]
        // ReSharper disable once InconsistentNaming
        public int Isn_Ref_Send { get; set; }
        /// <summary>
        /// Код СМДО адресата
        /// </summary>
        [Column("SMDO_CODE")]
        // ReSharper disable once InconsistentNaming
        public string Smdo_Code { get; set; }
        /// <summary>
        /// Наименование адресата
        /// </summary>
        [Column("NAME")]
        public string Name { get; set; }
        /// <summary>
        /// Идентификатор абонента
        /// </summary>
        [Column("IdAbonent")]
        public string IdAbonent { get; set; }
        /// <summary>
        /// Дата доставки
        /// </summary>
        [Column("DELIVERY_DATE")]
        // ReSharper disable once InconsistentNaming
        public System.DateTime? Delivery_Date { get; set; }
        /// <summary>
        /// Регистрационный номер адресата
        /// </summary>
        [Column("REG_NUMBER")]
        // ReSharper disable once InconsistentNaming
        public string Reg_Number { get; set; }
        /// <summary>
        /// Дата присвоения регистрационного номера
        /// </summary>
        [Column("REGDATE")]
        public System.DateTime? Regdate { get; set; }
        /// <summary>
        /// Статус отправки сообщения в СМДО
        /// </summary>
        [Column("SMDO_STATUS")]
        // ReSharper disable once InconsistentNaming
        public MessageStatus Smdo_Status { get; set; }
        /// <summary>
        /// Статус доставки на сервер ЭСДО
        /// </summary>
        [Column("DELO_STATUS")]
        // ReSharper disable once InconsistentNaming
        public byte Delo_Status { get; set; }
    }
}
