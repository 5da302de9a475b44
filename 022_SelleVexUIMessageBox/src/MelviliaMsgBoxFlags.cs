using System;

namespace SelleVex.UI.MessageBox
{
	[Flags]
	public enum MelviliaMsgBoxFlags
	{
		None = 0,
		Information = 1,
		Warning = 2,
		Error = 4,
		Hidden = 8, // Не показывается в режиме FN7
		Modal = 16, // Модальность
		WriteTraceLog = 32, // Записать в лог
		SendMail = 64,
		Oais = 128
	}
}
