/*
 * Tracks which user is active on which machine through rows in Melvilia_User_Activities keyed by
 * user id. UpdateActivity creates or refreshes a user's row with login, host and local time, and
 * IsUserOnline treats that row as online while it is under 20 seconds old. ClearActivity deletes
 * one user's row, and KillDeadUsers deletes rows older than 60 seconds. Every method except
 * UpdateActivity swallows exceptions, so a failed check reports offline and a failed delete does
 * nothing.
 */
using SelleVex.MelviliaDatabase;
using System;
using System.Data.Entity;
using System.Linq;

namespace SelleVex.GeneralViewModels
{
    public static class Melvilia_User_Activity_Repository
    {
        /// <summary>
        /// host is filled whenever a row exists, even when the user counts as offline, and stays
        /// null when there is no row or on error; a null conStr falls back to the default
        /// connection string.
        /// </summary>
        public static bool IsUserOnline(string conStr, int userId, out string host)
        {
            host = null;
            bool onLine = false;
            try {
                using (MelviliaDatabaseContext db = new MelviliaDatabaseContext(null, null, conStr ?? MelviliaDatabaseMaster.GetConnectionString())) {
                    db.Faster();
                    var q = db.Melvilia_User_Activities.Where(e => e.UserId == userId).Select(e => new { e.Host, e.LastActivity }).FirstOrDefault();
                    if (q != null) {
                        host = q.Host;
                        onLine = IsLastActivityNotExpired(q.LastActivity);
                    }
                }
            }
            catch {
            }
            return onLine;
        }


        public static void UpdateActivity(int userId)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext()) {
                // A missing row is created here, so one call both registers a user and refreshes
                // an existing entry.
                var x = db.Melvilia_User_Activities.Where(a => a.UserId == userId).FirstOrDefault();

                if (x == null) {
                    x = new SelleVex.MelviliaDatabase.Melvilia_User_Activity();
                    x.UserId = userId;
                    db.Melvilia_User_Activities.Add(x);
                }

                x.UserLogin = Environment.UserName;
                x.Host = Environment.MachineName;
                // Local time is stored, matching the DateTime.Now comparisons made in
                // IsLastActivityNotExpired and KillDeadUsers.
                x.LastActivity = DateTime.Now;

                db.SaveChanges();
            }
        }

        public static void ClearActivity(int userNumber)
        {
            try {
                using (MelviliaDatabaseContext db = new MelviliaDatabaseContext()) {
                    db.Faster();
                    // Deletes by direct SQL command without loading the row, and any failure is
                    // ignored.
                    db.Database.ExecuteSqlCommand(string.Format("delete from melvilia_user_activities where userid={0}", userNumber));
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Works on the caller's context and issues one SQL delete per stale user; a row 30 seconds
        /// old already counts as offline but is kept, since deletion needs more than 60 seconds.
        /// </summary>
        public static void KillDeadUsers(MelviliaDatabaseContext db)
        {
            try {
                Melvilia_User_Activity[] usersOnLine = db.Melvilia_User_Activities.ToArray();
                foreach (var usr in usersOnLine) {
                    TimeSpan span = DateTime.Now - usr.LastActivity;
                    if (span.TotalSeconds > 60)
                        db.Database.ExecuteSqlCommand(string.Format("delete from melvilia_user_activities where userid={0}", usr.UserId));
                }
            }
            catch {
            }

        }

        private static bool IsLastActivityNotExpired(DateTime lastActivityTs)
        {
            // A row last active 19 seconds ago counts as online, while one exactly 20 seconds old
            // does not, because the comparison is strict.
            TimeSpan span = DateTime.Now - lastActivityTs;
            bool IsAct = span.TotalSeconds < 20;
            return IsAct;
        }
    }
}
