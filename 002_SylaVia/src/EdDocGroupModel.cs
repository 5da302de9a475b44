/*
 * Describes one document group: identity and classification values fixed at construction, plus
 * settable display data such as icon, weight, visibility and a list of departments.
 */
using System;
using System.Collections.Generic;

namespace SylaVia
{
    public sealed class EdDocGroupModel
    {
        /// <summary>
        /// Used inside the assembly. It leaves every other property at its default but still
        /// creates GeneralWhosList, so a new instance never has a null list.
        /// </summary>
        internal EdDocGroupModel()
        {
            GeneralWhosList = new List<Department_CL>();
        }
        public EdDocGroupModel(int isn, string dCode, string name, string pattern, int isNode, RcType rcKind, int eDocument, int layer)
        {
            Isn = isn;
            DCode = dCode;
            Name = name;
            Pattern = pattern;
            IsNode = isNode;
            RcKind = rcKind;
            EDocument = eDocument;
            Layer = layer;
            GeneralWhosList = new List<Department_CL>();
        }

        public int Isn { get; }
        [Obsolete("Use IconUri")]
        public Uri Icon { get; set; }

        public Uri IconUri { get; set; }
        public int Layer { get; }
        public string DCode { get; }
        public int IsNode { get; }
        public string Name { get; }
        public string Pattern { get; }
        public int Weight { get; set; }
        public RcType RcKind { get; }
        /// <summary>
        /// Only code in this assembly can assign this value.
        /// </summary>
        public string RcKindByGraph { get; internal set; }
        public bool Hidden { get; set; }
        public int EDocument { get; set; }
        public List<Department_CL> GeneralWhosList { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
