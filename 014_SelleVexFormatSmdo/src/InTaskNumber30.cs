/*
 * Pairs an incoming task number text with its non-nullable date.
 */
using System;
namespace SelleVex.FormatSmdo
{
    public sealed class InTaskNumber30
    {
        public DateTime TaskDate { get; set; }

        public string Value { get; set; }
    }
}
