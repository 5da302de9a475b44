/*
 * Refreshes the provider's card state through four awaited calls, each finishing before the next
 * begins.
 */
using System;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Threading.Tasks;

using GarbeVio;
using BraroRa;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SylaVia
{
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		#region Main activities
		/// <summary>
		/// Выполняет необходимые действия для обновления карты.
		/// </summary>
		public async Task UpdateCacheAsync(object obj)
		{
			// Strict awaiting means these loads never run concurrently.
			await GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync();

			await GetAvailableCardsAsync(obj);

			await GetCardsForRegAsync();

			// Assigned last, so DB_VERSION keeps its previous value if any earlier call throws.
			DB_VERSION = await GetDeloDbVersionAsync();
		}

		#endregion
	}
}
