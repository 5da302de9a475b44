using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Validation;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelleVex.MelviliaDatabase
{
	public sealed class MelviliaDatabaseContext : DbContext
	{
		public MelviliaDatabaseContext() : this(null)
		{
		}

		public MelviliaDatabaseContext(object nullObj) : base(MelviliaDatabaseMaster.ActualConnectionString)
		{
			Database.Log = WriteQueryLog;
		}

		public MelviliaDatabaseContext(int timeOut) : base(MelviliaDatabaseMaster.ActualConnectionString)
		{
			Database.CommandTimeout = timeOut;
			Database.Log = WriteQueryLog;
		}
		public MelviliaDatabaseContext(object n1, object n2, string cs) : base(cs)
		{
			Database.SetInitializer<MelviliaDatabaseContext>(null);
		}

		#region DbSets
		public DbSet<Out_Addressee> Out_Addressees { get; set; }
		public DbSet<Out_File> Out_Files { get; set; }
		public DbSet<Out_Message> Out_Messages { get; set; }
		public DbSet<Out_Receipt> Out_Receipts { get; set; }
		public DbSet<Out_Eds> OutEdses { get; set; }

		public DbSet<In_File> In_Files { get; set; }
		public DbSet<In_File_Data> In_Files_Data { get; set; }

		public DbSet<In_Message> In_Messages { get; set; }
		public DbSet<In_Message_Json> In_Messages_Jsons { get; set; }
		public DbSet<In_Message_Registered> In_Messages_Registered { get; set; }
		public DbSet<In_Message_Viewed> In_Messages_Viewed { get; set; }

		public DbSet<In_Receipt> In_Receipts { get; set; }

		public DbSet<Notice_Mail> Notice_Mail { get; set; }
		
		public DbSet<Melvilia_User_Activity> Melvilia_User_Activities { get; set; }

		public DbSet<Melvilia_Licence> Melvilia_Licences { get; set; }

		public DbSet<System_Item> System_Items { get; set; }

		public DbSet<Checkin> Checkins { get; set; }

		public DbSet<StreamOwnerActual> ActualStreamOwners { get; set; }
		public DbSet<StreamOwnerNext> NextStreamOwners { get; set; }
		public DbSet<UserRequest> UserRequests { get; set; }

		public DbSet<UserRequestData> UserRequestsData { get; set; }

		public DbSet<UserRequestElement> UserRequestsElements { get; set; }
		public DbSet<DataCleaning> DataCleanings { get; set; }
		public DbSet<MelviliaVersion> MelviliaVersion { get; set; }

		#endregion

		#region OverridedMethods
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);

			#region CheckinOverrides

			EntityTypeConfiguration<Checkin> invariantEntityTypeConfiguration = modelBuilder.Entity<Checkin>();

			invariantEntityTypeConfiguration.HasKey(u => new {u.OperationType, u.TargetType, u.TargetTypeID});

			#endregion

			#region StreamOwnerActual

			modelBuilder.Entity<StreamOwnerActual>()
				.HasIndex(u => u.SysKey)
				.IsUnique();

			#endregion

			#region StreamOwnerNext

			modelBuilder.Entity<StreamOwnerNext>()
				.HasIndex(u => u.SysKey)
				.IsUnique();

			#endregion
		}

		public override int SaveChanges()
		{
                
			//Заполним CREATE_DATE, CHANGE_DATE для энт классов с ними
			var entities =  base.ChangeTracker.Entries();
				
			foreach (var entity in entities)
			{
				if (entity.Entity is BaseAuditableEntity anEntity
					&& (entity.State == EntityState.Added || entity.State == EntityState.Modified))
				{
					if (anEntity.CREATE_DATE != default(DateTime?))
						anEntity.CHANGE_DATE = DateTime.Now; 
					
					if (anEntity.CREATE_DATE == default(DateTime?))
						anEntity.CREATE_DATE = DateTime.Now;
					
				}
			}

			int retVal;
			try
			{
				retVal = base.SaveChanges();
			}
			catch (DbUpdateException dbuEx)
			{
				// Создадим путь сохранения файла с информацией об ошибке
				String filePath = Path.Combine(Path.GetTempPath(), $"SELLEVEX_ERR_{Guid.NewGuid()}");

				Directory.CreateDirectory(filePath);




				StackTrace stackTrace = new StackTrace();           // get call stack
				string s = stackTrace.ToString();


				throw new Exception(dbuEx.GetRootMessage() + "\r\n" + s);
			}
			catch (DbEntityValidationException dbEex)
			{
				List<String> messages = new List<string>();
				foreach (var eve in dbEex.EntityValidationErrors)
				{
					var entityName = eve.Entry.Entity.GetType().Name;
					messages.AddRange(eve.ValidationErrors.Select(x => entityName + " " + x.ErrorMessage));
				}

				if (messages.Count > 0)
					throw new Exception("Результат валидации:\r\n" + String.Join("\r\n", messages));

				retVal = 0;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return retVal;
		}

		public void Faster()
		{
			Configuration.AutoDetectChangesEnabled = false;
			Configuration.ValidateOnSaveEnabled = false;
		}

		#endregion

		private void WriteQueryLog(string query)
		{
			if (AppCommandArgs.IsLogQueries)
			{

#if DEBUG
				Debug.WriteLine(query);
#endif
				MelviliaSqlLogger.Instance.Write(query, "WriteQueryLog");
			}
		}
		
		#region CreateInContext
		public T CreateInContext<T>() where T: class, IIdentityContainer, new()
		{
			var newItem = new T();
			this.Set<T>().Add(newItem);
			return newItem;
		}
		#endregion
	}
}
