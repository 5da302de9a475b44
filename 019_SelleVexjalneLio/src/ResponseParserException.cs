/*
 * Exception whose message joins a fixed prefix, the caller's text and GetDescription of the
 * request type.
 */
using System;
using GarbeVio;

namespace SelleVex.jalneLio
{
	public class ResponseParserException : Exception
	{
		public ResponseParserException(RequestType requestType, string msg)
			: base($"Ошибка разбора ответа: {msg} RequestType: {requestType.GetDescription()}")
		{
		}
	}
}
