/*
 * Fills a classifier list entry from an API source object: a CardIndex source has its Isn and Name
 * copied, and any other source is rejected.
 */
using System;
using EApi;
using Newtonsoft.Json;

namespace SylaVia
{
    /// <summary>
    /// Картотеки
    /// </summary>
    public sealed class CardIndex_CL : _BaseLineClassif, IClassifList
    {
        #region Constructors

        public CardIndex_CL()
        {
        }

        #endregion

        #region IClassifList

        public void FillByEapiSource(object source)
        {


            if (source is CardIndex A)
            {
                Isn = Convert.ToInt32(A.Isn);
                Name = Convert.ToString(A.Name);
                return;
            }


            // Reached for null or any non-CardIndex source, so callers get an exception instead of
            // an entry left empty.
            throw new Exception();
        }

        #endregion

    }
}
