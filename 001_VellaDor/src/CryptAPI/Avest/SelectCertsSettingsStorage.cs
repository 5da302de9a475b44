/*
 * Settings for choosing a signing certificate: flags for restoring the certificate kind and the
 * filter text, those values themselves, and a service address. Each property carries a descriptive
 * text attribute.
 */
using GarbeVio.Attributes;
using BraroRa;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Настройки выбора СОК для подписания
	/// </summary>
	sealed class SelectCertsSettingsStorage : BaseAppStorage<SelectCertsSettingsStorage>
	{
		[EdAppConfigDataComment("Восстанавливать последний фильтр сертификатов")]
		public bool RestoreCertKind { get; set; }

		[EdAppConfigDataComment("Вид СОК для выбора ключа (0 - EPDC, 1 - UNP)")]
		public StdCertKind CertKind { get; set; }

		[EdAppConfigDataComment("Восстанавливать фильтр сертификатов")]
		public bool RestoreCertFilter { get; set; }
		
		[EdAppConfigDataComment("Фильтр сертификатов")]
		public string CertFilter { get; set; }

		[EdAppConfigDataComment("Адрес службы NT Client Software (не задан - http://127.0.0.1:8084)")]
		public string KpUrl { get; set; }
	}
}
