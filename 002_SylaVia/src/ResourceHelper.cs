/*
 * Builds pack URIs for images embedded under the assembly's Images folder.
 */
using System;

namespace SylaVia
{
	sealed class ResourceHelper
	{
		public static Uri GetImageUri(string resName)
		{
			return new Uri("pack://application:,,,/SylaVia;component/Images/" + resName);
		}
	}
}
