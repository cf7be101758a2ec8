/*
 * XAML markup extension building a YearlyByDayOfYear, whose DayOfYear assignment then runs that
 * type's coercion.
 */
using System.ComponentModel;
using System.Windows.Markup;

namespace DevExpress.Xpf.Gantt
{
	[MarkupExtensionReturnType(typeof(YearlyByDayOfYear))]
	public sealed class YearlyByDayOfYearExtension : RecurrenceExtension
	{
		[DefaultValue(1)]
		public int DayOfYear { get; set; } = 1;


		internal override Recurrence ProvideValueOverride()
		{
			return new YearlyByDayOfYear
			{
				DayOfYear = DayOfYear
			};
		}
	}
}
