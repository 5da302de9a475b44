/*
 * Additional-document folder holding its contents, add type, transfers, a note and a single
 * reference. That reference is exposed to IReferredsContainer as a list.
 */
namespace SelleVex.FormatSmdo
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class InFolder30 : IReferredsContainer
    {
        public string Contents { get; set; }
        public AddTypeKind Add_Type { get; set; }
        public List<InDocTransfer30> DocTransfer { get; set; }
        public InNote30 Note { get; set; }
        public InReferred30 Referred { get; set; }

        /// <summary>
        /// Read-only property that wraps Referred in a new one-element list on every read. It
        /// returns null when Referred is null.
        /// </summary>
        [Obsolete("wtf")]
        public List<InReferred30> Referreds
        {
            get
            {
                if (Referred != null)
                {
                    var ret = new List<InReferred30>();
                    ret.Add(Referred);
                    return ret;
                }
                return null;
            }
        }
    }
}
