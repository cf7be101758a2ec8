/*
 * XAML markup extension building a Yearly from Day and Month, both then passing through Yearly's
 * coercion callbacks.
 */
using System.ComponentModel;
using System.Windows.Markup;

namespace DevExpress.Xpf.Gantt
{
	[MarkupExtensionReturnType(typeof(Yearly))]
	public sealed class YearlyExtension : RecurrenceExtension
	{
		[DefaultValue(1)]
		public int Day { get; set; } = 1;


		[DefaultValue(1)]
		public int Month { get; set; } = 1;


		internal override Recurrence ProvideValueOverride()
		{
			return new Yearly
			{
				Day = Day,
				Month = Month
			};
		}
	}
}
