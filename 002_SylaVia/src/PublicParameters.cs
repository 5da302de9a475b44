/*
 * Declares file-name kinds whose Description attributes carry the stored names, plus a static
 * holder for parsed office settings.
 */
using System.Net.Http;
using DravoLio;

namespace SylaVia
{
	public enum FilenameKind
	{
		/// <summary>
		/// Zero value with no description.
		/// </summary>
		__ = 0,
		[System.ComponentModel.Description("smdo_reg_dialog_filter.config")]
		RcRegDialogFilter_SMDO,
		[System.ComponentModel.Description("zsdd_reg_dialog_filter.config")]
		RcRegDialogFilter_ZSDD,
		[System.ComponentModel.Description("azl_dlg_filter.config")]
		DBC_AZL,

		[System.ComponentModel.Description("D8234A0E-75A1-44a9-B74B-DEAA52E665A0")]
		TransportDir,
	}

	public static class EapiStatiko
	{
		public static ParsedOfficeIni Offi { get; set; }
	}
}
