using System;
using System.Diagnostics.CodeAnalysis;

namespace SylaVia
{
    /// <summary> Подобраная номенклатура</summary>
    public sealed class NomenclModel
    {
        /// <summary> Инициализирует новый экземпляр класса NomenclModel</summary> 
        [Obsolete("Make ctor internal"), SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
        public NomenclModel(int isn, string name, int yearNum, int? endYear, string due, string nomNum, string security, int? e_document)
        {
            ISN_LCLASSIF = isn;
            CLASSIF_NAME = name;
            YEAR_NUMBER = yearNum;
            END_YEAR = endYear;
            DUE = due;
            NOM_NUMBER = nomNum;
            SECURITY = security;
            E_DOCUMENT = e_document;
            E_Symbol = E_DOCUMENT == 1 ? "@" : " ";
        }

        /// <summary> ИСН - Вид журнала</summary>
        public int ISN_LCLASSIF { get; }

        /// <summary> Название элемента справочника номенклатуры дел</summary>
        public string CLASSIF_NAME { get; }

        /// <summary> Год начала</summary>
        public int YEAR_NUMBER { get; }

        /// <summary> Год окончания</summary>
        public int? END_YEAR { get; }

        /// <summary> Код номенклатуры в справочнике Номенклатура дел</summary>
        public string DUE { get; }

        /// <summary> Индекс номенклатуры</summary>
        public string NOM_NUMBER { get; }

        /// <summary> Код уровня доступа к записям. Код элемента описания из класса ACCESS</summary>
        public string SECURITY { get; }

        /// <summary> Признак наличия электронного образа. Подробнее:<see cref="SylaVia.Cs.Consts.E_Document"/></summary>
        public int? E_DOCUMENT { get; }

        /// <summary> Символ «@» означающий, что в деле присутствуют документы в формате электронной копии (только для чтения)</summary>
        public string E_Symbol { get; }
    }
}
