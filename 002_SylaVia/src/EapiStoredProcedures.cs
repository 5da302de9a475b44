/*
 * Carries out document-card, contact, file and dispatch operations on the Delo database by
 * forwarding each call to a static StoredProcs method. Most async methods first await a 10 ms
 * delay and then make a synchronous StoredProcs call. Values the procedures produce, such as new
 * isns, DUE codes and reserved numbers, come back through ref parameters that are read after the
 * call returns. The inherited Owner supplies the current user's main cabinet isn, the database
 * version string, scalar SQL queries and the check for whether a card has an attribute. Two
 * methods are not supported and always throw.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia {
	/// <summary>
	/// Sealed and internally constructed, so instances come only from code in this assembly that
	/// passes the owning provider to the base class.
	/// </summary>
	public sealed class EapiStoredProcedures : _BaseSubProvider, IStoredProcedures {
		internal EapiStoredProcedures(IDeloProvider owner) : base(owner) { }

		/// <summary>
		/// When checkExistance is true, Owner is asked first whether card rcIsn has attribute
		/// arName, and an Exception is thrown before EDIT_AR runs if it does not; pass false to
		/// skip that extra round trip.
		/// </summary>
		public async Task EditArAsync(int rcIsn, string arName, string arValue, DataTypeKind dataType, bool checkExistance = true) {
			await Task.Delay(10);
			if(checkExistance) { if(!(await Owner.IsRcContainsArAsync(rcIsn, arName))) { throw new Exception($"В РК isn {rcIsn} отсутствует доп. реквизит {arName}."); }}
			StoredProcs.EDIT_AR(rcIsn, arName, arValue);
		} // public async Task EditArAsync(int rcIsn, string arName, string arValue, DataTypeKind dataType, bool checkExistance = true) {

		public async Task MarkFolderItemAsReadAsync(int folderItemIsn, int docKind) {
			await Task.Delay(10);
			StoredProcs.MARK_FI_AS_READ(folderItemIsn, docKind);
		} // public async Task MarkFolderItemAsReadAsync(int folderItemIsn, int docKind) {

		/// <summary>
		/// Only the operation codes "I", "U", "GU" and "GI" reach the procedure; any other code
		/// throws NotSupportedException. isn and due are passed by ref, so the tuple holds whatever
		/// values the procedure left in them, not necessarily the values passed in.
		/// </summary>
		public async Task<Tuple<int, string>> SaveOrganizWebAsync(string oper, int isn, string due, object highNode, string classifName, object zipCode, string city, string address, string fullname, string okpo, string unp, string regionDue, string email, int mailForAll, int? isnAddrCategory, string note) {
			await Task.Delay(10);
			if(oper == "I" || oper == "U" || oper == "GU" || oper == "GI") {
				// highNode is cast to dynamic, so the SAVE_ORGANIZ_WEB overload is picked at run
				// time from the object's actual type.
				StoredProcs.SAVE_ORGANIZ_WEB(oper, ref isn, ref due, (dynamic)highNode, classifName, zipCode, city, address, fullname, okpo, unp, regionDue, email, mailForAll, isnAddrCategory, note);
				return new Tuple<int, string>(isn, due);
			} else { throw new NotSupportedException(); }
		} // public async Task<Tuple<int, string>> SaveOrganizWebAsync(string oper, int isn, string due, object highNode, string classifName, object zipCode, string city, string address, string fullname, string okpo, string unp, string regionDue, string email, int mailForAll, int? isnAddrCategory, string note) {

		/// <summary>
		/// Always uses operation "U" and maps the model field by field; the model's Inn is passed
		/// in the unp position.
		/// </summary>
		public async Task<Tuple<int, string>> UpdateOrganizWebAsync(OrganizForUpdateModel organization) {	return await this.SaveOrganizWebAsync("U", organization.Isn, organization.Due, organization.HighNode, organization.ClassifName, organization.ZipCode, organization.City, organization.Address, organization.Fullname, organization.Okpo, organization.Inn, organization.RegionDue, organization.Email, organization.MailForAll, organization.IsnAddrCat, organization.Note); }

		/// <summary>
		/// Accepts only "I" and "U", otherwise NotSupportedException; the returned isn is the value
		/// SAVE_CONTACT_WEB wrote back into contactIsn.
		/// </summary>
		public async Task<int> SaveContactWebAsync(string oper, int contactIsn, string depDue, string orgDue, string surname, string surnameDp, string duty, string dep, string phoneLocal, string phone, string fax, string email, string note) {
			await Task.Delay(10);
			if(oper == "I" || oper == "U") {
				StoredProcs.SAVE_CONTACT_WEB(oper, ref contactIsn, depDue, orgDue, surname, surnameDp, duty, dep, phoneLocal, phone, fax, email, note);
				return contactIsn;
			} else { throw new NotSupportedException(); }
		}
		/// <summary>
		/// Unlike the organization and contact savers, aOper is not checked and goes to the
		/// procedure unchanged; the result is aIsn as updated by the ref call.
		/// </summary>
		public async Task<int> SaveCitizenWebAsync(string aOper, int aIsn, string aSurname, string aZipCode, string aCity, string aAddress, string aDue_region, string aIsn_Addr_Category, string aCitstatusCl_Due, string aEmail, string aPhone, string aNote, string aInn, string aSnils, int? aSex, string aSeries, string aNPasport, string aGiven) {
			await Task.Delay(10);
			StoredProcs.SAVE_CITIZEN_WEB(aOper, ref aIsn, aSurname, aZipCode, aCity, aAddress, aDue_region, aIsn_Addr_Category, aCitstatusCl_Due, aEmail, aPhone, aNote, aInn, aSnils, aSex, aSeries, aNPasport, aGiven);
			return aIsn;
		}

		public async Task AddCoverDocAsync(int rcIsn, string orgDue, string outNum, DateTime? outDate, int contactIsn, string sign, string annotat, string note) {
			await Task.Delay(10);
			// A null outNum or outDate becomes an empty string, a date is sent as yyyyMMdd
			// (four-digit year, two-digit month and day, no separators), and contactIsn is sent as
			// text.
			StoredProcs.ADD_COVER_DOC(rcIsn, orgDue, outNum ?? string.Empty, outDate?.ToString("yyyyMMdd") ?? string.Empty, contactIsn.ToString(), sign, annotat, note);
		}

		public async Task AddForwardAsync(int rcIsn, string cardDue, string[] departmentDues) {
			// A null or empty department list returns at once, without the delay or any database
			// call.
			if(departmentDues == null || departmentDues.Length == 0) { return; }
			await Task.Delay(10);
			// Departments are sent as one "|"-separated string, e.g. {"0.1.", "0.2."} becomes
			// "0.1.|0.2.".
			var depsSeparat = string.Join("|", departmentDues);
			StoredProcs.ADD_FORWARD(rcIsn, cardDue, Owner.IsnOfMainCabinetOfMainCardOfCurrentUser, depsSeparat);
		}

		public async Task AddRefLinkAsync(int rcIsn, int linkedRcIsn, int linkClIsn) {
			await Task.Delay(10);
			StoredProcs.ADD_LINK(rcIsn, linkedRcIsn, linkClIsn, null, null, null);
		}

		public async Task AddRubricAsync(int rcIsn, string rubricDue) {
			await Task.Delay(10);
			StoredProcs.ADD_RUBRIC(rcIsn, rubricDue, null);
		}

		public async Task<int> CreateDocRcInEapiAsync(string aDueCard, string aDueDocgroup, int? aOrderNum, string aFreeNum, DateTime aDocDate, int? aSecurlevel, string aConsists, string aSpecimen, DateTime? aPlanDate, DateTime? aFactDate, int? aControlState, string aAnnotat, string aNote, string aDuePersonWhos, int? aIsnDelivery, string aDueOrganiz, int? aIsnContact, string aCorrespNum, DateTime? aCorrespDate, string aCorrespSign, int? aIsnCitizen, int? aIsCollective, int? aIsAnonim, string aSigns, string aDuePersonExe, int? aIsnNomenc, int? aNothardcopy, int? aCito, int? aIsnLinkingDoc, int? aIsnLinkingPrj, int? aIsnClLink, string aCopyShablon, string aVisas, short? aEDocument, string aSends, string askipcopy_ref_file_isns, short? aIsnLinkTranparent, short? aIsnLinkTranparentPare, string aTelNum, short? aAccessMode) {
			await Task.Delay(10);
			// Inserts the current user's main cabinet isn right after aDueCard and returns the isn
			// that AddRc produces for the new card.
			return StoredProcs.AddRc(aDueCard, Owner.IsnOfMainCabinetOfMainCardOfCurrentUser, aDueDocgroup, aOrderNum, aFreeNum, aDocDate, aSecurlevel, aConsists, aSpecimen, aPlanDate, aFactDate, aControlState, aAnnotat, aNote, aDuePersonWhos, aIsnDelivery, aDueOrganiz, aIsnContact, aCorrespNum, aCorrespDate, aCorrespSign, aIsnCitizen, aIsCollective, aIsAnonim, aSigns, aDuePersonExe, aIsnNomenc, aNothardcopy, aCito, aIsnLinkingDoc, aIsnLinkingPrj, aIsnClLink, aCopyShablon, aVisas, aEDocument, aSends, askipcopy_ref_file_isns, aIsnLinkTranparent, aIsnLinkTranparentPare, aTelNum, aAccessMode);
		}

		public Task<int> CreateDocRcInGrafAsync(EdDocGroupModel dg, int regCardIsn, DateTime docDate, int? securLevel, string consist, string speciman, string annotat, string note, string[] dueWho, int corrContactIsn, string corrOrgDue, string corrNum, DateTime? corrDate, string corrSigner, int deliveryIsn, int? nomencl, int edoc, bool isAnonim, bool isCollective) {
			// Not async, so the exception is thrown directly at the call site instead of inside a
			// returned task.
			throw new System.Exception("Надо вызывать CreateDocRcInEapiAsync");
		}

		public async Task DeleteRcAsync(int rcIsn) {
			await Task.Delay(10);
			StoredProcs.DEL_RC(rcIsn);
		}

		public async Task<ReservedNum> ReserveNumAsync(string docGroupDue, string cartDue) {
			await Task.Delay(10);
			// Both values are ref outputs of RESERVE_NUM; the reservation is always made in the
			// current local year.
			int? num = 0; string formattedNum = string.Empty;
			var year = DateTime.Now.Year;
			StoredProcs.RESERVE_NUM(docGroupDue, year, cartDue, ref num, ref formattedNum);
			var reserved = new ReservedNum(num, formattedNum);
			// Flags the number as reserved through Delo.
			reserved.ReserverFromDelo = true;
			return reserved;
		}

		/// <summary>
		/// Synchronous. A null orderNum does nothing, and any exception from the version check or
		/// from StoredProcs.ReturnNum is caught and dropped, so this method never throws to its
		/// caller.
		/// </summary>
		public void ReturnNum(string docDue, int? orderNum) {
			if(orderNum.HasValue) {
				try {
					if(Owner.DB_VERSION.StartsWith("12.")) { return; } // в V12 так сильно обновили БД, что не осилил пока включить в этот метод корректный аналог
					StoredProcs.ReturnNum(docDue, DateTime.Now.Year, orderNum.Value);
				} catch { }
			}
		}

		public async Task UpdateRefSendAsync(int rcIsn, int refSendIsn, int? contactIsn, DateTime? sendDate, string sendPerson, int? deliveryIsn, string note, string regN, DateTime? regDate, int answer) {
			await Task.Delay(10);
			// The two null arguments are passed unchanged; the send type is fixed at 0.
			StoredProcs.EDIT_OUTER_SEND(rcIsn, refSendIsn, null, null, contactIsn, sendDate, sendPerson, deliveryIsn, 0, note, regN, regDate, answer); // 0 - Обычная отправка
		}
		public async Task<int> UploadFileAsync(int rcIsn, string pathToFile, string description = null) {
			await Task.Delay(10);
			var fileName = System.IO.Path.GetFileName(pathToFile);
			// Without a description the file name serves as the note, e.g. path "C:\docs\a.pdf"
			// gives "a.pdf".
			var fileDescription = string.IsNullOrEmpty(description) ? fileName : description;
			int? fileIsnNullable = null;
			var app = new EdModels.AppVersionInfo(Owner.DB_VERSION);
			// True when the parsed version is above major 17, or is major 17 with minor 2 or
			// higher: "17.1" gives false, while "17.2" and "18.0" give true.
			var versionIsGtOrEq4102 = app.Major > 17 || (app.Major == 17 && app.Minor >= 2);
			StoredProcs.SAVE_FILE_WF(ref fileIsnNullable, rcIsn, 1/*тип карточки всегда регистационная*/, fileDescription/*aNoteFile*/, null/*aAuthors*/, 1/*aIsnVersion*/, default(int?), default(string), null/*aIsnNomenc*/, pathToFile, SaveFileWfAction.Добавить, versionIsGtOrEq4102);
			// The new file isn comes only through the ref argument, so a null after the call is
			// reported as an exception.
			if(fileIsnNullable.HasValue) { return fileIsnNullable.Value; } else { throw new Exception("Процедура добавления файла выполнена, но файл не найден"); }
		}

		/// <summary>
		/// No delay here. After the signature is imported, the newest signature row of the file,
		/// ordered by SIGNING_DATE descending, supplies the returned isn.
		/// </summary>
		public async Task<int> UploadSigAsync(int fileIsn, string sigContent, int? kindIsn, string certOwner, DateTime? signTime) {
			StoredProcs.IMPORT_FILE_EDS(fileIsn, sigContent, kindIsn, certOwner, signTime, null);
			var sigIsn = await Owner.ExecuteScalarAsync<int>($"SELECT isn_ref_file_eds from REF_FILE_EDS where ISN_REF_FILE={fileIsn} order by SIGNING_DATE desc");
			return sigIsn;
		}

		public async Task WriteToProtocolAsync(int isn, ProtocolOperationType protocolOperationType, string comment = "") {
			await Task.Delay(10);
			// The classifier code is "Z" only for ChangeOrganizName; every other operation type
			// uses "A".
			string dbcf = (protocolOperationType == ProtocolOperationType.ChangeOrganizName) ? "Z" : "A";
			var operationType = protocolOperationType.GetOperationType();
			StoredProcs.WriteToProt(isn, dbcf, "U", "U", operationType, comment);
		}

		public async Task AddSentAsync(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums, string dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist) {
			await Task.Delay(10);
			StoredProcs.ADD_SEND(rcIsn, cardDue, cab, classif, adrCodes, flagsOriginal, origNums, copyNums, dateSent, sendPerson, deliveryIsn, sendingType, contactsIsns, notes, consist);
		}

		public async Task AddSentV2Async(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums, DateTime? dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist) {
			await Task.Delay(10);
			// Differs from AddSentAsync only in taking a DateTime?, passed through PG.FormatValue
			// with this mask; because the result is dynamic, the ADD_SEND overload is resolved at
			// run time.
			dynamic dateCorrected = PG.FormatValue(dateSent, dateTimeMask: "yyyyMMdd HH:mm:ss");
			StoredProcs.ADD_SEND(rcIsn, cardDue, cab, classif, adrCodes, flagsOriginal, origNums, copyNums, dateCorrected, sendPerson, deliveryIsn, sendingType, contactsIsns, notes, consist);
		} // public async Task AddSentV2Async(int rcIsn, string cardDue, int? cab, ClassifKind classif, string adrCodes, string flagsOriginal, string origNums, string copyNums, DateTime? dateSent, string sendPerson, string deliveryIsn, int? sendingType, string contactsIsns, string notes, string consist) {

		public async Task AddJournalCopyAsync(int aIsnDoc, string aCard, string[] depDues) {
			await Task.Delay(10);
			var cab = Owner.IsnOfMainCabinetOfMainCardOfCurrentUser;
			var depsSeparat = String.Join("|", depDues);
			// Each department gets code "0" and flag "1", e.g. three departments give "0|0|0" and
			// "1|1|1", matching the count of DUEs in depsSeparat. A null depDues makes String.Join
			// throw before ADD_JOURNAL runs.
			var codesSeparat = String.Join("|", Enumerable.Repeat("0", depDues.Length)); // только копии
			var flagsSeparat = String.Join("|", Enumerable.Repeat("1", depDues.Length)); // только копии
			StoredProcs.ADD_JOURNAL(aIsnDoc, aCard, cab, depsSeparat, null, DateTime.Now, codesSeparat, flagsSeparat, null, 0, 0);
		} // public async Task AddJournalCopyAsync(int aIsnDoc, string aCard, string[] depDues) {

		public async Task DeleteFileFromRcAsync(int fileIsn, int rcIsn) {
			// No delay here. The card's kind_doc is read first because DeleteFileFromRc needs it;
			// the version flag is always passed as true.
			var kind = await Owner.ExecuteScalarAsync<int>("select kind_doc from doc_rc where isn_doc=" + rcIsn);
			StoredProcs.DeleteFileFromRc(fileIsn: fileIsn, rcIsn: rcIsn, aKind_Doc: kind, description: null, category: null, securLevel: null, lockFlag: null, accessDues: null, dontDelFlag: null, fileName: "", isGreater172: true);
		}

		public async Task ChangeFileLockFlagAsync(int? fileIsn, int rcIsn, int kind, string ext, string name, bool locked, bool isGreater172) {
			await Task.Delay(10);
			// fileIsn is passed by ref, but its value after the call is not returned to the
			// caller.
			StoredProcs.ChangeFileLockFlag(ref fileIsn, rcIsn, kind, ext, name, locked, isGreater172);
		}

		/// <summary>
		/// Not async, so NotSupportedException is thrown at the call site rather than inside a
		/// returned task.
		/// </summary>
		public Task<int> UploadPrjFileAsync(int prjIsn, string pathToFile, string description = null) {
			throw new NotSupportedException();
		}

	} // public sealed class EapiStoredProcedures : _BaseSubProvider, IStoredProcedures
} // namespace SylaVia
