/*
 * Wraps an incoming signing date that can be null.
 */
using System;
namespace SelleVex.FormatSmdo
{
    public sealed class InSignDate30
    {
        public DateTime? Value { get; set; }
    }
}
