/*
 * Static helpers that insert, read and update Out_File rows through MelviliaDatabaseContext.
 * Insert, SelectFilesByMessageId, the single-argument SelectFileById and SetStatus each open and
 * dispose their own context, while the other methods run on a context the caller owns and
 * disposes. Reads return either entities or Out_File_DTO objects built in memory from a column
 * projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using System.Data.Entity;
using LinqKit;
using SelleVex.Parameters;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    public static class Out_File_Repository
    {

        #region Insert
        /// <summary>
        /// Adds the file to a short-lived context and saves it straight away.
        /// </summary>
        public static void Insert(Out_File file)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                db.Out_Files.Add(file);
                db.SaveChanges();
            }
        }
        #endregion

        #region Select lists


        /// <summary>
        /// Keeps only files whose message passes the predicate that BaseRepo builds from the date
        /// range and card list. A file whose message is filtered out is dropped from the join.
        /// Results come from the caller's context and are tracked by it.
        /// </summary>
        public static List<Out_File> Select_List_DoubleDate(
            MelviliaDatabaseContext db,
            DateTime dateFrom,
            DateTime dateTo,
            List<int> cardRegIsnList)
        {
            List<Out_File> result = new List<Out_File>();

            var predicate = BaseRepo.CreatePredicateForOutMessageDoubleDate(dateFrom, dateTo, cardRegIsnList);
            var fileList = db.Out_Files.Join(
                                       db.Out_Messages.Where(predicate),
                                       file => file.Message_Id,
                                       message => message.Id,
                                       (file, message) => file);

            // The join query runs here, and the result is sorted by file Name.
            result = fileList.OrderBy(x => x.Name).ToList();

            return result;
        }
        #endregion


        #region Select One
        public static List<Out_File> SelectFilesByMessageId(int messageId)
        {
            using (MelviliaDatabaseContext db_k = new MelviliaDatabaseContext())
            {
                // ToList runs inside the using block, so the rows are loaded before the context is
                // disposed.
                List<Out_File> list = db_k.Out_Files.Where(x => x.Message_Id == messageId).OrderBy(x => x.Name).ToList();
                return list;
            }
        }
        public static List<Out_File_DTO> SelectByMessagesIds(MelviliaDatabaseContext db, int[] messagesIds)
        {
            List<Out_File_DTO> result = new List<Out_File_DTO>();

            // An empty array returns an empty list without a database call. A null array makes
            // Count() throw.
            if (messagesIds.Count() == 0) return result;
            // The anonymous projection reads only the listed columns. The DTOs are built after
            // ToList because LINQ to Entities can't translate a constructor call that takes
            // parameters.
            var q =
                from e in db.Out_Files.Where(e => messagesIds.Contains(e.Message_Id)).OrderBy(e => e.Name)
                select new
                {
                    Id = e.Id,
                    CountEDS = e.CountEDS,
                    AttachName = e.AttachName,
                    Name = e.Name,
                    Message_Id = e.Message_Id,
                    Size = e.Size,
                    Isn_Ref_File = e.Isn_Ref_File
                };
            foreach (var item in q.ToList())
            {
                var file = new Out_File_DTO(item.Id, item.CountEDS, item.AttachName, item.Name, item.Size, item.Isn_Ref_File);
                // Message_Id is not a constructor argument, so it is set afterwards.
                file.Message_Id = item.Message_Id;
                result.Add(file);
            }
            return result;
        }

        public static Out_File SelectFileById(int fileId)
        {
            using (MelviliaDatabaseContext db_k = new MelviliaDatabaseContext())
            {
                // AsNoTracking returns a detached entity, or null when no row has this Id.
                Out_File file = db_k.Out_Files.AsNoTracking().FirstOrDefault(x => x.Id == fileId);
                return file;
            }
        }
        /// <summary>
        /// Does the same lookup as the overload above, but on the caller's context instead of a new
        /// one.
        /// </summary>
        public static Out_File SelectFileById(MelviliaDatabaseContext db, int fileId)
        {
            Out_File file = db.Out_Files.AsNoTracking().FirstOrDefault(x => x.Id == fileId);
            return file;
        }

        public static List<Out_File_DTO> SelectFilesByIds(MelviliaDatabaseContext db, Int32[] fileIds)
        {
            List<Out_File_DTO> result = new List<Out_File_DTO>();

            // Contains becomes an SQL IN filter. Ids with no matching row are simply missing from
            // the result, and the rows are not ordered.
            var iq = db.Out_Files.Where(e => fileIds.Contains(e.Id));
            var q =
                from e in iq
                select new
                {
                    Id = e.Id,
                    CountEDS = e.CountEDS,
                    AttachName = e.AttachName,
                    Name = e.Name,
                    Size = e.Size,
                    Isn_Ref_File = e.Isn_Ref_File
                };
            foreach (var item in q.ToList())
            {
                var fileDTO = new Out_File_DTO(item.Id, item.CountEDS, item.AttachName, item.Name, item.Size, item.Isn_Ref_File);
                result.Add(fileDTO);
            }
            return result;
        }
        #endregion

        #region UPDATE

        /// <summary>
        /// Attach puts the detached file in the Unchanged state, so the assignments made after it
        /// are detected as changes and saved as an update. The same assignments made before Attach
        /// would not be saved. A null or empty attacgmentid leaves AttachmentId as it was.
        /// </summary>
        public static void SetStatus(Out_File file, SentStatusKind sentStatus, string attacgmentid = "")
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                db.Out_Files.Attach(file);
                file.SentStatus = sentStatus;
                file.CHANGE_DATE = DateTime.Now;
                if (!string.IsNullOrEmpty(attacgmentid)) file.AttachmentId = attacgmentid;
                db.SaveChanges();
            }
        }

        #endregion

    }

}
