using GarbeVio;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Подписание данных токеном с использованием Avest CSP Bel
	/// </summary>
	/// <remarks>
	/// THE AV_CM_CREATE_SIGN FUNCTION CREATES A DIGITAL SIGNATURE, DEPENDING ON THE VALUE IN THE FLAGS PARAMETER
	/// 1) If the AVCMF_DIG_CREATE flag is set, then the function digitally signs the message. The function takes: the hash value of the message to be signed and parameters specified in the lpAddParams. The function stores the computed digital signature in the Signature buffer.
	/// 2)If no flags are set, the function digitally signs the message on a CSP or a card, taking the hash object containing the hash value of the message and parameters specified in the lpAddParams. The function stores the computed digital signature in the Signature buffer.
	/// </remarks>
	/// <example>
	/// P7 signature must have the following extension '.p7s' or '.sig'
	/// </example>
	public static class AvSigner
	{
		private static void CheckSigFilePath(string datFilePath, ref string sigFilePath)
		{
			if (string.IsNullOrEmpty(sigFilePath))
			{
				sigFilePath = datFilePath + ".p7s";
				if (File.Exists(sigFilePath))
				{
					File.Delete(sigFilePath);
				}
			}
		}

		/// <summary>
		/// Шаг 3 в схеме 2 (с диалогом выбора ключа подписи в Avest CSP Bel)
		/// </summary>
		/// <param name="datFilePath">Абсолютный путь до DAT файла</param>
		/// <param name="sigFilePath">Абсолютный путь до SIG файла.</param>
		/// <returns></returns>
		/// <exception cref="AvException"></exception>
		/// <remarks>Обязательно сначала выполнить 2-й шаг - регистрацию callback для получения информации о ходе выполнения операций</remarks>
		public static AvCmResultModel CreateSign2(string datFilePath, string sigFilePath)
		{
			AvCmResultModel rm;
			try
			{
				CheckSigFilePath(datFilePath, ref sigFilePath);
				AvCmResult? res = EdCrypto.CreateSign(datFilePath, sigFilePath, null);
				var errCode = IntPtr.Zero;
				EdCrypto.DecodeResult(res.Value, out errCode);
				rm = new AvCmResultModel(res.Value, errCode);
			}
			catch (Exception ex)
			{
				rm = new AvCmResultModel(ex);
			}
			return rm;
		}

		/// <summary>
		/// Шаг 3 в схеме 3 (без диалога выбора ключа подписи)
		/// </summary>
		/// <param name="datFilePath">Абсолютный путь до DAT файла</param>
		/// <param name="sigFilePath">Абсолютный путь до SIG файла.</param>
		/// <param name="sokSerial"></param>
		/// <returns></returns>
		/// <exception cref="AvException"></exception>
		/// <remarks>Обязательно сначала выполнить 2-й шаг - регистрацию callback для получения информации о ходе выполнения операций</remarks>
		public static AvCmResultModel CreateSign3(string datFilePath, string sigFilePath, string sokSerial)
		{
			AvCmResultModel rm;
			try
			{
				CheckSigFilePath(datFilePath, ref sigFilePath);
				var id = FindSubjectKeyIdBySerial(sokSerial);
				AvCmResult? res = EdCrypto.CreateSign(datFilePath, sigFilePath, id);
				var errCode = IntPtr.Zero;
				EdCrypto.DecodeResult(res.Value, out errCode);
				rm = new AvCmResultModel(res.Value, errCode);
			}
			catch (Exception ex)
			{
				rm = new AvCmResultModel(ex);
			}
			return rm;
		}

		/// <summary>
		/// Подпись в схеме 4 (приоритет ключа, приоритет последнего АК)
		/// </summary>
		/// <param name="datFilePath"></param>
		/// <param name="sigFilePath"></param>
		/// <param name="sok"></param>
		/// <param name="atrCerts"></param>
		/// <exception cref="AvException"></exception>
		/// <returns></returns>
		public static AvCmResultModel CreateSign4(string datFilePath, string sigFilePath, StdCert sok, AtrCert[] atrCerts)
		{
			CheckSigFilePath(datFilePath, ref sigFilePath);
			var id = FindSubjectKeyIdBySerial(sok.SerialNumber);
			var atrCertsHandles = atrCerts.Select(x => x.Handle).ToArray();
			var atrCertsSerials = atrCerts.Select(x => x.SerialNumber).ToArray();
			AvCmResult? res = EdCrypto.CreateSignWithACs(datFilePath, sigFilePath, id, atrCertsHandles.Length, atrCertsHandles, atrCertsSerials);
			var errCode = IntPtr.Zero;
			EdCrypto.DecodeResult(res.Value, out errCode);
			var rm = new AvCmResultModel(res.Value, errCode);
			if (rm.Code == AvCmResult.AVCMR_USER_CANCEL)
			{
				return rm;
			}
			if (rm.Code != AvCmResult.AVCMR_SUCCESS)
			{
				throw new AvException(rm.Code.Value, rm.Text);
			}
			return rm;
		}

		/// <summary>
		/// Ищем идентификатор по кэшу сертификатов
		/// </summary>
		/// <param name="serialNumber">Серийный номер, например: 07 DF CB 00 4B 5F 59 47 1D 90 E8 14 67 EB 1F 5B 61 7A E0 D7</param>
		/// <returns>Например, 05 B6 15 7E 07 72 69 57 C1 9C E3 64 F4 ED 4E 63 F9 48 89 B6</returns>
		public static string FindSubjectKeyIdBySerial(string serialNumber)
		{
			if (!string.IsNullOrEmpty(serialNumber))
			{
				var cert = AvCertificates.GetCertificates().FirstOrDefault(x => x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));
				if (cert != null && cert.OriginalCertificate.Extensions != null)
				{
					var extEnumerator = cert.OriginalCertificate.Extensions.GetEnumerator();
					while (extEnumerator.MoveNext())
					{
						var subjectKeyExt = extEnumerator.Current as X509SubjectKeyIdentifierExtension;
						if (subjectKeyExt != null && subjectKeyExt.Oid.Value.Equals("2.5.29.14"))
						{
							return subjectKeyExt.SubjectKeyIdentifier;
						}
					}
				}
			}
			throw new Exception($"Не удалось получить идентификатор по сертификату с серийным номером '{serialNumber}'.");
		}
	}
}
