/*
 * Checks whether an entity's table exists in the database. The Type overload reads the table name
 * from the type's TableAttribute through GetTableName, then passes it to the string overload,
 * which counts matching rows in INFORMATION_SCHEMA.TABLES under schema dbo.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace GarbeVio
{
    public static class EdEfExtensions
    {
        /// <summary>
        /// Проверяет факт наличия таблицы в БД
        /// </summary>
        /// <param name="db"></param>
        /// <param name="entityType"></param>
        /// <returns></returns>
        public static bool IsTableExists(this DbContext db, Type entityType)
        {
            string tableName = entityType.GetTableName();
            return IsTableExists(db, tableName);
        }

        /// <summary>
        /// Проверяет факт наличия таблицы в БД
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool IsTableExists(this DbContext db, string tableName)
        {
            string query = @"SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @p0";
            // The name is sent as parameter @p0 rather than spliced into the SQL. A null name is
            // sent as DBNull, which matches no row, so the method returns false.
            int count = db.Database.SqlQuery<int>(query, (object)tableName ?? DBNull.Value).FirstOrDefault();
            return count == 1;
        }

        public static string GetTableName(this Type entityType)
        {
            if (entityType == null) throw new Exception("У типа 'entityType' не найден атрибут TableAttribute.");

            // Only an attribute declared directly on the type is read, because inherit is false,
            // and its Name is returned as is.
            TableAttribute attr = entityType.GetCustomAttributes(typeof(TableAttribute), false).FirstOrDefault() as TableAttribute;
            if (attr == null) throw new Exception("Для '" + entityType.Name + "' не указан 'TableAttribute'.");

            return attr.Name;
        }
        
    }
}
