/*
 * Tracks two stream-owner records in the Melvilia database: a "next" owner and an "actual" owner,
 * where the actual owner is the user marked for database downloading. Each public method opens its
 * own short-lived context, and every row it inserts or rewrites gets CONST_SysKey. MarkMeAsActual
 * claims the actual row unless its holder's host still has a live SQL Server session, which
 * IsUserActive checks. NotifyActualSafe publishes the current actual owner through SharedVariables
 * after reads and deletions. The next row is seeded by AddNextOwnerIfEmpty, claimed by TakeNext
 * and reset to the seed values by DropNextIfMy.
 */
using SylaVia;
using GarbeVio;
using DravoLio;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;

namespace SelleVex.GeneralViewModels
{
    public static class StreamOwnerRepo
    {
        /// <summary>
        /// Set once by the static constructor and written to SysKey on every row this class inserts
        /// or rewrites, so all rows share the same key value.
        /// </summary>
        public static Guid CONST_SysKey;

        static StreamOwnerRepo()
        {
            CONST_SysKey = Guid.Parse("D508CC3D-F5B5-4273-BC54-D19DBA75DD25");
        }

        /// <summary>
        /// Seeds the next-owner table with one placeholder row when it is empty, using the given
        /// connection string instead of the default one. The count and the insert are separate
        /// steps, so two clients can both see zero rows. The later insert then fails with a
        /// DbUpdateException whose root message mentions IX_SysKey, and that case is treated as
        /// already seeded. Any other update failure is rethrown.
        /// </summary>
        public static void AddNextOwnerIfEmpty(string conStr)
        {
            //для одного юзера заполним
            try
            {
                using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext(null, null, conStr))
                {
                    int count = ctx.NextStreamOwners.Select(e => e.Id).Count();
                    if (count == 0)
                    {
                        StreamOwnerNext nextItem = new StreamOwnerNext();
                        nextItem.UserId = 1;
                        nextItem.Host = "NULL";
                        nextItem.SysKey = CONST_SysKey;
                        ctx.NextStreamOwners.Add(nextItem);
                        ctx.SaveChanges();
                    }
                }
            }
            catch (DbUpdateException dbu)
            {
	            string mess = dbu.GetRootMessage();
				if(mess.ContainsIgnoreCase("IX_SysKey"))
                	return;
                else
                	throw dbu;
            }
        }
        /// <summary>
        /// Publishes the actual owner only when a row exists and IsUserOnline reports its user as
        /// online. The LoaderItem gets a flag for whether that owner is the current user, the
        /// owner's id and the host stored in the row, not the host returned by IsUserOnline. In
        /// every other case an empty LoaderItem is published. Exceptions are logged rather than
        /// thrown, so nothing is published if a step fails.
        /// </summary>
        public static void NotifyActualSafe()
        {
            try
            {
                using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
                {
                    var actual = ctx.ActualStreamOwners.Select(a => new
                    {
                    	UserId = a.UserId,
                    	Host = a.Host
                    }).FirstOrDefault();

                    if (actual != null)
                    {
                        bool isOnline= Melvilia_User_Activity_Repository.IsUserOnline(null, actual.UserId, out string host);
                        if(isOnline)
                        {
                        	SharedVariables.UpdateStreamOwnerChaged(new LoaderItem(actual.UserId == SharedSettings.Current.UserId, actual.UserId, actual.Host));
                        	return;
                        }
                    }
                    SharedVariables.UpdateStreamOwnerChaged(new LoaderItem());
                }
            }
            catch(Exception e)
            {
            	TraceLogger.Instance.Write(e, "NotifyActualSafe");
            }
        }

        /// <summary>
        /// Returns true when any next-owner row holds the current user's id. After the context is
        /// disposed, it also refreshes the actual-owner notification as a side effect.
        /// </summary>
        public static bool IsMeNextOwner()
        {
            bool result = false;

            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
            {
                result = ctx.NextStreamOwners.Any(x => x.UserId == SharedSettings.Current.UserId);
            }

            NotifyActualSafe();

            return result;
        }

		/// <summary>
        /// mark current user for database downloading
        /// </summary>
        public static bool MarkMeAsActual()
        {
	        try
	        {
	            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
	            {
	                //нет никакой записи - создадим новую
	                StreamOwnerActual actual = ctx.ActualStreamOwners.FirstOrDefault();
	                // With an empty table, the current user claims ownership by inserting the row.
	                // If a concurrent insert wins instead, the IX_SysKey failure is caught below
	                // and the method returns false.
	                if (actual == null)
	                {
	                    StreamOwnerActual nextItem = new StreamOwnerActual();
	                    nextItem.UserId = SharedSettings.Current.UserId;
	                    nextItem.Host = Environment.MachineName;
	                    nextItem.SysKey = CONST_SysKey;
	                    ctx.ActualStreamOwners.Add(nextItem);
	                    ctx.SaveChanges();
	
	                    return true;
	                }
	
	                //проверка, что наша и выходим
	                if (actual.UserId == SharedSettings.Current.UserId)
	                    return true;
	
	                //если залогинен с какой-то машины, то выйдем без обновления
	                if (IsUserActive(actual.Host))
	                    return false;
	
	                //заменим данные о работнике в таблице другими данными
	                actual.UserId = SharedSettings.Current.UserId;
	                // This line is reached only when another user holds the row and IsUserActive
	                // finds no session from that user's stored host. The row is then taken over in
	                // place.
	                actual.Host = Environment.MachineName;
	                ctx.SaveChanges();
	
	                return true;
	            }
	        }
	        catch(DbUpdateException dbu)
	        {
	        	string mess = dbu.GetRootMessage();
				if(mess.ContainsIgnoreCase("IX_SysKey"))
                	return false;
                else
                	throw dbu;
	        }
        }

