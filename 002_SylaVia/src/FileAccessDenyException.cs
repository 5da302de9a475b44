/*
 * Sealed exception with parameterless and message constructors and no added members.
 */
using System;

namespace SylaVia
{
	
	public sealed class FileAccessDenyException : Exception
	{
		public FileAccessDenyException() {}
		public FileAccessDenyException(string message) : base(message) { }
	}

}
