/*
 * Reads the signature rows of an outgoing file without change tracking, and later marks a set of
 * such detached rows with a sent status and change time.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
  public static class Out_Eds_Repository
  {
    public static Out_Eds[] SelectEdsesByFileId(int id)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        db.Faster();
        // AsNoTracking returns entities detached from the context, which is disposed right after.
        return db.OutEdses.AsNoTracking().Where(x => x.OutFile.Id == id).ToArray();
      }
    }

    public static void SetEdsesStatus(List<Out_Eds> edses, SentStatusKind sentStatus)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        foreach (Out_Eds eds in edses)
        {
          // Each detached row is attached and saved on its own, so rows processed before a failure
          // stay saved.
          db.OutEdses.Attach(eds);
          eds.CHANGE_DATE = System.DateTime.Now;
          eds.SentStatus = sentStatus;
          db.SaveChanges();
        }
      }
    }
  }
}
