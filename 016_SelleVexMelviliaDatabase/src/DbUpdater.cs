/*
 * Brings an existing SQL Server database up to the schema this program expects by adding missing
 * columns and tables. IsNeedUpdateSchema checks the same nineteen items that UpdateSchema creates
 * and reports whether any is missing. UpdateSchema walks those items in a fixed order, checks each
 * against INFORMATION_SCHEMA and adds only what is absent, so running it again after a success
 * changes nothing. Progress and failure text go out through the two events, and the first failed
 * step raises OnProcessFail and returns false. Each helper opens its own context on
 * MelviliaDatabaseMaster.GetConnectionString(), and table names come from each entity type's
 * TableAttribute.
 */
using System.Linq;
using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Parameters;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using System.Threading;

namespace SelleVex.MelviliaDatabase
{
    public sealed class DbUpdater
    {
        public delegate void DbUpdaterProgressHandler(string message);
        /// <summary>
        /// Handlers receive plain text and are invoked synchronously on the calling thread. With no
        /// subscriber, SetProgress and SetProcessFail do nothing.
        /// </summary>
        public event DbUpdaterProgressHandler OnProgressChanged;
        private void SetProgress(string msg)
        {
            OnProgressChanged?.Invoke(msg);
        }
        public delegate void DbUpdaterErrorHandler(string message);
        public event DbUpdaterErrorHandler OnProcessFail;
        private void SetProcessFail(string msg)
        {
            OnProcessFail?.Invoke(msg);
        }

