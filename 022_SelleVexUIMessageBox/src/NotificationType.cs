/*
 * Toast style that Notificator shows: error, information, success or warning.
 */
namespace SelleVex.UI.MessageBox
{
	public enum NotificationType
	{
		Info,
		Success,
		Warning,
		Error
	}
}
