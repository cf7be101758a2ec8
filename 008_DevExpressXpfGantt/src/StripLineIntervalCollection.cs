/*
 * Observable collection of StripLineInterval items, with warning 1591 turned off for this file.
 */
#pragma warning disable 1591

namespace DevExpress.Xpf.Gantt {
	using DevExpress.Xpf.Core;

	public sealed class StripLineIntervalCollection : ObservableCollectionCore<StripLineInterval> {
		public StripLineIntervalCollection() { }
	}
}
