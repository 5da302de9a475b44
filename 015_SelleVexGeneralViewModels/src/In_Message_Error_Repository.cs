/*
 * Reads incoming messages whose status sorts below _10_DeliveredNotConfirmed. Get takes messages
 * created on or after a tracked date, loads them asynchronously and wraps each in a DocInError.
 * Select_List_DoubleDate takes messages created inside an inclusive date range and returns the
 * entities unchanged. Both methods use a context supplied by the caller and leave disposing it to
 * the caller.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;

using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    public static class In_Message_Error_Repository
    {
        public static async Task<List<DocInError>> Get(MelviliaDatabaseContext db, DateTime trackedDate)
        {
            // The status test compares enum values by order, so every status numerically lower
            // than _10_DeliveredNotConfirmed is selected and that status itself is not.
            var items = await db.In_Messages
                .Where(x =>
                          x.Status < Enumerates.IncomingDocumentStatus._10_DeliveredNotConfirmed
                       && x.CREATE_DATE >= trackedDate)
                .ToArrayAsync();
            // Capacity is preset to the row count, so the list never regrows while the loop fills
            // it.
            var result = new List<DocInError>(items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                var dto = new DocInError(items[i]);
                result.Add(dto);
            }
            return result;
        }

        public static List<In_Message> Select_List_DoubleDate(MelviliaDatabaseContext db,
                                                              DateTime            dateFrom,
                                                              DateTime            dateTo)
        {
            List<In_Message> List = new List<In_Message>();

            // Both bounds are inclusive. If dateTo is midnight of a day, messages created later
            // that same day are left out.
            List = db.In_Messages
                .Where(x => x.Status < Enumerates.IncomingDocumentStatus._10_DeliveredNotConfirmed
                 && x.CREATE_DATE >= dateFrom
                 && x.CREATE_DATE <= dateTo)
                .ToList();

            return List;
        }
    }

}
