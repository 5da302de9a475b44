using EdModels;
using System;
using System.Collections.Generic;

namespace SylaVia
{
    /// <summary> Карточка рег.-контр. документа/коллективного обращения/обращения/письма и т.п </summary>
    public sealed class DpFlatRc : BaseDeloRecord
    {
        internal DpFlatRc(int isn, int objKind) : base(isn) {
            Kind = (RcType)objKind;
            AddProps = new Dictionary<string, object>();            
        }

        /// <summary> Внешний регистрационно-контрольный номер </summary>
        public string CardRegDue { get; internal set; }

        public RcType Kind { get; internal set; }

        /// <summary> Регистрационный номер РК </summary>
        public string RegNumber { get; internal set; }

        /// <summary> Регистрационная дата РК </summary>
        public DateTime RegDate { get; internal set; }

        /// <summary> Плановая дата исполнения РК </summary>
        public DateTime? PlanDate { get; internal set; }

        /// <summary> Фактическая дата исполнения РК </summary>
        public DateTime? FactDate { get; internal set; }

        /// <summary> Краткое содержание РК </summary>
        public string Contents { get; internal set; }

        /// <summary> Примечание к РК </summary>
        public string Note { get; internal set; }

        /// <summary> Есть ссылка на коллективное обращение </summary>
        public bool IsCollective { get; internal set; }

        /// <summary> На РК был получен анонимный ответ </summary>
        public bool IsAnonim { get; internal set; }

        /// <summary> Дополнительные свойства РК. Ключ в словаре - свойство, Значение в словаре - значение свойства  </summary>
        public Dictionary<string, object> AddProps { get; internal set; }
    }
}
