/*
 * Fills a flat (line) classifier entry from an EApi.RollType object, copying its Isn and Name.
 */
using EApi;
using GarbeVio;
using System;

namespace SylaVia
{
    public sealed class RollType_CL : _BaseLineClassif, IClassifList
    {
        public RollType_CL() : base()
        {
        }

        #region IClassifList

        public void FillByEapiSource(object source)
        {
            var source_impl = source as EApi.RollType;
            // A null source or one of another type fails the cast and raises a plain Exception.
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
