using System;


namespace SylaVia
{
    /// <summary>
    /// Doc group default value.
    /// </summary>
    public sealed class DocGroupDefaultValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocGroupDefaultValue"/> class.
        /// </summary>
        /// <param name="defaultId">Default identifier.</param>
        /// <param name="value">Value.</param>
        internal DocGroupDefaultValue(object defaultId, object value)
        {
            this.defaultId = Convert.ToString((dynamic)defaultId);
            this.value = Convert.ToString((dynamic)value);
        }

        /// <summary>
        /// Gets the default identifier.
        /// </summary>
        /// <value>
        /// The default identifier.
        /// </value>
        public string defaultId { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string value { get; }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>the default identifier</returns>
        public override string ToString() => defaultId;
    }
}