        /// <summary>
        /// Определяет, требуется ли обновление схемы БД
        /// </summary>
        public bool IsNeedUpdateSchema()
        {
            // m counts missing items, but only m > 0 matters. This list must mirror the steps in
            // UpdateSchema: a step added there without a check here is never triggered on a
            // database where every listed item already exists.
            int m = 0;
            if (!IsColumnExists<System_Item>("ConnectionTimeoutMin")) m++;
            if (!IsColumnExists<System_Item>("GetPackagesIntervalSec")) m++;
            if (!IsColumnExists<System_Item>("Semaphore")) m++;
            if (!IsColumnExists<System_Item>("EnableInFilesConvertation")) m++;
            if (!IsColumnExists<System_Item>("AttachFilesConvertation")) m++;
            if (!IsColumnExists<System_Item>("SendAlias")) m++;
            if (!IsColumnExists<System_Item>("SendAliasToOrg")) m++;
            if (!IsTableExists(typeof(DataCleaning))) m++;
            if (!IsTableExists(typeof(MelviliaVersion))) m++;
            if (!IsColumnExists<In_File>("BlocksCount")) m++;
            if (!IsColumnExists<In_File_Data>("BlockNum")) m++;
            if (!IsColumnExists<In_File_Data>("FirstBlockId")) m++;
            if (!IsColumnExists<DataCleaning>("NumberOfDelPackages")) m++;
            if (!IsColumnExists<DataCleaning>("IsStopDelete")) m++;
            if (!IsColumnExists<In_File>("BlocksCountPdfA")) m++;
            if (!IsColumnExists<In_File>("Conversion")) m++;
            if (!IsColumnExists<In_File>("NamePdfA")) m++;
            if (!IsColumnExists<In_File>("ErrorPdfA")) m++;
            if (!IsColumnExists<In_File>("FileDataPdfAId")) m++;
            return m > 0;
        }
        /// <summary>
        /// Обновление схемы БД
        /// </summary>
        /// <returns>True если успешно</returns>
        public bool UpdateSchema()
        {
            // These five flags are read once before any change is made, while the other items are
            // checked right before their own step. None of the flagged items is created by an
            // earlier step, so reading them early gives the same answer.
            bool isPresentConnectionTimeoutMin = IsColumnExists<System_Item>("ConnectionTimeoutMin"),
                isPresentGetPackagesIntervalSec = IsColumnExists<System_Item>("GetPackagesIntervalSec"),
                isTablePresentDataCleaning = IsTableExists(typeof(DataCleaning)),
                isTablePresentMelviliaVersion = IsTableExists(typeof(MelviliaVersion)),
                isPresentSemaphore = IsColumnExists<System_Item>("Semaphore");

            //обновляем схему для новых версий

            if (!isPresentConnectionTimeoutMin)
            {
                SetProgress("Добавление поля ConnectionTimeoutMin... ");
                // CreateColumn always adds the column as NOT NULL with a DEFAULT, so SQL Server
                // fills existing rows with the default, here 50.
                bool result = CreateColumn<System_Item>("ConnectionTimeoutMin", "INT", 50.ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле ConnectionTimeoutMin.");
                    return false;
                }
            }

            if (!isPresentGetPackagesIntervalSec)
            {
                SetProgress("Добавление поля GetPackagesIntervalSec...");
                bool result = CreateColumn<System_Item>("GetPackagesIntervalSec", "INT", (5).ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле GetPackagesIntervalSec.");
                    return false;
                }
            }

            //обновляем схему для версии > 1.2
            string newName = "EnableInFilesConvertation";
            if (!IsColumnExists<System_Item>(newName))
            {
                SetProgress("Добавление поля GetPackagesIntervalSec...");
                bool result = CreateColumn<System_Item>("EnableInFilesConvertation", "INT", 0.ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле EnableInFilesConvertation.");
                    return false;
                }
            }

            newName = "AttachFilesConvertation";
            if (!IsColumnExists<System_Item>(newName))
            {
                SetProgress("Добавление поля AttachFilesConvertation...");
                bool result = CreateColumn<System_Item>("AttachFilesConvertation", "INT", 0.ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле AttachFilesConvertation.");
                    return false;
                }
            }

            newName = "SendAlias";
            if (!IsColumnExists<System_Item>(newName))
            {
                SetProgress("Добавление поля SendAlias...");
                bool result = CreateColumn<System_Item>("SendAlias", "INT", 0.ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле SendAlias.");
                    return false;
                }
            }

            newName = "SendAliasToOrg";
            if (!IsColumnExists<System_Item>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                // An empty default makes CreateColumnV2 omit the DEFAULT clause, leaving a
                // nullable VARCHAR(MAX) column whose existing rows are NULL.
                bool res = CreateColumnV2<System_Item>(newName, "VARCHAR(MAX)", "");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
            }

            if (!isTablePresentDataCleaning)
            {
                SetProgress("Создание таблицы data cleaning...");
                bool result = CreateTable_DataCleaning();
                if (!result)
                {
                    SetProcessFail("Не удалось создать таблицу data cleaning.");
                    return false;
                }
            }

            if (!isTablePresentMelviliaVersion)
            {
                SetProgress("Создание таблицы melvilia version...");
                bool result = CreateTable_MelviliaVersion();
                if (!result)
                {
                    SetProcessFail("Не удалось создать таблицу melvilia version.");
                    return false;
                }
                string major = "", minor = "";
                // Example: a version of "3.7.1" gives major "3" and minor "7". The values are
                // inserted unquoted into the two INT columns, and the ID column is left to its
                // IDENTITY.
                string[] ipoversion = Constants.SOFTWARE_VERSION.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (ipoversion.Length > 0)
                    major = ipoversion[0];
                if (ipoversion.Length > 1)
                    minor = ipoversion[1];
                // Exc has no try block, so a failing statement here throws out of UpdateSchema
                // instead of returning false.
                Exc($"insert into melvilia_version values ({major},{minor})");
            }

            if (!isPresentSemaphore)
            {
                SetProgress("Добавление поля Semaphore...");
                bool result = CreateColumn<System_Item>("Semaphore", "INT", 0.ToString());
                if (!result)
                {
                    SetProcessFail("Не удалось добавить поле Semaphore.");
                    return false;
                }
            }

            newName = "BlocksCount";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<In_File>(newName, "INT NOT NULL", "0");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
                // New rows get 0 from the default, and this update then sets every existing file
                // to one block. That count matches a single existing data row per file, given
                // BlockNum and FirstBlockId below.
                Exc($"update in_file set {newName}=1");
            }

            newName = "BlockNum";
            if (!IsColumnExists<In_File_Data>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<In_File_Data>(newName, "INT NOT NULL", "0");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
                // Existing data rows each become block number 1.
                Exc($"update in_file_data set {newName}=1");
            }

            newName = "FirstBlockId";
            if (!IsColumnExists<In_File_Data>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<In_File_Data>(newName, "INT", null);
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
                // Each existing data row becomes its own first block, the same rule SaveFileInDb
                // keeps. As a result, ReadFromDbAsync's query on Id or FirstBlockId returns
                // exactly that row.
                Exc($"update in_file_data set {newName}=ID");
            }

            newName = "NumberOfDelPackages";
            if (!IsColumnExists<DataCleaning>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                // A null default means no DEFAULT clause, so the column is nullable and existing
                // rows hold NULL.
                bool res = CreateColumnV2<DataCleaning>(newName, "INT", null);
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
            }

            newName = "IsStopDelete";
            if (!IsColumnExists<DataCleaning>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<DataCleaning>(newName, "BIT", null);
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
            }

            newName = "BlocksCountPdfA";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                // Being NOT NULL with DEFAULT(0), the column is filled with 0 for existing rows by
                // SQL Server itself, so no update follows.
                bool res = CreateColumnV2<In_File>(newName, "INT NOT NULL", "0");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
            }

