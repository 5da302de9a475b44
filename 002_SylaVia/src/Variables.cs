/*
 * Static settings shared program-wide; the user and password values are held as SecureString.
 */
using System.Security;

namespace SylaVia
{
	static class Variables
	{
		public static int q_dbKind { get; set; }

		public static string q_serv { get; set; }

		public static string q_base { get; set; }

		public static SecureString q_user { get; set; }

		public static SecureString q_pass { get; set; }
	}
}
