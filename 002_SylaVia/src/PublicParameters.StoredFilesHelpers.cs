/*
 * Holds the registration dialog's filter file name, which falls back to the SMDO filter's
 * description while unset or empty; SetRegDialogFilterFileName replaces it with another kind's
 * description.
 */
using GarbeVio;

namespace SylaVia
{
	public sealed class StoredFilesHelper
	{
		private static string _RegDialogFilterFileName;
		[System.Obsolete("use appTag")]
		public static string RegDialogFilterFileName
		{
			get
			{
				if (string.IsNullOrEmpty(_RegDialogFilterFileName))
				{
					//Default: текущий фильтр - для СМДО
					_RegDialogFilterFileName = FilenameKind.RcRegDialogFilter_SMDO.GetDescription();
				}
				return _RegDialogFilterFileName;
			}
		}

		public static void SetRegDialogFilterFileName(FilenameKind fk)
		{
			_RegDialogFilterFileName = fk.GetDescription();
		}




		
	}
}
