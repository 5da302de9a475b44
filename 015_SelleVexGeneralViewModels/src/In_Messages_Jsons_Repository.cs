/*
 * Reads or deletes the JSON content row linked to an incoming message id. Each method creates and
 * disposes its own database context, so the callers share no context state with these methods.
 */
using System.Linq;
using System.Data.Entity;
using System.Collections.Generic;

using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;

using SelleVex.MelviliaDatabase;

namespace SelleVex.GeneralViewModels
{
    public static class In_Messages_Jsons_Repository
    {
        public static string GetByInMessageId(int inMsgId)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                // Returns null both when no row exists and when the row's Content is null.
                var item = db.In_Messages_Jsons.FirstOrDefault(x => x.InMessageId == inMsgId);

                var content = item?.Content;

                return content;
            }
        }

        public static void DeleteByInMessageId(int inMsgId)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                var item = db.In_Messages_Jsons.FirstOrDefault(x => x.InMessageId == inMsgId);
                // A missing row is a silent no-op, so deleting twice is harmless.
                if (item == null)
                    return;
                db.In_Messages_Jsons.Remove(item);

                // Only the first matching row is removed. Any other rows with the same InMessageId
                // remain.
                db.SaveChanges();
            }
        }
    }
}
