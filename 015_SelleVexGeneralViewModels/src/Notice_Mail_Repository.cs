/*
 * Records which error notices have already been mailed and on which days, keyed by error name plus
 * either the message GUID (for Inc packets) or the registration number and date (for other
 * packets). IsExists and UpdateEndDate use that same lookup, and each method opens and disposes
 * its own database context. Insert writes a row whose Begin_Date and End_Date are both today, and
 * UpdateEndDate moves End_Date forward to today. Calling IsExists first tells whether a row exists
 * and whether it was last touched on an earlier day, so a caller can then choose Insert or
 * UpdateEndDate.
 */
using System;
using System.Linq;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
  public static class Notice_Mail_Repository
  {
    public static Boolean IsExists(NoticeInfo noticeInfo, out Boolean isFirstOnToday)
    {
      Boolean result = false;
      // The out flag is set to false up front so it has a value even when no row matches.
      isFirstOnToday = false;
      DateTime today;
      Notice_Mail notice_Mail;
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        today = DateTime.Today;
        // The enum member's name, not its number, is what the Error column stores and compares.
        String errorCodeStr = Enum.GetName(typeof(ErrorCode), noticeInfo.ErrorCode);
        // Inc packets are matched by GUID alone, and every other packet kind by registration
        // number and date. An Inc notice and a non-Inc notice with the same error therefore
        // resolve to different rows.
        if (noticeInfo.PacketKind == PacketKind.Inc)
        {
          // The GUID is upper-cased here and in Insert, so a GUID that differs only in letter case
          // still finds the stored row.
          notice_Mail = db.Notice_Mail.FirstOrDefault(x => x.Error == errorCodeStr && x.Message_Guid == noticeInfo.MessageGuid.ToUpper());
        }
        else
        {
          notice_Mail = db.Notice_Mail.FirstOrDefault(x => x.Error == errorCodeStr && x.Reg_Number == noticeInfo.RegNumber && x.Reg_Date == noticeInfo.RegDate);
        }
        if (notice_Mail == null)
        {
          result = false;
        }
        else
        {
          // Compares against DateTime.Today, a midnight value. A row last updated yesterday gives
          // true, and after UpdateEndDate on the same day it gives false.
          isFirstOnToday = notice_Mail.End_Date != today;
          result = true;
        }
      }
      return result;
    }

    public static void Insert(NoticeInfo noticeInfo)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        DateTime today = DateTime.Today;
        String errorCodeStr = Enum.GetName(typeof(ErrorCode), noticeInfo.ErrorCode);
        Notice_Mail notice_Mail = new Notice_Mail();
        notice_Mail.Error = errorCodeStr;
        // ToUpper runs for every packet kind, so MessageGuid must not be null even when the packet
        // is matched by registration data.
        notice_Mail.Message_Guid = noticeInfo.MessageGuid.ToUpper();
        notice_Mail.Reg_Number = noticeInfo.RegNumber;
        notice_Mail.Reg_Date = noticeInfo.RegDate;
        notice_Mail.Begin_Date = today;
        notice_Mail.End_Date = today;
        db.Notice_Mail.Add(notice_Mail);
        db.SaveChanges();
      }
    }

    public static void UpdateEndDate(NoticeInfo noticeInfo)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        DateTime today = DateTime.Today;
        String errorCodeStr = Enum.GetName(typeof(ErrorCode), noticeInfo.ErrorCode);
        Notice_Mail notice_Mail = null;
        if (noticeInfo.PacketKind == PacketKind.Inc)
        {
          notice_Mail = db.Notice_Mail.FirstOrDefault(x => x.Error == errorCodeStr && x.Message_Guid == noticeInfo.MessageGuid.ToUpper());
        }
        else
        {
          notice_Mail = db.Notice_Mail.FirstOrDefault(x => x.Error == errorCodeStr && x.Reg_Number == noticeInfo.RegNumber && x.Reg_Date == noticeInfo.RegDate);
        }
        // If no row matches, nothing changes and SaveChanges has nothing to write.
        if (notice_Mail != null)
          notice_Mail.End_Date = today;
        db.SaveChanges();
      }
    }
  }
}
