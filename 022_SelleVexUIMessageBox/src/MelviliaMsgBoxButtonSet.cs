/*
 * Label pairs for choice windows; the left button means true.
 */
namespace SelleVex.UI.MessageBox
{
	public enum MelviliaMsgBoxButtonSet
	{
		OKCancel, // OK-Отмена
		ContinueCancel,
		ContinueTerminate,
		RetryContinue,
		YesNo // ДА - НЕТ
	}
}
