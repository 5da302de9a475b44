/*
 * Records one HTTP call: its URL, bodies, status code, completion flag and any caught exception.
 */
using System;
using System.Net;

namespace SelleVex.jalneLio
{
	public sealed class ClientResult
	{
		public string RequestUrl { get; set; }

		public string RequestJson { get; set; }

		public string ResponseJson { get; set; }

		public bool Completed { get; set; }

		public string AttachmentId { get; set; }

		public Exception Exception { get; set; }

		public HttpStatusCode ResponseCode { get; set; }
	}
}
