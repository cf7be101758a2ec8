/*
 * Observable collection of MarkedTimeInterval values with no members of its own.
 */
namespace DevExpress.Xpf.Gantt
{
	using DevExpress.Xpf.Core;

	public sealed class MarkedTimeIntervalCollection : ObservableCollectionCore<MarkedTimeInterval>
	{
		public MarkedTimeIntervalCollection(){}
	}
}