        /// <summary>
        /// Looks up the database id from the configured database name with DB_ID. It then reads
        /// every session of the configured login on that database and returns true at the first
        /// case-insensitive host_name match. If the name is unknown, DB_ID yields NULL, and
        /// "database_id = NULL" matches no rows under SQL's default null comparison, so the result
        /// is false.
        /// </summary>
        private static bool IsUserActive(string host)
        {
            bool result = false;

            string conStr = MelviliaDatabaseMaster.GetConnectionString();
            using (SqlConnection con = new SqlConnection(conStr))
            {
                con.Open();
                string dbName = SharedSettings.Current.MelviliaDatabaseName;
                SqlCommand cmd = new SqlCommand("SELECT DB_ID(@dbName) AS [Database ID];", con);
                cmd.Parameters.AddWithValue("@dbName", (object)dbName ?? string.Empty);
                var val_id = cmd.ExecuteScalar();

                string act = "select * from sys.dm_exec_sessions where login_name=@loginName and database_id=@databaseId";

                SqlCommand cmd2 = new SqlCommand(act, con);
                cmd2.Parameters.AddWithValue("@loginName", (object)SharedSettings.Current.MelviliaDatabaseLogin ?? string.Empty);
                cmd2.Parameters.AddWithValue("@databaseId", val_id ?? DBNull.Value);
                SqlDataReader rd = cmd2.ExecuteReader();
                while (rd.Read())
                {
                    string rhost = rd["host_name"].ToString();
                    if (rhost.EqualsIgnoreCase(host))
                    {
                        result = true;
                        break;
                    }
                }
                rd.Close();
            }

            return result;
        }

        public static void DeleteMyActualStreamOwnerSafe()
        {
            try
            {
                using (MelviliaDatabaseContext dc = new MelviliaDatabaseContext())
                {
                    // ExecuteSqlCommand passes {0} as a SQL parameter, not as formatted text. The
                    // notification afterwards lets listeners see that the owner was removed.
                    dc.Database.ExecuteSqlCommand("delete from OWNER_STREAM_ACTUAL where UserIdStream={0}", SharedSettings.Current.UserId);
                }
                
                NotifyActualSafe();
            }
            catch(Exception ee)
            {
            	TraceLogger.Instance.Write(ee, "DeleteMyActualStreamOwnerSafe");
            }
        }
        
        /// <summary>
        /// Both outputs keep false and null when the connection data is incomplete. For an actual
        /// row with UserId 7 and Host "PC1", actualDownloader becomes "№7 (PC1)".
        /// </summary>
        public static void GetStreamOwnerInfo(int userId, out bool allowToDownload, out string actualDownloader)
        {
            allowToDownload = false;
            actualDownloader = null;

            if (MelviliaDatabaseMaster.ConnDataComplete())
            {
                using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
                {
                    var has = ctx.NextStreamOwners.Any(s => s.UserId == userId);
                    allowToDownload = has;
                    
                    StreamOwnerActual act = ctx.ActualStreamOwners.FirstOrDefault();
                    
                    actualDownloader = act == null
                        ? null
                        : $"№{act.UserId} ({act.Host})";
                }
            }
        }

        /// <summary>
        /// Returns null when the connection data is incomplete or the table has no rows.
        /// </summary>
        public static StreamOwnerNext GetNextStreamOwnerInfo()
        {
            if (MelviliaDatabaseMaster.ConnDataComplete())
            {
                using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
                {
                    return ctx.NextStreamOwners.FirstOrDefault();
                }
            }
            else
                return null;
        }
        
        public static void TakeNext()
        {
            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
            {
                // First() throws InvalidOperationException on an empty table, so the row must
                // already exist, for example from AddNextOwnerIfEmpty. The first row is
                // overwritten whoever holds it.
                StreamOwnerNext next = ctx.NextStreamOwners.First();
                next.UserId = SharedSettings.Current.UserId;
                next.Host = Environment.MachineName;
                next.SysKey = CONST_SysKey;
                ctx.SaveChanges();
            }
        }

        public static void DropNextIfMy()
        {
            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
            {
                // The reset happens only when the current user holds the row, and it writes the
                // same placeholder values that AddNextOwnerIfEmpty seeds.
                StreamOwnerNext next = ctx.NextStreamOwners.FirstOrDefault(x => x.UserId == SharedSettings.Current.UserId);
                if (next != null)
                {
                    next.UserId = 1;
                    next.Host = "NULL";
                    next.SysKey = CONST_SysKey;
                    ctx.SaveChanges();
                }
            }
        }

        public static void UpdateActualUserIdByCurrentHost()
        {
            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext())
            {
                // Matches the actual row by this machine's name, keeps the host and replaces only
                // the user id. If no row was registered from this machine, nothing changes.
                StreamOwnerActual actual = ctx.ActualStreamOwners.FirstOrDefault(x => x.Host == Environment.MachineName);
                if (actual != null)
                {
                    actual.UserId = SharedSettings.Current.UserId;
                    ctx.SaveChanges();
                }
            }
        }
    }
}
