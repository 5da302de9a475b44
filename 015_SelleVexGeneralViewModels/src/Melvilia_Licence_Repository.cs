/*
 * Reads and replaces the licence record kept in Melvilia_Licences. Both readers return the key and
 * expiry of the first row, differing in where the connection comes from and in what they return
 * when nothing is read. SaveLicence deletes all stored rows and then adds the new licence with its
 * expiry moved to the end of its day.
 */
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Data.Entity;
using System.Linq;

namespace SelleVex.GeneralViewModels
{
    public abstract class Melvilia_Licence_Repository
    {
        /// <summary>
        /// An empty view model comes back when connection data is incomplete, when no row exists,
        /// and when any exception is swallowed, so callers cannot tell these cases apart.
        /// </summary>
        public static Melvilia_Licence_VM ReadLicence()
        {
            Melvilia_Licence_VM minfo = new Melvilia_Licence_VM();

            try {
                if (MelviliaDatabaseMaster.ConnDataComplete()) {
                    using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext()) {
                        melviliaContext.Faster();

                        DbSet<Melvilia_Licence> set = melviliaContext.Melvilia_Licences;

                        // The projection fetches only Key and ExpiredTs rather than the whole row.
                        var q = set.Select(e => new { e.Key, e.ExpiredTs }).FirstOrDefault();

                        if (q != null) {
                            minfo.Key = q.Key;
                            minfo.ExpiredTs = q.ExpiredTs;
                        }
                    }
                }
            }
            catch {
            }
            return minfo;
        }

        /// <summary>
        /// Returns null when the table has no row but an empty view model when an exception occurs,
        /// so callers must handle both results.
        /// </summary>
        public static Melvilia_Licence_VM ReadLicence(MelviliaConnectionParams prm)
        {
            Melvilia_Licence_VM vm = null;

            try {
                using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString(prm))) {

                    Melvilia_Licence lic = melviliaContext.Melvilia_Licences.FirstOrDefault();

                    if (lic != null) {
                        vm = new Melvilia_Licence_VM(lic.Key, lic.ExpiredTs);
                    }
                }
            }
            catch (Exception) {
                vm = new Melvilia_Licence_VM();
            }
            return vm;
        }

        public static void SaveLicence(string key, DateTime expiredTs)
        {
            using (MelviliaDatabaseContext melviliaContext = new MelviliaDatabaseContext()) {

                // Deletion is saved before the new row is added and saved separately, so if the
                // second save fails the table is left without a licence.
                var lics = melviliaContext.Melvilia_Licences.ToList();
                melviliaContext.Melvilia_Licences.RemoveRange(lics);
                melviliaContext.SaveChanges();

                Melvilia_Licence lic = new Melvilia_Licence();
                lic.Key = key;
                // The time of day is replaced with 23:59:59, so an input of 10:15 on some day
                // expires at the very end of that same day.
                lic.ExpiredTs = new DateTime(expiredTs.Year, expiredTs.Month, expiredTs.Day, 23, 59, 59);
                lic.MaxUsersCount = 1;

                melviliaContext.Melvilia_Licences.Add(lic);
                melviliaContext.SaveChanges();
            }
        }
    }
}
