/*
 * Reads and updates outgoing-message addressee rows. Most methods open their own database context.
 * SelectByMessagesIds and Select_List_DoubleDate instead run inside a context the caller supplies
 * and owns, and the entities they return stay tracked by it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using SelleVex.MelviliaDatabase;
using ExpressionStarter = LinqKit.ExpressionStarter<SelleVex.MelviliaDatabase.Out_Addressee>;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
  public static class Out_Addressee_Repository
  {
    public static void Insert(Out_Addressee addressee)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        db.Out_Addressees.Add(addressee);
        db.SaveChanges();
      }
    }

    public static Out_Addressee[] Select(Int32 message_Id, String smdo_Code)
    {
      Out_Addressee[] result = new Out_Addressee[0];
      // A zero message id returns an empty array without touching the database.
      if (message_Id == 0) return result;
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        // With no code given, every addressee of the message is returned. Otherwise the rows are
        // also filtered by Smdo_Code, compared ignoring case.
        result = String.IsNullOrEmpty(smdo_Code)
          ? db.Out_Addressees.Where(x => x.Message_Id == message_Id).ToArray()
          : db.Out_Addressees.Where(x => x.Message_Id == message_Id && x.Smdo_Code.Equals(smdo_Code, StringComparison.OrdinalIgnoreCase)).ToArray();
      }
      return result;
    }

    public static Out_Addressee[] Select(Int32 message_Id, String smdo_Code, String idAbon, MessageStatus msgStatus, String parentId)
    {
      Out_Addressee[] result = new Out_Addressee[0];
      
      if (message_Id != 0)
      {
        using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
        {
          // For status _1_Unknown, message_Id and smdo_Code are ignored beyond the zero check.
          // Addressees are then found by joining to their outgoing message and matching IdAbonent
          // and the message's PackageId against idAbon and parentId.
          if (msgStatus == MessageStatus._1_Unknown)
            result = db.Out_Addressees.Join(db.Out_Messages, adr => adr.Message_Id, msg => msg.Id, (adr, msg) => new { adr, msg })
              .Where(x => x.adr.IdAbonent == idAbon && x.msg.PackageId == parentId)
              .Select(x => x.adr).ToArray();
          else
            result = String.IsNullOrEmpty(smdo_Code)
              ? db.Out_Addressees.Where(x => x.Message_Id == message_Id).ToArray()
              : db.Out_Addressees.Where(x => x.Message_Id == message_Id && x.Smdo_Code.Equals(smdo_Code, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
      }
      return result;
    }

    public static List<Out_Addressee> SelectByMessagesIds(MelviliaDatabaseContext db, int[] messagesIds)
    {
      List<Out_Addressee> result = new List<Out_Addressee>();
      // An empty id array returns at once, so no query with an empty id list is run.
      if (messagesIds.Count() == 0) return result;
      result = db.Out_Addressees
        .Where(x => messagesIds.Contains(x.Message_Id))
        .ToList();
      return result;
    }

    public static List<Out_Addressee> Select_List_DoubleDate(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, List<int> cardRegIsnList)

    {
      List<Out_Addressee> result = new List<Out_Addressee>();
      // The date-range and card filter is applied to outgoing messages, and the join then keeps
      // only the addressees of those messages.
      LinqKit.ExpressionStarter<Out_Message> predForMessage = BaseRepo.CreatePredicateForOutMessageDoubleDate(dateFrom, dateTo, cardRegIsnList);

      var query1 = db.Out_Addressees.Join(
        db.Out_Messages.Where(predForMessage),
        addressee => addressee.Message_Id,
        message => message.Id,
        (addressee, message) => addressee);

      result = query1.ToList();

      return result;
    }

    public static void Update_DeliveryDate(Int32 id, DateTime deliveryDate)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        Out_Addressee addressee = db.Out_Addressees.Where(x => x.Id == id).FirstOrDefault();
        // An unknown id is silently ignored.
        if (addressee == null) return;
        addressee.Delivery_Date = deliveryDate;
        db.SaveChanges();
      }
    }

    public static void Update_SmdoStatus(Int32[] isnRefSendList, Int32 messageOutId, MessageStatus smdoStatus)
    {
      Int32 smdoStatusCodeInt = (Int32)smdoStatus;
      if (isnRefSendList.Length == 0) return;
      // The predicate starts as an empty OR chain, and each Isn_Ref_Send value adds one
      // alternative. The empty-list return above keeps this chain from being used with no
      // alternatives.
      ExpressionStarter pred = LinqKit.PredicateBuilder.New<Out_Addressee>();
      foreach (Int32 isnRefSend in isnRefSendList)
      {
        pred = pred.Or(x => x.Isn_Ref_Send == isnRefSend);
      }
      pred = pred.And(x => x.Message_Id == messageOutId);
      // Only rows whose current status value is below the new one are updated, so a status never
      // moves backwards. For example, with a new status of 3, a row at 2 is updated and a row at 4
      // is left alone.
      pred = pred.And(x => (Int32)x.Smdo_Status < smdoStatusCodeInt);
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        // The query runs when the foreach enumerates it, and the context tracks each loaded row so
        // SaveChanges writes the new status.
        IEnumerable<Out_Addressee> addressees = db.Out_Addressees.Where(pred);
        if (addressees == null) return;
        foreach (Out_Addressee addressee in addressees)
        {
          addressee.Smdo_Status = smdoStatus;
        }
        db.SaveChanges();
      }
    }

    public static void Update_SmdoStatusRegistration(IEnumerable<Int32> addresseeIdList, MessageStatus smdoStatus, String regNumber, DateTime regDate)
    {
      Int32 smdoStatusCodeInt = (Int32)smdoStatus;
      if (!addresseeIdList.Any()) return;
      ExpressionStarter pred = LinqKit.PredicateBuilder.New<Out_Addressee>();
      foreach (Int32 addresseeId in addresseeIdList)
      {
        pred = pred.Or(x => x.Id == addresseeId);
      }
      // The same forward-only rule as Update_SmdoStatus applies here. Rows already at or past the
      // new status keep their old registration number and date.
      pred = pred.And(x => (Int32)x.Smdo_Status < smdoStatusCodeInt);
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        IEnumerable<Out_Addressee> addressees = db.Out_Addressees.Where(pred);
        if (addressees == null) return;
        foreach (Out_Addressee addressee in addressees)
        {
          addressee.Smdo_Status = smdoStatus;
          addressee.Reg_Number = regNumber;
          addressee.Regdate = regDate;
        }
        db.SaveChanges();
      }
    }

    public static void Update_DeloStatus(Int32 id, byte status)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        Out_Addressee addressee = db.Out_Addressees.Where(x => x.Id == id).FirstOrDefault();
        if (addressee == null) return;
        addressee.Delo_Status = status;
        db.SaveChanges();
      }
    }

    public static void Update_DeloStatus(Out_Addressee addressee, byte status)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        // Attach makes this context track the passed, detached entity as unchanged. The property
        // set afterwards is then detected as a modification and saved.
        db.Out_Addressees.Attach(addressee);
        addressee.Delo_Status = status;
        db.SaveChanges();
      }
    }

    public static void UpdateSmdoStatusByMessageId(Int32 id, MessageStatus status)
    {
      using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
      {
        // Unlike the other status updates, every addressee of the message is overwritten
        // regardless of its current status. CHANGE_DATE is stamped with local time.
        List<Out_Addressee> addressees = db.Out_Addressees.Where(x => x.Message_Id == id).ToList();
        foreach (Out_Addressee addressee in addressees)
        {
          addressee.CHANGE_DATE = DateTime.Now;
          addressee.Smdo_Status = status;
        }
        db.SaveChanges();
      }
    }
  }
}
