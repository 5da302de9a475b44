using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EApi;

namespace SylaVia
{
    /// <summary>Карточка связей</summary>
    public sealed class EdLinkCard : EApiBase
    {
        internal EdLinkCard(int isn, int parentRcIsn) : base(isn)
        {
            ParentRcIsn = parentRcIsn;
        }
        /// <summary>Идентификатор родительской регистрационной карточки в БД</summary>
        public int ParentRcIsn { get; }
        /// <summary>Тип связи между регистрационными карточками</summary>
        public EdLink TypeLink { get; internal set; }
        /// <summary>Ид рубрики связанной РК в MC‐ЭДО</summary>
        public string RcKind { get; internal set; }
    }
}
