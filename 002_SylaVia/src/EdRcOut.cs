using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EApi;

namespace SylaVia
{
    /// <summary>Исходящая рег.карточка</summary>
    public sealed class EdRcOut : EApiBase
    {
        internal List<EdFile> _Files = new List<EdFile>();
        internal List<Rubric_CL> _Rubrics = new List<Rubric_CL>();
        internal List<EdLinkCard> _LinkRefs = new List<EdLinkCard>();
        internal List<EdAddProp> _AddProps = new List<EdAddProp>();
        internal List<EdAddresse> _Addresses = new List<EdAddresse>();
        internal List<EdSign> _PersonSigns = new List<EdSign>();
        internal List<EdCorresp> _Corresps = new List<EdCorresp>();

        internal EdRcOut(int isn, RcType kind) : base(isn)
        {
            Kind = kind;
        }
        /// <summary>Группа регистрационных карточек</summary>
        public RcType Kind { get; }

        /// <summary>Код вида документа в соответствии с классификатором видов</summary>
        public string DocGroupDCode { get; internal set; }
        /// <summary>Регистрационный номер документа</summary>
        public string RegNum { get; internal set; }
        /// <summary>Дата исходящего документа</summary>
        public DateTime DocDate { get; internal set; }
        /// <summary>Основная информация об индексах подразделений из регистрационного журнала МС-ЭДО</summary>
        public EdCardIndex CardReg { get; internal set; }
        /// <summary>Содержание документа</summary>
        public string Contents { get; internal set; }
        /// <summary>Примечание</summary>
        public string Note { get; internal set; }
        /// <summary>Состав</summary>
        public string Consist { get; internal set; }
        /// <summary>Экземпляр</summary>
        public string Specimen { get; internal set; }
        /// <summary>Уровень конфиденциальности от 1 (общедоступный - минимальный) до 5 (особой важности - максимальный)</summary>
        public EdSecurity Security { get; internal set; }
        /// <summary>Файлы со связанным электронным документом (и ЭП)</summary>
        public List<EdFile> Files { get { return _Files; } }
        /// <summary>Тематические рубрики, к которым относится данный документ</summary>
        public List<Rubric_CL> Rubrics { get { return _Rubrics; } }
        /// <summary>Связи на регистрационные карточки</summary>
        public List<EdLinkCard> LinkRefs { get { return _LinkRefs; } }
        /// <summary>Доп. информация карточки</summary>
        public List<EdAddProp> AddProps { get { return _AddProps; } }
        /// <summary>Адресаты</summary>
        public List<EdAddresse> Addresses { get { return _Addresses; } }
        /// <summary>Должностные лица, подписывающие документ</summary>
        public List<EdSign> PersonSigns { get { return _PersonSigns; } }
        /// <summary>Корреспонденты (отправители для входящего документа)</summary>
        public List<EdCorresp> Corresps { get { return _Corresps; } }
    }
}
