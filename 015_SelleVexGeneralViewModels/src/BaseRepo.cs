/*
 * Static database helpers for startup checks, message queries and cleanup. The compatibility and
 * version methods call GenerateConnectionString before opening a context; the version pair reads
 * the single MelviliaVersion row, comparing it with the running app or raising it. The predicate
 * builders join card ids with OR and add a date filter with AND for outgoing message queries.
 * GetOldestDateTimeForDeleAsync takes the earliest date among stored messages to bound a cleanup.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using SelleVex.MelviliaDatabase;

using LinqKit;

namespace SelleVex.GeneralViewModels
{
  public static class BaseRepo
  {
    /// <summary>
    /// Проверка соответствия модели базе данных.
    /// </summary>
    /// <returns></returns>
    public static bool IsCompatibleWithModel()
    {
      var isCompatible = false;
      MelviliaDatabaseMaster.GenerateConnectionString();
      using (var context = new MelviliaDatabaseContext())
      {
        // With false, a database that holds no model metadata does not cause an exception; the
        // call then reports the database as compatible.
        isCompatible = context.Database.CompatibleWithModel(false);
      }
      return isCompatible;
    }

    public static ExpressionStarter<Out_Message> CreatePredicateForOutMessage(DateTime trackedDate, List<int> cardRegIsnList)
    {
      ExpressionStarter<Out_Message> predMsg = PredicateBuilder.New<Out_Message>();
      // Each id adds an OR branch; ids 5 and 7 give (Card_Reg_Isn == 5 || Card_Reg_Isn == 7) &&
      // DateSent >= trackedDate. With an empty list the starter is unstarted, so And makes the
      // date filter the whole predicate and every card matches.
      foreach (var cardRegIsn in cardRegIsnList)
      {
        // The foreach variable is fresh on each pass, so each lambda captures its own id.
        predMsg = predMsg.Or(x => x.Card_Reg_Isn == cardRegIsn);
      }
      predMsg = predMsg.And(x => x.DateSent >= trackedDate);

      return predMsg;
    }

    public static ExpressionStarter<Out_Message> CreatePredicateForOutMessageDoubleDate(DateTime dateFrom, DateTime dateTo, List<int> cardRegIsnList)
    {
      ExpressionStarter<Out_Message> predMsg = PredicateBuilder.New<Out_Message>();
      foreach (var cardRegIsn in cardRegIsnList)
      {
        predMsg = predMsg.Or(x => x.Card_Reg_Isn == cardRegIsn);
      }
      // Both bounds are inclusive; a dateTo at midnight leaves out messages sent later on that
      // same day.
      predMsg = predMsg.And(x => x.DateSent >= dateFrom && x.DateSent <= dateTo);
      return predMsg;
    }

    public static async Task<DateTime> GetOldestDateTimeForDeleAsync()
    {
      var dats = new List<DateTime>();

      // создаем новую дату
      dats.Add(DateTime.Today.AddMonths(-1));

      using (var db = new SelleVex.MelviliaDatabase.MelviliaDatabaseContext())
      {
        // FirstOrDefaultAsync gives null when no row matches, and the HasValue check then skips
        // that table.
        var inMessage_OldestDate = await db.In_Messages.
          OrderBy(e => e.CREATE_DATE).Select(e => e.CREATE_DATE).FirstOrDefaultAsync();
        if (inMessage_OldestDate.HasValue)
          dats.Add(inMessage_OldestDate.Value);

        // Outgoing messages still waiting to be sent (NeedSend), and incoming receipts that did
        // not fail, do not count toward the oldest date.
        var outMessage_OldestDate = await db.Out_Messages.Where(e => e.Status != SelleVex.Enumerates.OutMessageStatus.ИдетОтправДокум).
          OrderBy(e => e.CREATE_DATE).Select(e => e.CREATE_DATE).FirstOrDefaultAsync();
        if (outMessage_OldestDate.HasValue)
          dats.Add(outMessage_OldestDate.Value);

        var inReceipts_OldestDate = await db.In_Receipts.Where(e => e.IsFailed).
          OrderBy(e => e.CREATE_DATE).Select(e => e.CREATE_DATE).FirstOrDefaultAsync();
        if (inReceipts_OldestDate.HasValue)
          dats.Add(inReceipts_OldestDate.Value);
      }
      // находим минимальную дату
      var result = dats.Min(x => x);
      // и возвращаем его только с датой
      return result.Date;
    }

    public static bool CheckDBComplianceWithAppVersion(int majorVer, int minorVer, out string dbVersion)
    {
      dbVersion = "";
      try
      {
        MelviliaDatabaseMaster.GenerateConnectionString();

        using (var db = new MelviliaDatabaseContext())
        {
          MelviliaVersion melvilia = db.MelviliaVersion.FirstOrDefault();

          // The version string is filled before the comparison, so the caller gets it even when
          // the result is false: a stored 3.2 against an app 3.1 gives "3.2" and false.
          dbVersion = $"{melvilia.MajorVersion}.{melvilia.MinorVersion}";
          return melvilia.MajorVersion == majorVer && melvilia.MinorVersion == minorVer;
        }
      }
      catch (Exception ex)
      {
        // On any failure the out value is "-1.-1" before the exception is rethrown.
        dbVersion = "-1.-1";
        throw ex;
      }
    }

    public static void SetDBVersion(int majorVer, int minorVer)
    {
      try
      {
        MelviliaDatabaseMaster.GenerateConnectionString();
        using (var db = new MelviliaDatabaseContext())
        {
          MelviliaVersion melvilia = db.MelviliaVersion.FirstOrDefault();
          if (melvilia != null)
          {
            // The version only moves up: stored 2.5 with app 3.0 becomes 3.0, stored 3.0 with app
            // 3.4 becomes 3.4, and stored 3.4 with app 3.1 is left unchanged with nothing saved.
            if (melvilia.MajorVersion < majorVer)
            {
              melvilia.MajorVersion = majorVer;
              melvilia.MinorVersion = minorVer;
              db.SaveChanges();
            }
            else if (melvilia.MajorVersion == majorVer)
            {
              if (melvilia.MinorVersion < minorVer)
              {
                melvilia.MinorVersion = minorVer;
                db.SaveChanges();
              }
            }
          }
          else
          {
            // With no version row yet, the first call creates it with the given numbers.
            db.MelviliaVersion.Add(new MelviliaVersion() { MajorVersion = majorVer, MinorVersion = minorVer });
            db.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }
  }
}
