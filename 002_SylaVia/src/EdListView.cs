using System.Windows.Forms;

namespace SylaVia
{
	/// <summary>
	/// Список результатов запроса окна QueryMasterForm: ListView с двойной буферизацией (без мерцания при перерисовке)
	/// </summary>
	public class EdListView : ListView
	{
		public EdListView()
		{
			DoubleBuffered = true;
		}
	}
}
