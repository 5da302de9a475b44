using System;

namespace SylaVia
{
    /// <summary>
    /// Classifier/classifier2/additional methods StructKind
    /// </summary>
    public sealed class ClassifStruct : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClassifStruct"/> class.
        /// </summary>
        /// <param name="structKind">Kind of the structure.</param>
        internal ClassifStruct(ClassifStructKind structKind)
        {
            StructKind = structKind;
        }

        /// <summary>
        /// Gets the kind of the structure.
        /// </summary>
        /// <value>
        /// The kind of the structure.
        /// </value>
        public ClassifStructKind StructKind { get; }
    }
}