            newName = "Conversion";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<In_File>(newName, "INT NOT NULL", "0");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
                Exc($"update in_file set {newName}=0");
            }

            newName = "NamePdfA";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                bool res = CreateColumnV2<In_File>(newName, "VARCHAR(MAX)", "");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
            }

            newName = "ErrorPdfA";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}... ");
                // The default is passed with its own single quotes because CreateColumnV2 places
                // it verbatim inside DEFAULT( ).
                bool res = CreateColumnV2<In_File>(newName, "VARCHAR(MAX)", "'Файл не конвертировался: файл был получен в ИПО_СМДО без применения функционала конвертации в pdf-A1. Предпросмотр возможен только для файлов формата pdf'");
                if (!res)
                {
                    SetProcessFail($"Не удалось добавить поле {newName}...");
                    return false;
                }
                // The column is nullable, and adding a nullable column with a DEFAULT leaves
                // existing rows NULL in SQL Server. This update is therefore what gives existing
                // rows the text.
                Exc($"update in_file set {newName}='Файл не конвертировался: файл был получен в ИПО_СМДО без применения функционала конвертации в pdf-A1. Предпросмотр возможен только для файлов формата pdf'");
            }

            newName = "FileDataPdfAId";
            if (!IsColumnExists<In_File>(newName))
            {
                SetProgress($"Добавление поля {newName}, индекса и внешнего ключа...");
                // The column, its index and its foreign key are created in one transaction. Any
                // failure rolls back all three, reports through OnProcessFail and returns false,
                // so a retry starts from a clean state.
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    using (DbContextTransaction tran = db.Database.BeginTransaction())
                    {
                        try
                        {
                            var newTableName = GetTableName(typeof(In_File));
                            var targetTable = GetTableName(typeof(In_File_Data));

                            string syntax = "ALTER TABLE " + newTableName + " ADD " + newName + " INT NULL";
                            db.Database.ExecuteSqlCommand(syntax);

                            var indexName = "IX_" + newTableName.Replace(".", "_") + "_" + newName;
                            // The index uses only the part after the last dot of the table name.
                            // For example, "dbo.in_file" gives "in_file" and an index named
                            // "IX_in_file_FileDataPdfAId".
                            var temp = newTableName.Contains('.') ? newTableName.Split('.').Last() : newTableName;
                            indexName = "IX_" + temp + "_" + newName;

                            string syntax2 = $"CREATE NONCLUSTERED INDEX [{indexName}] ON {newTableName} ([{newName}])";
                            db.Database.ExecuteSqlCommand(syntax2);

                            // With the same table name this gives
                            // "FK_in_file_FileDataPdfAId_IN_FILE_DATA_ID". The key points at the
                            // ID column of In_File_Data's table.
                            var fkName = $"FK_{temp}_{newName}_IN_FILE_DATA_ID";
                            

                            string syntax3 = $@"
                        ALTER TABLE {newTableName} 
                        ADD CONSTRAINT [{fkName}] 
                        FOREIGN KEY ([{newName}]) 
                        REFERENCES {targetTable} ([ID])";
                            db.Database.ExecuteSqlCommand(syntax3);

                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            tran.Rollback();
                            SetProcessFail($"Ошибка при добавлении поля {newName}: {e.Message}");
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one raw statement on a new context with no transaction and no catch, so exceptions
        /// reach the caller.
        /// </summary>
        private void Exc(string query)
        {
            using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
            {
                db.Database.ExecuteSqlCommand(query);
            }
        }

        /// <summary>
        /// Определяет, что поле соответствует определенному типу
        /// </summary>
        private bool IsColumnDataTypeEquals(string table, string col, string expectedType)
        {
            using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
            {
                string syntax =
                    "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = {0} AND COLUMN_NAME = {1}";
                string type = db.Database.SqlQuery<string>(syntax, table, col).FirstOrDefault();
                if (!string.IsNullOrEmpty(type) && type.EqualsIgnoreCase(expectedType))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Looks only in the dbo schema under the name from the TableAttribute and counts a table
        /// as present only when exactly one row matches. GetTableName throws when the attribute is
        /// absent.
        /// </summary>
        private bool IsTableExists(Type entityType)
        {
            var name = GetTableName(entityType);
            using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
            {
                string syntax =
                    "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = {0}";
                int c = db.Database.SqlQuery<int>(syntax, name).FirstOrDefault();
                return c == 1;
            }
        }

        /// <summary>
        /// Reads the TableAttribute declared directly on the type, not inherited ones, and throws
        /// when the type is null or has none. The name is used verbatim in the DDL built by the
        /// other helpers.
        /// </summary>
        private string GetTableName(Type entityType)
        {
            if (entityType == null)
                throw new Exception("Не указан обязательный параметр 'entityType'.");
            object obj = entityType.GetCustomAttributes(typeof(TableAttribute), false).FirstOrDefault();
            if (obj is TableAttribute tableAttribute)
            {
                return tableAttribute.Name;
            }
            else
                throw new Exception($"Для '{entityType.Name}' не указан 'TableAttribute'.");
        }

        /// <summary>
        /// Always makes the column NOT NULL, whatever newType says, and turns any exception into
        /// false.
        /// </summary>
        private bool ChangeColumnDataType(string table, string col, string newType)
        {
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    var ddlSintax = $"ALTER TABLE {table} ALTER COLUMN {col} {newType} NOT NULL";
                    db.Database.ExecuteSqlCommand(ddlSintax);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// GetTableName runs outside the try, so a missing TableAttribute throws instead of
        /// returning false. NumberOfDelPackages and IsStopDelete are not part of this definition.
        /// They are added by their own later steps in UpdateSchema, which still run on a freshly
        /// created table because their checks come afterwards.
        /// </summary>
        private bool CreateTable_DataCleaning()
        {
            var table = GetTableName(typeof(DataCleaning));
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    var ddlSintax = $"CREATE TABLE {table} (" +
                                    $"    ID            INT IDENTITY, " +
                                    $"    UserId        INT NOT NULL, " +
                                    $"    UserLogin     VARCHAR(MAX) NOT NULL, " +
                                    $"    Host          VARCHAR(MAX) NOT NULL, " +
                                    $"    StartDate     DATETIME NOT NULL, " +
                                    $"    FinishDate    DATETIME NOT NULL, " +
                                    $"    TypeCleaning  TINYINT NOT NULL, " +
                                    $"    NumberOfPackages  INT NOT NULL," +
                                    $"    StartCleaning     DATETIME NOT NULL," +
                                    $"    FinishCleaning    DATETIME NULL," +
                                    $"    IsError    BIT NULL);";
                    db.Database.ExecuteSqlCommand(ddlSintax);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Like CreateTable_DataCleaning, this throws on a missing TableAttribute and returns false
        /// only when executing the DDL fails. Its single row is inserted by UpdateSchema right
        /// after creation.
        /// </summary>
        private bool CreateTable_MelviliaVersion()
        {
            var table = GetTableName(typeof(MelviliaVersion));
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    var ddlSintax = $"CREATE TABLE {table} (" +
                                    $"    ID             INT IDENTITY, " +
                                    $"    MajorVersion   INT NOT NULL, " +
                                    $"    MinorVersion   INT NOT NULL);";
                    db.Database.ExecuteSqlCommand(ddlSintax);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Column lookup is limited to the dbo schema with the names passed as parameters, and only
        /// a count of exactly 1 gives true.
        /// </summary>
        private bool IsColumnExists<T>(string columnName)
        {
            var table = GetTableName(typeof(T));
            using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
            {
                string syntax =
                    "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = {0} AND COLUMN_NAME = {1}";
                int c = db.Database.SqlQuery<int>(syntax, table, columnName).FirstOrDefault();
                return c == 1;
            }
        }

        /// <summary>
        /// Always produces "ADD name type NOT NULL DEFAULT(value)". The value is inserted verbatim,
        /// so text defaults must carry their own quotes, and any failure returns false.
        /// </summary>
        private bool CreateColumn<T>(string columnName, string dataType, string defaultValue)
        {
            var table = GetTableName(typeof(T));
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    string syntax =
                    $"ALTER TABLE {table} ADD {columnName} {dataType} NOT NULL DEFAULT({defaultValue})";
                    db.Database.ExecuteSqlCommand(syntax);
                    return true;
                }
            }
            catch { return false; }
        }
        /// <summary>
        /// Nullability is up to the caller's dataType, and DEFAULT is added only for a non-empty
        /// value. Example: ("BlocksCount", "INT NOT NULL", "0") gives "ALTER TABLE t ADD
        /// BlocksCount INT NOT NULL DEFAULT(0)".
        /// </summary>
        private bool CreateColumnV2<T>(string columnName, string dataType, string defaultValue)
        {
            var table = GetTableName(typeof(T));
            try
            {
                using (var db = new MelviliaDatabaseContext(null, null, MelviliaDatabaseMaster.GetConnectionString()))
                {
                    string syntax =
                    $"ALTER TABLE {table} ADD {columnName} {dataType}";
                    if (!string.IsNullOrEmpty(defaultValue)) 
                        syntax += $" DEFAULT({defaultValue})";
                    db.Database.ExecuteSqlCommand(syntax);
                    return true;
                }
            }
            catch { return false; }
        }
    }
}
