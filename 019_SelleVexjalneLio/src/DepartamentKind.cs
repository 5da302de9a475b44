/*
 * Plain data holder with a name and a version string.
 */
using GarbeVio;

namespace SelleVex.jalneLio
{
	public class DepartamentKind
	{
		public string name { get; set; }

		public string version { get; set; }

	}
}
