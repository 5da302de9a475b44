/*
 * Offers modal entry points to PkcsMessageInfoWindow for a data file checked against one or
 * several signature files, with an optional owner window and verification flags. The
 * single-signature overloads wrap the file in a one-element array, and the overloads without an
 * owner pass null.
 */
using System.Windows;

namespace VellaDor.CryptAPI.Avest {
	public static class WindowHelper {

		#region ShowPkcsMessageInfo

		public static void ShowPkcsMessageInfo(string datFile,string customDatFileName,string sigFile,AvCmVerifySignFlag flags=AvCmVerifySignFlag.DEFAULT) {
			var win=new PkcsMessageInfoWindow(null,datFile,customDatFileName,new string[] { sigFile },flags);
			win.ShowDialog();
		}

		public static void ShowPkcsMessageInfo(Window owner,string datFile,string customDatFileName,string sigFile,AvCmVerifySignFlag flags=AvCmVerifySignFlag.DEFAULT) {
			var win=new PkcsMessageInfoWindow(owner,datFile,customDatFileName,new string[] { sigFile },flags);
			win.ShowDialog();
		}

		public static void ShowPkcsMessageInfo(string datFile,string customDatFileName,string[] sigsFiles,AvCmVerifySignFlag flags=AvCmVerifySignFlag.DEFAULT) {
			var win=new PkcsMessageInfoWindow(null,datFile,customDatFileName,sigsFiles,flags);
			win.ShowDialog();
		}

		public static void ShowPkcsMessageInfo(Window owner,string datFile,string customDatFileName,string[] sigsFiles,AvCmVerifySignFlag flags=AvCmVerifySignFlag.DEFAULT) {
			var win=new PkcsMessageInfoWindow(owner,datFile,customDatFileName,sigsFiles,flags);
			win.ShowDialog();
		}


		#endregion

	}
}
