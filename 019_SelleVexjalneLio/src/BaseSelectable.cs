/*
 * Base class adding a selection flag that JSON serialization skips.
 */
using Newtonsoft.Json;

namespace SelleVex.jalneLio {
	public abstract class BaseSelectable {
		[JsonIgnore]
		public bool IsSelected { get; set; }
	}
}
