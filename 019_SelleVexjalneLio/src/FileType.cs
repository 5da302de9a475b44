/*
 * Selectable record of a file type with name, extension and row id.
 */
namespace SelleVex.jalneLio
{
	public sealed class FileType: BaseSelectable
	{
		public string name { get; set; }

		public string extension { get; set; }

		public string rowId { get; set; }
	}
}
