/*
 * Maps each application that can be updated to the server sub-path where its update files live.
 * The paths sit in a static dictionary filled once, and UpdateManager and UpdateManagerV2 append
 * them to the update site address.
 */
using System.Collections.Generic;

namespace EdUpdater
{
	public enum AppForUpdate
	{
		[System.ComponentModel.Description("/updates/ais_update")]
		MELVILIA_AIS,

		[System.ComponentModel.Description("/updates/smdo_update")]
		SELLEVEX,

		[System.ComponentModel.Description("/updates/so_update")]
		MELVILIA_SO
	}

	public static class AppForUpdateExtensions
	{
		private static Dictionary<AppForUpdate, string> _updateUrls;

		static AppForUpdateExtensions()
		{
			_updateUrls = new Dictionary<AppForUpdate, string>(3);
			_updateUrls.Add(AppForUpdate.MELVILIA_AIS, "/updates/ais_update");
			_updateUrls.Add(AppForUpdate.SELLEVEX, "/updates/smdo_update");
			_updateUrls.Add(AppForUpdate.MELVILIA_SO, "/updates/so_update");
		}

		public static string GetUpdateUrl(this AppForUpdate source)
		{
			// Looks the path up in the dictionary, not in the Description attributes. A value cast
			// from an integer with no entry, such as (AppForUpdate)7, makes the indexer throw
			// KeyNotFoundException.
			return _updateUrls[source];
		}
	}
}
