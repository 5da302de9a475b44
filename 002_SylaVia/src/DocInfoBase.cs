using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EApi;

namespace SylaVia
{
    /// <summary>Карточка должностного лица</summary>
    public sealed class EdDepartment : EApiBase
    {
        internal EdDepartment(int isn) : base(isn) { }
        /// <summary>Фамилия, имя, отчество</summary>
        public string Surname { get; internal set; }
        /// <summary>Фамилия</summary>
        public string LastName { get; internal set; }
        /// <summary>Имя</summary>
        public string FirstName { get; internal set; }
        /// <summary>Отчество</summary>
        public string MiddleName { get; internal set; }
        /// <summary>Занимаемая должность</summary>
        public string Position { get; internal set; }
    }

    /// <summary>Карточка предприятия или организации</summary>
    public sealed class EdOrganiz : EApiBase
    {
        internal EdOrganiz(int isn) : base(isn) { }
        /// <summary>Полное название учреждения</summary>
        public string Name { get; internal set; }
    }

    /// <summary>Экземпляр документа, который согласуется, подписывается или утверждается</summary>
    public sealed class EdSign : EApiBase
    {
        internal EdSign(int isn) : base(isn) { }
        /// <summary>Должностное лицо, подписывающее документ</summary>
        public EdDepartment Who_sign { get; internal set; }
    }

    /// <summary>Корреспондент</summary>
    public sealed class EdCorresp : EApiBase
    {
        internal EdCorresp(int isn) : base(isn) { }
        /// <summary>Информация о подписи</summary>
        public string Sign { get; internal set; }
        /// <summary>Организация корреспондента (в составе справочника организаций)</summary>
        public EdOrganiz Organiz { get; internal set; }
    }

    /// <summary>Основная информация об индексах подразделений из регистрационного журнала МС-ЭДО</summary>
    public sealed class EdCardIndex : EApiBase
    {
        internal EdCardIndex() { }
        internal void FillForEapi(CardIndex card)
        {
            if (card != null && card.ErrCode != -100)
            {
                Isn = Convert.ToInt32(card.Isn);
                Name = Convert.ToString(card.Name);
            }
        }
        internal void FillForGraf(dynamic card)
        {
            if (card != null && card.ErrCode != -100)
            {
                Isn = Convert.ToInt32(card.isnNode);
                Name = Convert.ToString(card.classifName);
            }
        }
        /// <summary>Наименование индекса</summary>
        public string Name { get; private set; }
    }
}
