/*
 * Reads and writes fields of the first System_Items row, opening a fresh context for each call.
 * Each method swallows any exception, so a failure shows up only as a null result or as no write.
 */
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System.Linq;

namespace SelleVex.GeneralViewModels
{
    public static class System_Item_Repository
    {
        /// <summary>
        /// A null argument selects the default connection string, and otherwise the string is built
        /// from the given parameters. Returns null when the table is empty or any step throws.
        /// </summary>
        public static System_Item GetItem(MelviliaConnectionParams melviliaConnectionData)
        {
        	System_Item si=null;
        	
			try
			{
                string conStr = melviliaConnectionData == null
                    ? MelviliaDatabaseMaster.GetConnectionString()
                    : MelviliaDatabaseMaster.GetConnectionString(melviliaConnectionData);
                
	            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext(null, null, conStr))
	            {
	                si = ctx.System_Items.FirstOrDefault();
	            }
            }
            catch
            {
            	//empty
            }
            
            return si;
        }

        /// <summary>
        /// The item name selects which field to write. An unknown name, or a value of the wrong
        /// type, saves nothing. Because exceptions are swallowed, callers cannot tell whether a
        /// value was stored.
        /// </summary>
        public static void SetItem(string itemName, object value)
        {
            int sm = default(int);
            System_Item si=null;
            
        	try
			{
                string conStr = MelviliaDatabaseMaster.GetConnectionString();
	            using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext(null, null, conStr))
	            {
	                si = ctx.System_Items.FirstOrDefault();
	                switch (itemName)
	                {
	                    case "SpecialSelectedApName":
	                        string strVal = value as string;
	                        if (strVal != null)
	                        {
	                            si.SpecialSelectedApName = strVal;
	                            ctx.SaveChanges();
	                        }
	                        break;
	                    case "Semaphore":
	                        // Only a boxed int passes this check, so a long or a string such as
	                        // "5" is ignored.
	                        if (value is int)
	                        {
	                            sm = (int)value;
	                            si.Semaphore = sm;
	                            ctx.SaveChanges();
	                        }
	                        break;
	                }
	            }
			}
			catch
			{
				//empty
			}
        }

        /// <summary>
        /// Returns the value as a boxed int. An empty table gives 0, because FirstOrDefault on a
        /// projected int returns its default, while any exception gives null. Callers can therefore
        /// tell a failure apart from an empty table.
        /// </summary>
        public static object GetSemaphore()
        {
            try
            {
                string conStr = MelviliaDatabaseMaster.GetConnectionString();
                using (MelviliaDatabaseContext ctx = new MelviliaDatabaseContext(null, null, conStr))
                {
                    int si = ctx.System_Items.Select(x => x.Semaphore).FirstOrDefault(); 
                    return si;
                }
            }
            catch { return null; }
        }
    }
}
