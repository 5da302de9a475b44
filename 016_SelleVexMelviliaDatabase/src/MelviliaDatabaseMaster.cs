/*
 * Builds SQL Server connection strings from the Melvilia server, database name, login and password
 * in SharedSettings.Current, and keeps one in a static field. MelviliaDatabaseContext's
 * parameterless and timeout constructors pass that stored string to DbContext, so
 * GenerateConnectionString or the parameterless GetConnectionString must run before those contexts
 * are created. The silent and parameter-based builders return a string without changing the stored
 * one. The version readers query the server and write a short text into
 * SharedVariables.MelviliaSqlVersion.
 */
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Data.Entity.SqlServer;
using System.Linq;
using SelleVex.Enumerates;

namespace SelleVex.MelviliaDatabase
{
	public static class MelviliaDatabaseMaster
	{
		/// <summary>
		/// Starts empty; only GetConnectionString() and GenerateConnectionString() assign it.
		/// </summary>
		private static string _actualConnectionString = string.Empty;
		public static string ActualConnectionString => _actualConnectionString;

		public static void Initialize()
		{
			// Reading and discarding the SQL Server provider singleton makes the
			// EntityFramework.SqlServer assembly load before any context is built.
			_ = SqlProviderServices.Instance;
		}

		/// <summary>
		/// Runs the same four blank checks as GetConnectionString, but returns false instead of
		/// throwing.
		/// </summary>
		public static bool ConnDataComplete()
		{
			return !string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseServer) &&
			       !string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseName) &&
			       !string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseLogin) &&
			       !string.IsNullOrWhiteSpace(SharedSettings.Current.GetMelviliaDatabasePassword());
		}

		public static string GetConnectionString()
		{
			// Gathers one line per missing setting, so a single exception lists every gap. For
			// example, a blank server and password give two lines joined by ";\r\n".
			List<string> exMessages = new List<string>();
			
			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseServer))
				exMessages.Add("-Не задан сервер");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseName))
				exMessages.Add("-Не задано имя БД");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseLogin))
				exMessages.Add("-Не задан логин");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.GetMelviliaDatabasePassword()))
				exMessages.Add("-Не задан пароль");

			if (exMessages.Count > 0)
				throw new Exception("ИПО:\r\n" + string.Join(";\r\n", exMessages));

			// DbConnectionStringBuilder quotes values that need it, such as a password containing
			// ';'. The User ID and Password keys select SQL Server login authentication.
			string connectionString =
					new System.Data.Common.DbConnectionStringBuilder { { "Data Source", SharedSettings.Current.MelviliaDatabaseServer }, { "Initial Catalog", SharedSettings.Current.MelviliaDatabaseName }, { "User ID", SharedSettings.Current.MelviliaDatabaseLogin }, { "Password", SharedSettings.Current.GetMelviliaDatabasePassword() } }.ConnectionString;

			_actualConnectionString = connectionString;

			return connectionString;
		}
		/// <summary>
		/// Returns an empty string at the first blank setting instead of throwing, and never
		/// updates the stored string.
		/// </summary>
		public static string GetConnectionStringSilentNullable()
		{
			List<string> exMessages = new List<string>();

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseServer))
				return string.Empty;

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseName))
				return string.Empty;

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseLogin))
				return string.Empty;

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.GetMelviliaDatabasePassword()))
				return string.Empty;

			string connectionString =
				new System.Data.Common.DbConnectionStringBuilder { { "Data Source", SharedSettings.Current.MelviliaDatabaseServer }, { "Initial Catalog", SharedSettings.Current.MelviliaDatabaseName }, { "User ID", SharedSettings.Current.MelviliaDatabaseLogin }, { "Password", SharedSettings.Current.GetMelviliaDatabasePassword() } }.ConnectionString;

			return connectionString;
		}
		/// <summary>
		/// Takes the values as given, with no blank checks, and leaves the stored string untouched.
		/// </summary>
		public static string GetConnectionString(MelviliaConnectionParams connectionParams)
		{
			return new System.Data.Common.DbConnectionStringBuilder { { "Data Source", connectionParams.Server }, { "Initial Catalog", connectionParams.Database }, { "User ID", connectionParams.Login }, { "Password", connectionParams.Password } }.ConnectionString;

		}


		/// <summary>
		/// Validates like GetConnectionString, but without the message prefix. Its only effect is
		/// setting the stored string.
		/// </summary>
		public static void GenerateConnectionString()
		{
			List<string> exMessages = new List<string>();

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseServer))
				exMessages.Add("-Не задан сервер");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseName))
				exMessages.Add("-Не задано имя БД");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.MelviliaDatabaseLogin))
				exMessages.Add("-Не задан логин");

			if (string.IsNullOrWhiteSpace(SharedSettings.Current.GetMelviliaDatabasePassword()))
				exMessages.Add("-Не задан пароль");

			if (exMessages.Count > 0)
				throw new Exception(string.Join(";\r\n", exMessages));

			string connectionString = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", SharedSettings.Current.MelviliaDatabaseServer }, { "Initial Catalog", SharedSettings.Current.MelviliaDatabaseName }, { "User ID", SharedSettings.Current.MelviliaDatabaseLogin }, { "Password", SharedSettings.Current.GetMelviliaDatabasePassword() } }.ConnectionString;

			_actualConnectionString = connectionString;
		}
		
		public static void GetMelviliaSqlVersion()
		{
			try
			{
				using (var melviliaContext = new MelviliaDatabaseContext(null))
				{
					// Microsoft SQL Server 2012 - 11.0.5532.0 (Intel X86) Apr 6 2019 12:48:08 Copyright (c) Microsoft Corporation Standard Edition (64-bit) on Windows NT 6.1 <X86> (Build 7601: Service Pack 1)
					String[] melviliaSqlRowValues = melviliaContext.Database.SqlQuery<String>("Select @@version").FirstOrDefault()?.Split(new[] { "\n\t" }, StringSplitOptions.RemoveEmptyEntries);

					SharedVariables.MelviliaSqlVersion = $"{melviliaSqlRowValues[0].Trim()}\r\n{melviliaSqlRowValues[3].Trim()}";
				}
			}
			catch (Exception ex)
			{
				SharedVariables.MelviliaSqlVersion = "";
				// ignored
			}
		}

		/// <summary>
		/// Builds its own string from the parameters and uses the three-argument context, which
		/// turns off the database initializer and attaches no query log.
		/// </summary>
		public static void GetMelviliaSqlVersion(MelviliaConnectionParams conectionParams)
		{
			try
			{
				using (var melviliaContext = new MelviliaDatabaseContext(null, null, GetConnectionString(conectionParams)))
				{
					// Microsoft SQL Server 2012 - 11.0.5532.0 (Intel X86) Apr 6 2019 12:48:08 Copyright (c) Microsoft Corporation Standard Edition (64-bit) on Windows NT 6.1 <X86> (Build 7601: Service Pack 1)
					String[] melviliaSqlRowValues = melviliaContext.Database.SqlQuery<String>("Select @@version").FirstOrDefault()?.Split(new []{ "\n\t" }, StringSplitOptions.RemoveEmptyEntries);

					SharedVariables.MelviliaSqlVersion = $"{melviliaSqlRowValues[0].Trim()}\r\n{melviliaSqlRowValues[3].Trim()}";
				}
			}
			catch (Exception ex)
			{
				SharedVariables.MelviliaSqlVersion = "";
				// ignored
			}
		}
	}
}
