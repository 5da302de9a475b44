/*
 * Signs files attached to outgoing documents with one certificate chosen up front. Each file is
 * downloaded into its own temporary folder, the agent writes a signature file there, and the
 * signature is uploaded in base64 and added to the file's in-memory list. SignFilesInDocsAsync
 * moves on to the next document after a failure and reports how many documents succeeded.
 * SignSomeFilesAsync stops at the first failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VellaDor;
using GarbeVio;
using SelleVex.Crypto;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using StdCert=VellaDor.StdCertKind;

namespace SELLEVEX {
	/// <summary>Хелпер подписания из ДЕЛО через агента ЭП как класса Helper (не через вызов обертки).</summary>
	internal static class CryptoHelper_AG {
		/// <summary>
		/// An agent result code equal to this aborts signing with no error message.
		/// </summary>
		private const int NonbindDeviceCode=-399900361;

		public static async Task SignFilesInDocsAsync(DocOut[] docs) {
			// A null certificate, meaning no selection or no serial match, ends the operation with
			// no message.
			var cert87=await GetCertsToSignAsync(); if(cert87==null) return;
			int c_ok=0;
			foreach(var doc in docs) {
				bool failed=false;
				foreach(var file in doc.AttachedFileList) {
					try {
						bool cont=await SignInternalAsync(doc, file, cert87);
						// False means the agent produced no signature file, so the remaining
						// documents are skipped and the count so far is reported.
						if(!cont) { EdMessageBox.ShowInfo($"Операция подписания завершена. Обработано документов: {c_ok}.\r\nОбновите список для отправки.","Информация"); return; }
					} catch(AvException ae) {
						if((int)ae.ResultCode != NonbindDeviceCode)
							EdMessageBox.ShowError(ae.ResultCode.GetDescriptionV2(), "Ошибка");
						// The rest of this document's files stay unsigned, but the next document
						// is still processed.
						failed=true; break;
					} catch(Exception ex) { EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка"); failed=true; break; }
				}
				// A document with an empty file list also counts as processed.
				if(!failed) c_ok++;
			}
			EdMessageBox.ShowInfo($"Операция подписания завершена. Обработано документов: {c_ok}.\r\nОбновите список для отправки.","Информация");
		}
		public static async Task SignSomeFilesAsync(DocOut doc, FileOut[] files) {
			var cert87=await GetCertsToSignAsync(); if(cert87==null) return;
			foreach(var f in files) {
				try {
					// The continue flag is ignored, so a missing signature file just moves on to
					// the next file.
					await SignInternalAsync(doc, f, cert87);
				} catch(AvException ae) {
					if((int)ae.ResultCode != NonbindDeviceCode)
						EdMessageBox.ShowError(ae.ResultCode.GetDescriptionV2(), "Ошибка");
					return;
				} catch(Exception ex) { EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка"); return; }
			}
			EdMessageBox.ShowInfo("Операция подписания завершена.", "Информация");
		}

		private static async Task<Certificate_M87> GetCertsToSignAsync() {
			Certificate_M87 result;
			// With no configured serial, the user picks the certificate.
			if(string.IsNullOrEmpty(SharedSettings.Current.CfsSerial)) {
				result=await EdAgentHelper.SelectCertAsync();
				return result;
			}
			var allCerts=await EdAgentHelper.GetCertsAsync();
			result=allCerts.FirstOrDefault(x => x.SerialNumber.EqualsIgnoreCase(SharedSettings.Current.CfsSerial)); if(result==null) return result;
			// A null or empty list, or a null first entry, keeps every AcSerials value.
			if(SharedSettings.Current.ACsForCfs?.FirstOrDefault()==null) return result;
			// Replaces AcSerials on the returned certificate object with only the configured ones.
			result.AcSerials=result.AcSerials.Where(x => SharedSettings.Current.ACsForCfs.Contains(x)).ToArray();
			return result;
		}
		/// <returns>true - продолжать выполнение, false - все выполнено </returns>
		private static async Task<bool> SignInternalAsync(DocOut doc, FileOut file, Certificate_M87 cert87) {
			//загружаем на диск файл для подписания
			var p=Path.Combine(SharedSettings.FolderTemp, "to_sign", Guid.NewGuid().ToString());
			// The folder name is a fresh GUID, and the finally block removes the folder on every
			// exit path.
			Directory.CreateDirectory(p); try {
			await Hatiko.CurrentProvider.UnloadFileClassicAsync(doc.Isn, file.IsnRefFile, p);
			var fp=Directory.GetFiles(p);
			// The first file found in the folder is the data to sign.
			var datFilePath=fp[0]; var sigFilePath=Path.Combine(p, "data.sig");
			var SIGN_OUT_RESULT=await EdAgentHelper.CreateSignAsync(cert87.Kind==StdCert.Private, datFilePath, sigFilePath, cert87.SerialNumber, cert87.AcSerials.Select(x => x).ToArray());
			if(SIGN_OUT_RESULT.Code.HasValue && (int)SIGN_OUT_RESULT.Code.Value == NonbindDeviceCode) { Directory.Delete(p,true); throw new AvException(SIGN_OUT_RESULT.Code.Value); }
			if(!File.Exists(sigFilePath)) return false;
			var sigBytes=File.ReadAllBytes(sigFilePath); var sigInBase=Convert.ToBase64String(sigBytes);
			int sigIsn=await Hatiko.CurrentProvider.StoredProcedures.UploadSigAsync(file.IsnRefFile, sigInBase, SharedSettings.Current.SignKindIsn, cert87.HolderName, DateTime.Now);
			var evm=new EdsViewModel(sigIsn, file.IsnRefFile, SharedSettings.Current.SignKindIsn, sigBytes);
			file.Edses.Add(evm);
			file.IsSigned=true;
			Directory.Delete(p,true);
			return true;
			} finally { if(Directory.Exists(p)) Directory.Delete(p,true); }
		}
	}
}
