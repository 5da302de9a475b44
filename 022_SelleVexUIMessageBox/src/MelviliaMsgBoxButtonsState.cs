/*
 * Which DialogWindow choice button, if any, is disabled.
 */
namespace SelleVex.UI.MessageBox
{
	public enum MelviliaMsgBoxButtonsState
	{
		EnableAll, DisableLeft, DisableRight
	}
}
