using System.Net;

namespace EdUpdater
{
	/// <summary>
	/// Creates WebClient instances with fixed network credentials. Callers dispose each instance.
	/// </summary>
	internal static class WebClientHelper
	{
		public static WebClient GetNew()
		{
            return new WebClient
			{
				Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>")
			};
		}
	}
}
