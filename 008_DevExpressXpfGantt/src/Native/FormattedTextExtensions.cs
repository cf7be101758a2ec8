/*
 * Setters for FormattedText layout properties that write only when the value would change,
 * treating doubles that differ by no more than 0.00001 as equal and leaving them alone.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Gantt.Native {
	static class FormattedTextExtensions {
		const double doubleEqualityPrecision = 0.00001;
		public static void SetTextAlignment(this FormattedText formattedText, TextAlignment textAlignment) {
			if(formattedText.TextAlignment != textAlignment)
				formattedText.TextAlignment = textAlignment;
		}
		static bool EqualDoubles(double value1, double value2) {
			return Math.Abs(value1 - value2) <= doubleEqualityPrecision;
		}
		public static void SetMaxTextHeight(this FormattedText formattedText, double maxTextHeight) {
			if(!EqualDoubles(formattedText.MaxTextHeight, maxTextHeight))
				formattedText.MaxTextHeight = maxTextHeight;
		}
		public static void SetMaxTextWidth(this FormattedText formattedText, double maxTextWidth) {
			if(!EqualDoubles(formattedText.MaxTextWidth, maxTextWidth))
				formattedText.MaxTextWidth = maxTextWidth;
		}
	}
}
