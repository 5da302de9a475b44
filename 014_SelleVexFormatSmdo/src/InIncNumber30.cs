/*
 * Incoming number: a text value plus an optional registration date.
 */
namespace SelleVex.FormatSmdo
{
    using System;

    public sealed class InIncNumber30
    {
        public DateTime? RegDate { get; set; }
        public string Value { get; set; }
    }
}
