using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EApi;

namespace SylaVia
{
    /// <summary>Файл</summary>
    public sealed class EdFile : EApiBase
    {
        internal List<EdEds> _EDSes = new List<EdEds>();

        internal EdFile(int isn, int parentRcIsn) : base(isn)
        {
            ParentRcIsn = parentRcIsn;
        }
        /// <summary>Идентификатор родительской регистрационной карточки в БД</summary>
        public int ParentRcIsn { get; }
        /// <summary>Название файла</summary>
        public string Name { get; internal set; }
        /// <summary>Описание или аннотация к файлу</summary>
        public string Descript { get; internal set; }
        /// <summary>Дата создания файла в системе</summary>
        public DateTime Date_CR { get; internal set; }
        /// <summary>Информация о всех ЭП</summary>
        public IReadOnlyList<EdEds> EDSes { get { return _EDSes.AsReadOnly(); } }
    }
}
