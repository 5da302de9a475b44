using System;
using EApi;

namespace SylaVia
{
    /// <summary>Информация об отсоединенной ЭП</summary>
    public sealed class EdEds : EApiBase
    {
        internal EdEds(int isn, int parentRcIsn, int parentFileIsn) : base(isn)
        {
            ParentRcIsn = parentRcIsn;
            ParentFileIsn = parentFileIsn;
        }
        /// <summary>Идентификатор родительской регистрационной карточки в БД</summary>
        public int ParentRcIsn { get; }
        /// <summary>Идентификатор файла - родителя в БД</summary>
        public int ParentFileIsn { get; }
        /// <summary>Информация о владельце сертификата для проверки ЭП</summary>
        public string Certificate_Owner { get; internal set; }
        /// <summary>Дата подписи</summary>
        public DateTime? SignDate { get; internal set; }
        /// <summary>Тип подписи из перечня типов ЭП<para/>
        /// • 0 – подпись отсоединенная<para/>
        /// • 1 – обычная проштампованная подпись исполнителя<para/>
        /// • 2 – простая подпись<para/>
        /// • 3 – усиленная неквалифицированная подпись<para/>
        /// • 4 – усиленная квалифицированная подпись<para/>
        /// • 5 – усиленная квалифицированная подпись по ГОСТ 34.10‐2012<para/>
        /// • 6 – усиленная квалифицированная подпись по ГОСТ 1995 года<para/>
        /// • пусто – отсутствует ЭП
        /// </summary>
        public SignKind_CL SignKind { get; internal set; }
    }
}
