/*
 * Adds two removal helpers for Entity Framework DbSets and a base entity that carries creation and
 * change timestamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;

namespace SelleVex.MelviliaDatabase
{
    public static class EfExtensions
    {
        public static void RemoveByCondition<T>(this DbSet<T> source, Expression<Func<T, bool>> expr) where T : class
        {
            // RemoveRange enumerates this query, loading the matching entities, and they are
            // deleted only on the next SaveChanges.
            var toRemove = source.Where(expr);
            source.RemoveRange(toRemove);
        }

        public static void RemoveById<T>(this DbSet<T> source, int id) where T : class
        {
            var item = source.Find(id);
            if (item != null) source.Remove(item);
        }
    }

    public abstract class BaseAuditableEntity : BaseEntity
    {
        /// <summary>
        /// Every new instance gets the local time. For loaded entities, Entity Framework then
        /// overwrites the value with the stored one.
        /// </summary>
        public BaseAuditableEntity() { CREATE_DATE = DateTime.Now; }
        [Required]
        public DateTime? CREATE_DATE { get; set; }
        public DateTime? CHANGE_DATE { get; set; }

    }
}
