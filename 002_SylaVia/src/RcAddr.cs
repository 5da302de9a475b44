using System;

namespace SylaVia
{
    /// <summary> Ссылка на корреспондента РК</summary>
    public sealed class RcAddr
    {
        internal RcAddr() { }

        /// <summary> Код категории</summary>
        [Obsolete("rename to OrgCategoryIsn")]
        public int? CategoryIsn { get; internal set; }

        /// <summary> На карточке указана организация</summary>
        public bool IsOrg { get; internal set; }

        /// <summary> Ссылка для внутреннего использования</summary>
        public int Isn { get; internal set; }

        /// <summary> Карточка, к которому относится ссылка на корреспондента</summary>
        public int RcIsn { get; internal set; }

        /// <summary> Дата отправки</summary>
        public DateTime? SendDat { get; internal set; }

        /// <summary> Примечание</summary>
        public string Note { get; internal set; }

        /// <summary> Исходящий номер</summary>
        public string RegNum { get; internal set; }

        /// <summary> Исходящий, дата</summary>
        public DateTime? RegDat { get; internal set; }

        /// <summary> Код способа отправки/доставки</summary>
        public int? DelivIsn { get; internal set; }

        /// <summary> Название способа отправки/доставки</summary>
        public string DelivName { get; internal set; }

        /// <summary> Код должности/состава в справочнике должностей/составов организаций</summary>
        [Obsolete("delete")]
        public int? CtzIsn { get; internal set; }

        /// <summary> Название должности/состава в справочнике должностей/составов организаций</summary>
        [Obsolete("delete")]
        public string CtzName { get; internal set; }

        /// <summary> Дополнительный номер организации в справочнике организаций</summary>
        public string OrgDue { get; internal set; }

        /// <summary> Название организации</summary>
        [Obsolete("rename to Name")]
        public string OrgName { get; internal set; }

        /// <summary> УНП организации в справочнике организаций</summary>
        public string OrgUnp { get; internal set; }

        /// <summary> Код контактного лица/состава в справочнике контактных лиц/состав организаций</summary>
        [Obsolete("delete")]
        public int? OrgCtIsn { get; internal set; }

        /// <summary> Название контактного лица/состава в справочнике контактных лиц/состав организаций</summary>
        [Obsolete("delete")]
        public string OrgCtName { get; internal set; }
    }
}
