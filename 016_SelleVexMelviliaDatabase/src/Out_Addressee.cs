using System;
using System.ComponentModel.DataAnnotations.Schema;

using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Описывает сущность данных таблицы "OUT_ADDRESSEE"
    /// </summary>
    [Table("OUT_ADDRESSEE")]
    public class Out_Addressee : BaseAuditableEntity
    {
        /// <summary>
        /// id исходящего сообщения из таблицы Out_Message
        /// </summary>
        [Column("MESSAGE_ID")]
        public int Message_Id { get; set; }

        /// <summary>
        /// Таблица-значение =ИдРК= документа-получателя
        /// </summary>
        [Column("ISN_REF_SEND")]
        public int Isn_Ref_Send { get; set; }

        /// <summary>
        /// Идентификатор получателя
        /// </summary>
        [Column("SMDO_CODE")]
        public string Smdo_Code { get; set; }

        /// <summary>
        /// Наименование получателя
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
        public DateTime? Delivery_Date { get; set; }

        /// <summary>
        /// Регистрационный номер документа
        /// </summary>
        [Column("REG_NUMBER")]
        public string Reg_Number { get; set; }

        /// <summary>
        /// Дата регистрации документа
        /// </summary>
        [Column("REGDATE")]
        public DateTime? Regdate { get; set; }

        /// <summary>
        /// Статус исходящего сообщения в СМДО
        /// </summary>
        [Column("SMDO_STATUS")]
        public MessageStatus Smdo_Status { get; set; }

        /// <summary>
        /// Статус отправки согласно уведомлениям о регистрации, полученным из СЭД 
        /// </summary>
        [Column("DELO_STATUS")]
        public byte Delo_Status { get; set; }
    }
}
