/*
 * Follows InnerException links recursively, returning the innermost exception or the argument
 * itself.
 */
using System;

namespace SelleVex.Loggers
{
    public static class Extensions
    {
        public static Exception GetRootException(this Exception ex)
        {
            return ex.InnerException == null ? ex : ex.InnerException.GetRootException();
        }
    }
}
