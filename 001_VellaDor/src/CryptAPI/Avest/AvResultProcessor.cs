using GarbeVio;
using System;
using System.Linq;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Обработка ошибок Avest CSP
	/// </summary>
	internal static class AvResultProcessor
	{
		/// <summary>
		/// Выбросить исключение, если код завершения != AVCMR_SUCCESS
		/// </summary>
		/// <param name="code">Код завершения из Avest CSP</param>
		/// <param name="excludes">Исключения, которые не считаются ошибкой</param>
		public static void ThrowExceptionIfNotSuccess(this AvCmResult code, params AvCmResult[] excludes)
		{
			if (excludes != null && excludes.Contains(code))
			{
				return;
			}
			if (code != AvCmResult.AVCMR_SUCCESS)
			{
				throw new Exception($"{code.GetDescriptionV2()} ({code})");
			}
		}
	}
}
