namespace SylaVia {
	public abstract class _BaseSubProvider {
		protected _BaseSubProvider(IDeloProvider owner) {
			Owner = owner;
		}
		public IDeloProvider Owner { get; }
	} // public class _BaseSubProvider
} // namespace SylaVia
