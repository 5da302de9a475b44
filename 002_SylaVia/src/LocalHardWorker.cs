using GarbeVio;
using BraroRa;

namespace SylaVia
{
	sealed class CustomStorage : BaseBraroRa<CustomStorage>
	{
		public string LastUsedDocGroupDueForRegistration { get; set; }
	}

	public static class CustomStorageFlags
	{
		/// <summary>
		/// При выставлении этого флага при регистрации документов вернётся в поле документы из последнего документа доставлено (документ доставлен) и её подполя
		/// </summary>
		public static bool RestoreLastDocGroupForReg { get; set; }

		/// <summary>
		/// Если true, то будет игнорироваться несоответствие версии Эд.СЭД клляиента и сервера
		/// </summary>
		public static bool HideSedVersionIncompatibility { get; set; }
	}
}
