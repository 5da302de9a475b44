/*
 * Reads certificates from the Avest store through the EdCrypto native calls and turns them into
 * StdCert objects, each with its attribute certificates and validity data attached.
 * GetCertificates walks the store three times (all, personal, trusted roots), drops root serials
 * and tags the rest as Private or Network, and the lookup and M87 conversion methods build on that
 * list. For each certificate, GetCertificatesList reads its raw blob, checks it with
 * FillCertVerifyData and pulls attribute certificates with ExtractAcsFromInternal. The
 * GetCertValueAs helpers copy single attributes out of native memory. Certificate selection goes
 * through the modal AvSelectCertsDialogV2.
 */
using GarbeVio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace VellaDor.CryptAPI.Avest {

	public static class AvCertificates {

		public static StdCert[] GetCertificates() {

			// Every call here does a full native enumeration, with verification and attribute
			// extraction for each certificate, so this method walks the store three times.
			var allCertificates=GetCertificatesList(CertKind._0_Выбор_всех);

			var personalSers=GetCertificatesList(CertKind._1_Выбор_личных).Select(x => x.SerialNumber).ToArray();
			var rootSers=GetCertificatesList(CertKind._2_Выбор_доверенных_УЦ).Select(x => x.SerialNumber).ToArray();
			// A serial found among trusted roots is removed even though it also appears in the
			// full list, so CA certificates never reach callers.
			var allCerts=allCertificates.Where(x => !rootSers.Contains(x.SerialNumber)).ToArray();

			foreach(var item in allCerts) {
				// Kind is set from serial membership. For example, a serial present in the full
				// and personal lists becomes Private, and one present only in the full list
				// becomes Network.
				item.Kind=personalSers.Contains(item.SerialNumber)
					? StdCertKind.Private
					: StdCertKind.Network;
			}

			return allCerts;
		}

		public static Certificate_M87[] GetCertificates87() {
			var stdCerts=GetCertificates();
			// Produces one M87 entry per StdCert, in the same order, with only the attribute
			// certificates' serial numbers kept.
			Certificate_M87[] certs=new Certificate_M87[stdCerts.Length];

			for(int i=0;i<stdCerts.Length;i++) {
				var from=stdCerts[i];
				var cert=new Certificate_M87(from.SerialNumber) {
					Kind=from.Kind,
					HolderName=from.HolderName,
					LifeRange=from.LifeRange,
					AcSerials=from.AttribCertificates.Select(x => x.SerialNumber).ToArray()
				};

				certs[i]=cert;
			}

			return certs;
		}

		private static unsafe List<StdCert> GetCertificatesList(CertKind certKind) {
			List<StdCert> certificates=new List<StdCert>();

			// The personal and root kinds filter on AVCM_TYPE through a pointer to a stack local.
			// The pointer stays valid because AvCmOpenCertEnum is called later in the same method.
			// Any other kind passes no parameters, which enumerates everything.
			AvCmEnumGetParam[] search_params;
			switch(certKind) {
			case CertKind._1_Выбор_личных:
				int par1=(int)AvCmParamCodes.AVCM_TYPE_MY;
				search_params=new[] { new AvCmEnumGetParam((int)AvCmParamCodes.AVCM_TYPE,0,&par1) };
				break;

			case CertKind._2_Выбор_доверенных_УЦ:
				int par2=(int)AvCmParamCodes.AVCM_TYPE_ROOT;
				search_params=new[] { new AvCmEnumGetParam((int)AvCmParamCodes.AVCM_TYPE,0,&par2) };
				break;

			default:
				search_params=new AvCmEnumGetParam[] { };
				break;
			}

			IntPtr handleEnum=IntPtr.Zero;
			var result=EdCrypto.AvCmOpenCertEnum(AvConnector.HC,search_params.Length,search_params,ref handleEnum,AvCmOpenCertEnumFlags.AVCMF_ALL_CERT);
			result.ThrowExceptionIfNotSuccess();

			IntPtr handleCert=IntPtr.Zero;
			result=EdCrypto.AvCmEnumGet(handleEnum,ref handleCert,AvCmEnumGetFlags.AVCMF_START);
			// AVCMR_NOT_FOUND is handed to the check as an accepted code. Because only
			// AVCMR_SUCCESS keeps the loop below running, that code ends the walk.
			result.ThrowExceptionIfNotSuccess(AvCmResult.AVCMR_NOT_FOUND);

			while(result==AvCmResult.AVCMR_SUCCESS) {
				var certBlob=GetCertValueAsBlob(handleCert,AvAttrKind.AVCM_BLOB,AvFlags.AVCMF_ALLOC);
				X509Certificate2 x509=new X509Certificate2(certBlob);

				// Only certificates whose signature algorithm OID equals this exact literal are
				// kept. All others are skipped without verification.
				if(x509.SignatureAlgorithm.Value=="1.2.112.0.2.0.34.101.45.12") {
					var stdCert=new StdCert(handleCert,certBlob,x509,x509.GetSerialNumberString(),x509.NotBefore,x509.NotAfter);

					FillCertVerifyData(stdCert);
					ExtractAcsFromAvestStore(stdCert);

					// This check runs after verification and attribute extraction have filled the
					// object, and it excludes matching certificates from the result.
					if(!stdCert.IsNcesCertificate) {
						certificates.Add(stdCert);
					}
				}

				result=EdCrypto.AvCmEnumGet(handleEnum,ref handleCert,AvCmEnumGetFlags.AVCMF_NEXT);
				result.ThrowExceptionIfNotSuccess(AvCmResult.AVCMR_NOT_FOUND);
			}

			return certificates;
		}

		public static void ExtractAcsFromAvestStore(StdCert stdCertVM) {
			ExtractAcsFromInternal(stdCertVM,AtrCertSourceKind.AvestStore,IntPtr.Zero);
		}

		internal static void ExtractAcsFromSignature(StdCert stdCertVM,IntPtr h_sig) {
			ExtractAcsFromInternal(stdCertVM,AtrCertSourceKind.Signature,h_sig);
		}

		private static void ExtractAcsFromInternal(StdCert stdCertVM,AtrCertSourceKind atrSource,IntPtr h_sig) {

			// The signature source needs a signature handle, while the store source ignores h_sig
			// and is always called with IntPtr.Zero.
			if(atrSource==AtrCertSourceKind.Signature && h_sig==IntPtr.Zero) {
				throw new Exception("h_sig cannot be zero");
			}

			IntPtr cert_hnd=IntPtr.Zero;

			if(atrSource==AtrCertSourceKind.AvestStore) {
				EdCrypto.AvCmOpenAtrCertEnum_ED(AvConnector.HC,ref cert_hnd,stdCertVM.Handle,AvCmOpenCertEnumFlags.AVCMF_ALL_CERT).ThrowExceptionIfNotSuccess();
			} else {
				EdCrypto.AvCmOpenSigAtrCertEnum_ED(AvConnector.HC,ref cert_hnd,h_sig,AvCmOpenCertEnumFlags.AVCMF_ALL_CERT).ThrowExceptionIfNotSuccess();
			}

			IntPtr objectHnd=IntPtr.Zero;
			var result=EdCrypto.AvCmEnumGet(cert_hnd,ref objectHnd,AvCmEnumGetFlags.AVCMF_START);
			result.ThrowExceptionIfNotSuccess(AvCmResult.AVCMR_NOT_FOUND);

			while(result==AvCmResult.AVCMR_SUCCESS) {
				var certBlob=GetCertValueAsBlob(objectHnd,AvAttrKind.AVCM_BLOB,AvFlags.AVCMF_ALLOC);
				string sern=GetCertValueAsStr(objectHnd,AvAttrKind.AVCM_SERIAL_AS_STRING,null,AvFlags.AVCMF_ALLOC);
				string serHex=GetCertValueAsStr(objectHnd,AvAttrKind.AVCM_BASE_SERIAL_AS_STRING,null,AvFlags.AVCMF_ALLOC);
				var notBefore=GetCertValueAsDt(objectHnd,AvAttrKind.AVCM_NOT_BEFORE,null,AvFlags.AVCMF_ALLOC);
				var notAfter=GetCertValueAsDt(objectHnd,AvAttrKind.AVCM_NOT_AFTER,null,AvFlags.AVCMF_ALLOC);

				var atrCert=new AtrCert(objectHnd,certBlob,sern,serHex,notBefore,notAfter);

				byte[] atributesCount=new byte[1];
				long okr=0;
				// The attribute count is read into a one-byte buffer, so the loop below runs from
				// 0 up to that single byte's value.
				result=EdCrypto.AvCmGetCertAttr3(objectHnd,AvAttrKind.AVCM_ATTR_COUNT,0,ref atributesCount,ref okr,AvFlags.AVCMF_ALLOC|AvFlags.AVCMF_ATTR_BY_NUM);
				result.ThrowExceptionIfNotSuccess();

				var i=atributesCount[0];
				// Each attribute is read by its index (AVCMF_ATTR_BY_NUM) twice, once for its OID
				// name and once for its string value. Pairs with a null or empty value are not
				// added.
				for(int n=0;n<i;n++) {

					int iN=n;
					string oid=null;
					result=EdCrypto.AvCmGetCertAttr4(objectHnd,AvAttrKind.AVCM_ATTR_OID_NAME,ref iN,ref oid,ref okr,AvFlags.AVCMF_ALLOC|AvFlags.AVCMF_ATTR_BY_NUM);
					result.ThrowExceptionIfNotSuccess();

					string val=null;
					result=EdCrypto.AvCmGetCertAttr4(objectHnd,AvAttrKind.AVCM_ATTR_AS_STRING,ref iN,ref val,ref okr,AvFlags.AVCMF_ALLOC|AvFlags.AVCMF_ATTR_BY_NUM);
					result.ThrowExceptionIfNotSuccess();

					if(!string.IsNullOrEmpty(val)) {
						atrCert.AddItem(oid,val);
					}
				}

				// Verification and FillSerialAndAttributes run only after every attribute item has
				// been added to the AtrCert.
				FillCertVerifyData(atrCert);
				atrCert.FillSerialAndAttributes();
				stdCertVM._AttribCertificates.Add(atrCert);

				result=EdCrypto.AvCmEnumGet(cert_hnd,ref objectHnd,AvCmEnumGetFlags.AVCMF_NEXT);
				result.ThrowExceptionIfNotSuccess(AvCmResult.AVCMR_NOT_FOUND);
			}

			// PushAC runs once, after all attribute certificates have been appended to
			// _AttribCertificates.
			if(!stdCertVM.IsNcesCertificate) {
				stdCertVM.PushAC();
			}
		}

		public static string GetCertValueAsStr(IntPtr certHandle,AvAttrKind atrKind,string paramOid,AvFlags flags) {
			string val=null;
			long okr=0;
			var acr=EdCrypto.AvCmGetCertAttr5(certHandle,atrKind,paramOid,ref val,ref okr,flags);
			// AVCMR_SUCCESS returns the value and AVCMR_NOT_FOUND returns an empty string. Any
			// other result throws, with the result's enum name as the message.
			switch(acr) {
			case AvCmResult.AVCMR_SUCCESS: return val;
			case AvCmResult.AVCMR_NOT_FOUND: return string.Empty;
			default: throw new Exception(acr.ToString());
			}
		}

		public static DateTime? GetCertValueAsDt(IntPtr certHandle,AvAttrKind atrKind,string paramOid,AvFlags flags) {
			// Даты получаются через AvCmGetCertAttr2, которая возвращает их без изменения порядка байт.

			DateTime? result=null;

			IntPtr resPtr=IntPtr.Zero;
			var okr=0L;
			// The return code is not checked. A missing or failed value shows up only as resPtr
			// staying zero, which makes the method return null.
			EdCrypto.AvCmGetCertAttr2(certHandle,atrKind,paramOid,ref resPtr,ref okr,flags);

			if(resPtr!=IntPtr.Zero) {
				// The native memory at resPtr is read as a SYSTEMTIME struct and converted to
				// DateTime.
				var st=resPtr.ConvertTo<SYSTEMTIME>();
				result=st.ToDateTime();
			}

			return result;
		}

		public static byte[] GetCertValueAsBlob(IntPtr certHandle,AvAttrKind atrKind,AvFlags flags) {
			IntPtr valPtr=IntPtr.Zero;
			int count=0;

			EdCrypto.AvCmGetCertAttr1(certHandle,atrKind,null,ref valPtr,ref count,flags).ThrowExceptionIfNotSuccess();
			// count is set by the native call to the blob length, and that many bytes are copied
			// from valPtr into a new managed array.
			byte[] downAtrVal=new byte[count];
			Marshal.Copy(valPtr,downAtrVal,0,count);

			return downAtrVal;
		}

		public static void SelectCertificate(out StdCert stdCert,out AtrCert[] atrCerts) {
			stdCert=null;
			// When the dialog is cancelled, callers get a null certificate and an empty attribute
			// array rather than null for both.
			atrCerts=new AtrCert[] { };

			var dlg=new AvSelectCertsDialogV2();

			if(dlg.ShowDialog()==true) {
				stdCert=dlg.SelectedCert;
				atrCerts=dlg.GetCheckedACs();
			}
		}

		public static Certificate_M87 SelectCertificate87() {
			var dlg=new AvSelectCertsDialogV2();

			if(dlg.ShowDialog()==true) {
				var stdCert=dlg.SelectedCert;
				var atrCerts=dlg.GetCheckedACs();

				var c=new Certificate_M87(stdCert.SerialNumber) {
					Kind=stdCert.Kind,
					HolderName=stdCert.HolderName,
					LifeRange=stdCert.LifeRange,
					AcSerials=atrCerts.Select(x => x.SerialNumber).ToArray()
				};

				return c;
			}
			// Returns null when the dialog is not confirmed.
			return null;
		}

		public static AvCmResult ImportToAvest(string fileName) {
			return ImportToAvest(File.ReadAllBytes(fileName));
		}

		public static AvCmResult ImportToAvest(byte[] data) {
			// The array is pinned so its address stays fixed while ImportSok reads it. The finally
			// block unpins it whether the call returns or throws.
			var handle=GCHandle.Alloc(data,GCHandleType.Pinned);
			IntPtr file=handle.AddrOfPinnedObject();
			try {
				return EdCrypto.ImportSok(AvConnector.HC,file,data.Length);
			} catch(Exception ex) {
				throw ex;
			} finally {
				handle.Free();
			}
		}

		internal static void FillCertVerifyData<T>(T cert) where T : _BaseCert {
			int isVer=0; // boolean 
			// isVer is an int flag written by the native call, where nonzero means the certificate
			// is valid.
			var result=EdCrypto.AvCmVerifyAcCertStatus_ED(cert.Handle,ref isVer);
			if(result!=AvCmResult.AVCMR_SUCCESS) {
				cert.AvValidError="AvCmVerifyAcCertStatus: "+result.GetDescriptionV2();
			}

			// If the call above failed, its message survives only when isVer is nonzero. When
			// isVer stays 0, the error text is replaced by GetReadableError's result.
			cert.AvIsValid=isVer!=0;
			if(cert.AvIsValid==false) {
				bool success;
				// The success flag is not used here. Whatever text comes back, including a failure
				// description, becomes AvValidError.
				cert.AvValidError=GetReadableError(cert,out success);
			}
		}

		private static string GetReadableError<T>(T cert,out bool success) where T : _BaseCert {

			success=false;
			string result=null;
			try {
				int isVer=0; // boolean 
				var badResult=EdCrypto.GetCertValid(cert.Handle,ref isVer);

				// When GetCertValid reports isVer as 1, the description of its result code is
				// returned directly and CheckCertValidation is not called.
				if(isVer==1) {
					return "GetCertValid: "+badResult.GetDescriptionV2();
				}

				IntPtr validMessagePtr;
				// CheckCertValidation turns badResult into a message. A zero pointer gives an
				// empty string, otherwise the text is read as ANSI, and success is set only on
				// this path.
				var vmResult=EdCrypto.CheckCertValidation(AvConnector.HC,badResult,out validMessagePtr);

				if(vmResult!=AvCmResult.AVCMR_SUCCESS) {
					result="CheckCertValidationvalidACR: "+vmResult.GetDescriptionV2();
				} else {
					result=validMessagePtr==IntPtr.Zero
						? string.Empty
						: Marshal.PtrToStringAnsi(validMessagePtr);
					success=true;
				}
				EdCrypto.FreeData(validMessagePtr);
			} catch(Exception ex) {
				// Any exception becomes a message string, so this method returns text instead of
				// throwing.
				result="GetReadableError: "+ex.GetRootMessage();
			}

			return result;
		}

		public static X509Certificate2 FindOriginalCertBySerialNumber(string serialNumber) {
			// The whole store is enumerated again on each call. The serial match ignores case, and
			// the result is null when nothing matches.
			var stdCert=GetCertificates().FirstOrDefault(
				x => x.SerialNumber.Equals(serialNumber,StringComparison.OrdinalIgnoreCase));
			return stdCert?.OriginalCertificate;
		}

		public static StdCert FindCompleteCertBySerialNumber(string serialNumber) {
			// A null or empty serial returns null without touching the store.
			if(string.IsNullOrEmpty(serialNumber)) {
				return null;
			}

			return GetCertificates()
						.FirstOrDefault(x => x.SerialNumber.Equals(serialNumber,StringComparison.OrdinalIgnoreCase));
		}

	}

}
