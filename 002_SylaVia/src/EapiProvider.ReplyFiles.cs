/*
 * Fetches one file attached to a resolution reply, located by resolution, reply and file ISN, by
 * having the COM file contents write it into a new GUID-named folder under the temp path.
 * GetReplyFileTextAndEdsAsync reads that file as UTF-8 text together with one signature in Base64,
 * then unprepares and deletes the folder in a finally. UnloadReplyFileAndSigAsync writes every
 * signature beside the file as sig_N.p7s and returns the folder path, leaving its removal to the
 * caller. Both throw when the resolution, its replies, access to the contents or the file itself
 * is missing.
 */
using Base64Helper = GarbeVio.Base64Helper;
using DBNull = System.DBNull;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileEDS = EApi.FileEDS;
using Path = System.IO.Path;

namespace SylaVia
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using StdCert = VellaDor.StdCert;

	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
	{
		#region public members

		public async Task<Tuple<string, string>> GetReplyFileTextAndEdsAsync(int resolIsn, int replyIsn, int fileIsn)
		{
			await Task.Delay(10);

			var resol = EosLogic.GetResolution(resolIsn);

			if (resol == null)
			{
				throw new Exception($"Резолюция (isn:{resolIsn}) не найдена либо нет доступа.");
			}

			if (resol.ReplyCnt == 0)
			{
				throw new Exception($"Резолюция (isn:{resolIsn}) не содержит отчётов");
			}

			foreach (EApi.Reply reply in resol.Reply)
			{
				if (reply.Isn == replyIsn &&
				    reply.FilesCnt > 0)
				{
					foreach (EApi.Files file in reply.Files)
					{
						if (file.Isn == fileIsn)
						{
							// DBNull contents mean the file body is not readable for this user, so
							// it is reported as an access error.
							if (file.Contents is DBNull)
							{
								throw new Exception($"Нет доступа к содержимому файла (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
							}

							#region предварительная выгрузка файла

							string tempDir = Path.GetTempPath();
							string dirName = Guid.NewGuid().ToString();
							string fldUnloading = Path.Combine(tempDir, dirName);

							Directory.CreateDirectory(fldUnloading);
							file.Contents.Prepare(fldUnloading);
							// The try opens only after Prepare, so the finally below unprepares
							// and deletes the folder on both return and exception.
							try
							{
							// The first file found in the new folder is taken as the unloaded one;
							// an empty folder means Prepare wrote nothing.
							string fileUnloaded = Directory.GetFiles(fldUnloading).FirstOrDefault();

							if (string.IsNullOrEmpty(fileUnloaded))
							{
								throw new Exception($"Не удалось выгрузить файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
							}

							#endregion предварительная выгрузка файла

							#region чтение контента

							string txt = File.ReadAllText(fileUnloaded, Encoding.UTF8);

							#endregion чтение контента

							#region чтение эцп

							// Stays null when the file has no signatures.
							string byteEds = null;

							// Each signature goes to its own temp file and is read as Base64; the
							// loop stops at the first whose certificate StdCert reports as
							// IsNcesCertificate, otherwise byteEds ends as the last signature
							// read.
							foreach (FileEDS fileEds in file.EDS)
							{
								string tempFile = Path.GetTempFileName();
								fileEds.SaveToFile(tempFile);

								if (File.Exists(tempFile))
								{
									try
									{
										byteEds = Base64Helper.GetSigInBase64(tempFile);

										var eer = new StdCert(Convert.FromBase64String(byteEds));
										if (eer.IsNcesCertificate)
										{
											break;
										}
									}
									catch (Exception e)
									{
										// Any parse failure aborts the whole call, naming the file
										// by its description; the finally still deletes the temp
										// file.
										throw new Exception(string.Format("Ошибка при разборе ЭЦП файла ({0}): {1}", Convert.ToString(file.Descript), e.Message));
									}
									finally
									{
										File.Delete(tempFile);
									}
								}
							}

							#endregion  чтение эцп

							return Tuple.Create(txt, byteEds);
							}
							finally
							{
							#region завершение работы с файлом

							file.Contents.UnPrepare(fldUnloading);
							Directory.Delete(fldUnloading, true);

							#endregion завершение работы с файлом
							}
						}
					}
				}
			}

			throw new Exception($"Не удалось найти файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
		}

		public async Task<string> UnloadReplyFileAndSigAsync(int resolIsn, int replyIsn, int fileIsn)
		{
			await Task.Delay(10);

			var resol = EosLogic.GetResolution(resolIsn);

			if (resol == null)
			{
				throw new Exception($"Резолюция (isn:{resolIsn}) не найдена либо нет доступа.");
			}

			if (resol.ReplyCnt == 0)
			{
				throw new Exception($"Резолюция (isn:{resolIsn}) не содержит отчётов");
			}

			string tempDir = Path.GetTempPath();
			string dirName = Guid.NewGuid().ToString();
			string fldUnloading = Path.Combine(tempDir, dirName);

			foreach (EApi.Reply reply in resol.Reply)
			{
				if (reply.Isn == replyIsn &&
				    reply.FilesCnt > 0)
				{
					foreach (EApi.Files file in reply.Files)
					{
						if (file.Isn == fileIsn)
						{
							if (file.Contents is DBNull)
							{
								throw new Exception($"Нет доступа к содержимому файла (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
							}

							#region предварительная выгрузка файла

							Directory.CreateDirectory(fldUnloading);
							file.Contents.Prepare(fldUnloading);

							string fileUnloaded = Directory.GetFiles(fldUnloading).FirstOrDefault();

							if (string.IsNullOrEmpty(fileUnloaded))
							{
								throw new Exception($"Не удалось выгрузить файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
							}

							#endregion предварительная выгрузка файла

							#region чтение эцп

							int q = 0;
							foreach (FileEDS fileEds in file.EDS)
							{
								// Signatures are numbered from zero in enumeration order, giving
								// sig_0.p7s, sig_1.p7s and so on beside the unloaded file.
								string tempFile = Path.Combine(fldUnloading, string.Format("sig_{0}.p7s", q));
								fileEds.SaveToFile(tempFile);
								q++;
							}

							#endregion  чтение эцп

							// Nothing is deleted here; the caller owns the returned folder and
							// everything in it.
							return fldUnloading;
						}
					}
				}
			}

			throw new Exception($"Не удалось найти файл (resol:{resolIsn};reply:{replyIsn};file{fileIsn}).");
		}

		#endregion public members
	}
}
