/*
 * A sealed exception type with only a parameterless constructor and no added members.
 */
using System;

namespace GarbeVio
{
    public sealed class AppKillRequestException : Exception
    {
        public AppKillRequestException()
        {
        }
    }
}
