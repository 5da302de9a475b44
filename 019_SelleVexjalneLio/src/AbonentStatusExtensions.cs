/*
 * Maps each AbonentStatus value to a description string. The static constructor fills the map once
 * through FillPairs, and GetDescriptionV2 looks values up by key.
 */
using System.Collections.Generic;
using GarbeVio;


namespace SelleVex.jalneLio
{
	/// <summary>
	/// расширения для AbonentStatus.
	/// </summary>
	public static class AbonentStatusExtensions {
		static readonly Dictionary<AbonentStatus, string> _descriptions;
		static AbonentStatusExtensions() {
			EdEnumExtensions.FillPairs<AbonentStatus>(ref _descriptions);
		}

		public static string GetDescriptionV2(this AbonentStatus source) => _descriptions[source];
	}
}
