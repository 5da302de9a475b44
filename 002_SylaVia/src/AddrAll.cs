/*
 * Defines two data holders: a citizen address whose properties only this assembly can set, and an
 * address category built from runtime-typed values.
 */
using System;

namespace SylaVia
{
    public sealed class CitizenAddress
    {
        public DpRegion Region { get; internal set; }
        public string City { get; internal set; }
        public string Address { get; internal set; }
        public string ZipCode { get; internal set; }
    }

    public sealed class AddrCategory
    {
        /// <summary>
        /// The dynamic arguments pick their Convert overload at runtime, so a value that cannot
        /// convert, such as non-numeric text, throws here.
        /// </summary>
        internal AddrCategory(dynamic isn, dynamic classifName)
        {
            ISN = Convert.ToInt32(isn);
            ClassifName = Convert.ToString(classifName);
        }
        public Int32 ISN { get; }
        public String ClassifName { get; }
    }
}
