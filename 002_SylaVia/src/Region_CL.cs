/*
 * Represents a region entry in a tree classifier, with an OKATO code on top of the base fields. It
 * can be built directly through the internal constructor or filled from an EApi.Regions object;
 * both routes set the same fields.
 */
using EApi;
using GarbeVio;
using System;

namespace SylaVia
{
    public sealed class Region_CL : _BaseTreeClassif, IClassifList
    {
        public Region_CL() : base()
        {
        }

        /// <summary>
        /// DCode and Name pass through EmptyToNull, while OKATO is stored exactly as given.
        /// </summary>
        internal Region_CL(int isn, int? parentIsn, bool isNode, string due, string name, string okato) : base()
        {
            Isn = isn;
            DCode = due.EmptyToNull();
            Name = name.EmptyToNull();
            ParentIsn = parentIsn;
            IsNode = isNode;
            OKATO = okato;
        }

        #region OKATO

        /// <summary>
        /// Only the internal constructor and FillByEapiSource can set this value.
        /// </summary>
        public string OKATO { get; private set; }

        #endregion

        #region IClassifList

        public void FillByEapiSource(object source)
        {
            var source_impl = source as EApi.Regions;
            if (source_impl != null)
            {
                Isn = Convert.ToInt32(source_impl.Isn);
                DCode = Convert.ToString(source_impl.DCode);
                Name = Convert.ToString(source_impl.Name);
                OKATO = Convert.ToString(source_impl.OKATO);
                // ParentIsn is nullable, so its value goes through EdConvert.ToInt_N rather than
                // Convert.ToInt32.
                ParentIsn = EdConvert.ToInt_N(source_impl.Parent.Isn);
                IsNode = source_impl.IsNode;
            }
            else
                throw new Exception();
        }

        #endregion
    }
}
