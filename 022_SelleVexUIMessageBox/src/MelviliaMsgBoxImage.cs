/*
 * Icon kind that DialogWindow maps to a stock system icon.
 */
namespace SelleVex.UI.MessageBox
{
	public enum MelviliaMsgBoxImage
	{
		Information, Warning, Error
	}
}
