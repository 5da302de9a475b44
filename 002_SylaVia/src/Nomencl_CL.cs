/*
 * Fills a tree-classifier entry from an EApi.Nomencl object, copying only its Isn and Name; any
 * other input is rejected.
 */
using EApi;
using GarbeVio;
using System;

namespace SylaVia
{
    public sealed class Nomencl_CL : _BaseTreeClassif, IClassifList
    {
        public Nomencl_CL() : base()
        {
        }

        #region IClassifList

        public void FillByEapiSource(object source)
        {
            var source_impl = source as EApi.Nomencl;
            // A null source or one of another type fails the cast and ends in a plain Exception
            // with no message.
            if (source_impl != null)
            {
                Isn = Convert.ToInt32(source_impl.Isn);
                Name = Convert.ToString(source_impl.Name);
            }
            else
                throw new Exception();
        }

        #endregion
    }
}
