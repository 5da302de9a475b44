/*
 * Gives each row a set of named string cells that are looked up by name without regard to case,
 * plus a helper that reads one cell as a boolean.
 */
using System;
using System.Collections.ObjectModel;
using GarbeVio;

namespace SylaVia
{
    public sealed class EdColunmCollection: KeyedCollection<string, EdDataColumn>
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "ISN" and "isn" the same key, so adding a second column whose
        /// name differs only in case throws.
        /// </summary>
        internal EdColunmCollection() : base( StringComparer.OrdinalIgnoreCase ) { }
        protected override string GetKeyForItem( EdDataColumn item ) => item.Name;
    }

    public sealed class EdDataColumn
    {
        public String Name { get; internal set; }
        public string Data { get; internal set; }

        public override string ToString() { return this.Name; }

        /// <summary>
        /// Only "1", "0", "true" and "false" are accepted, the last two in any case; "Yes" or " 1"
        /// throws InvalidCastException.
        /// </summary>
        public bool AsBool() {
            if( Data == "1" || Data.EqualsIgnoreCase( "true" ) )
                return true;
            else if( Data == "0" || Data.EqualsIgnoreCase( "false" ) )
                return false;
            else
                throw new InvalidCastException( "Не удалось преобразовать '"+Data+"' в тип " + typeof(bool).Name );
        }
    }
}
