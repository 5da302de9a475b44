/*
 * Builds in-memory lists of registered incoming and sent outgoing documents for a date range, for
 * Excel export. Each Refresh first clears Data and then refills it from the repositories, so a
 * second call replaces the list instead of appending to it.
 */
using SylaVia;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelleVex.Controller
{
    /// <summary>
    /// Зарегистрированные входящие документы за период - для выгрузки в Excel
    /// </summary>
    public sealed class UnloadListInRegistered : BaseDataList<UnloadListInRegistered, DocIn>
    {
        public void Refresh(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo)
        {
            Data.Clear();
            foreach (var rm in In_Message_Registered_Repository.Select_List_DoubleDate(db, dateFrom, dateTo))
            {
                var docIn = new DocIn(rm.Message.Id);
                docIn.FillBy(rm);
                Data.Add(docIn);
            }
        }
    }

    /// <summary>
    /// Отправленные исходящие документы картотек регистрации за период с адресатами - для выгрузки в Excel
    /// </summary>
    public sealed class UnloadListOutAllSent : BaseDataList<UnloadListOutAllSent, DocOut>
    {
        public void Refresh(MelviliaDatabaseContext db, DateTime dateFrom, DateTime dateTo, List<int> cardRegIsnList)
        {
            Data.Clear();
            // Messages and addressees are loaded in two queries with the same range and card list,
            // then matched in memory by Message_Id.
            var messages = Out_Message_Repository.Select_List_DoubleDate(db, dateFrom, dateTo, cardRegIsnList);
            var addressees = Out_Addressee_Repository.Select_List_DoubleDate(db, dateFrom, dateTo, cardRegIsnList);
            foreach (var message in messages)
            {
                var doc = new DocOut(message.Id, message.Rc_Isn, (RcType)message.Rc_Kind, message.Regnum, message.Docdate, message.Contents,
                    message.CREATE_DATE, message.Send_Date, message.Message_Guid, message.Message_Type, message.Hidden, message.UserIdMELVILIA,
                    message.PackageId, message.IsOais);
                // An addressee whose Message_Id is not among the loaded messages is dropped. Each
                // message scans the whole addressee array.
                doc.AddresseeList.AddRange(addressees.Where(x => x.Message_Id == message.Id).Select(x => new Addressee(x)));
                Data.Add(doc);
            }
        }
    }
}
