// Только для тестов: готовит БД ИПО на MariaDB (127.0.0.1, база и пользователь sellevex_test; сервер ставит и запускает .ci/run).
using System;
using System.Linq;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;

namespace SELLEVEX.Tests.Database
{
    public static class TestDatabase
    {
        private static readonly object _lock = new object();
        private static bool _created;

        /// <summary>
        /// Параметры подключения - в настройках программы (пароль зашифрован её ключом), строку собирает MelviliaDatabaseMaster;
        /// схема создаётся заново из MelviliaDatabaseContext один раз за прогон
        /// </summary>
        public static string Prepare()
        {
            lock (_lock)
            {
                SharedSettings.Current.MelviliaDatabaseServer = "127.0.0.1";
                SharedSettings.Current.MelviliaDatabaseName = "sellevex_test";
                SharedSettings.Current.MelviliaDatabaseLogin = "sellevex_test";
                SharedSettings.Current.SetMelviliaDatabasePassword("sellevex_test");
                string conStr = MelviliaDatabaseMaster.GetConnectionString();
                if (!_created)
                {
                    using (var db = new MelviliaDatabaseContext(null, null, conStr))
                    {
                        if (db.Database.Exists()) db.Database.Delete();
                        db.Database.Create();
                        // строки с MaxLength провайдер создаёт в "utf8" (у MariaDB это utf8mb3), а MySql.Data 6.9.5 не читает utf8mb3
                        foreach (var table in db.Database.SqlQuery<string>("select distinct convert(table_name using utf8mb4) from information_schema.columns where table_schema = database() and collation_name like 'utf8mb3%'").ToList())
                            db.Database.ExecuteSqlCommand("alter table `" + table + "` convert to character set utf8mb4");
                    }
                    _created = true;
                }
                OpsInDb.Main.SetConnectionString(conStr);
                return conStr;
            }
        }

        /// <summary>
        /// Настройки программы в БД: правка строк SYSTEM_ITEMS
        /// </summary>
        public static void SetSystemItems(Action<System_Item> change)
        {
            using (var db = new MelviliaDatabaseContext())
            {
                foreach (var it in db.System_Items)
                    change(it);
                db.SaveChanges();
            }
        }
    }
}
