using System.Runtime.InteropServices;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Параметры подключения к ресурсу
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct AvCmConnectionParam
	{
		/// <summary>
		/// Номер параметра (AVCMF_CONNECTION_BY_XXX, FOR FUNCTIONS FOR CONNECTION USE THE FOLLOWING CONSTANTS: AVCMF_CONNECTION_BY_ID, AVCMF_CONNECTION_BY_LABEL, AVCMF_CONNECTION_BY_READER_NAME, after connection FOR HIGH-LEVEL FUNCTIONS USE AVCMF_UI_CONNECTION constants)
		/// </summary>
		public int param_id;
		/// <summary>
		/// Значение параметра (address of dword value)
		/// </summary>
		public int param;
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="param_id"></param>
		/// <param name="param"></param>
		public AvCmConnectionParam(int param_id, int param)
		{
			this.param_id = param_id;
			this.param = param;
		}
	}

	/// <summary>
	/// Получить информацию об устройствах, установленных в системе
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct AvCmEnumGetParam
	{
		/// <summary>
		/// Параметр, который необходимо получить, доступны так же ДОПОЛНИТЕЛЬНЫЕ ПАРАМЕТРЫ (new in version 1.2)
		/// </summary>
		public int param_id;
		/// <summary>
		/// Дополнительный параметр
		/// </summary>
		public int param_spec;
		/// <summary>
		/// Значение параметра
		/// </summary>
		[MarshalAs(UnmanagedType.SysInt)]
		unsafe public int* param;
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="_param_id"></param>
		/// <param name="_param_spec"></param>
		/// <param name="_param"></param>
		unsafe internal AvCmEnumGetParam(int _param_id, int _param_spec, int* _param)
		{
			param_id = _param_id;
			param_spec = _param_spec;
			param = _param;
		}
	}
}
