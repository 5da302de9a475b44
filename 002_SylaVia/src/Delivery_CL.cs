/*
 * Holds one delivery classifier entry as an integer Isn and a string Name, filled from two loose
 * values or from an EApi.Delivery object.
 */
using System;


namespace SylaVia
{
    /// <summary>Классификатор delivery</summary>
    public sealed class Delivery_CL : _BaseLineClassif, IClassifList
    {
        public Delivery_CL()
        { }

        internal Delivery_CL(dynamic isn, dynamic name)
        {
            // A null isn gives 0; a non-numeric string throws FormatException.
            Isn = Convert.ToInt32(isn);
            Name = Convert.ToString(name);
        }

        public void FillByEapiSource(dynamic source)
        {
            // Any other source type, null included, throws a plain Exception and leaves Isn and
            // Name unchanged.
            if (source is EApi.Delivery el)
            {
                Isn = Convert.ToInt32(el.Isn);
                Name = Convert.ToString(el.Name);
            }
            else
                throw new Exception();
        }
    }
}
