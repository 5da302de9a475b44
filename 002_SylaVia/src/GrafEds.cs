namespace SylaVia
{
    public sealed class GrafEds
    {
        /// <summary>
        /// The raw signature content
        /// </summary>
        public string SigContentRaw;

        /// <summary>
        /// The processed signature content
        /// </summary>
        public string SigContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="GrafEds"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="processed">The processed.</param>
        internal GrafEds(string source, string processed)
        {
            SigContentRaw = source;
            SigContent = processed;
        }
    }
}
