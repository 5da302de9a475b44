/*
 * Represents a signature on a card file; the constructor converts loosely typed record values into
 * typed properties.
 */
using System;

namespace SylaVia
{
	public sealed class RkFileSign
	{
		public const string NOT_DEFINED_SK = "Не определен";

		internal RkFileSign(dynamic isn, dynamic fileIsn, dynamic signKindIsn, dynamic signKindName, string fullSignerStr, DateTime? signDate)
		{
			Isn = Convert.ToInt32(isn);
			FileIsn = Convert.ToInt32(fileIsn);
			// A null sign kind means none is recorded: the ISN becomes 0 and the name becomes the
			// "not defined" text, whatever signKindName holds.
			if (signKindIsn != null)
			{
				SignKindIsn = Convert.ToInt32(signKindIsn);
				SignKindName = Convert.ToString(signKindName);
			}
			else
			{
				SignKindIsn = 0;
				SignKindName = NOT_DEFINED_SK;
			}
			FullSignerStr = Convert.ToString(fullSignerStr);
			SignDate = signDate;
		}




		public int Isn { get; internal set; }
		public int FileIsn { get; internal set; }
		public int SignKindIsn { get; }
		public string SignKindName { get; }
		public string FullSignerStr { get; }
		public string Content { get; internal set; }
		public string ContentRaw { get; internal set; }
		public bool SO_ReadyToSend { get; set; }
		public DateTime? SignDate { get; internal set; }


	}

}
