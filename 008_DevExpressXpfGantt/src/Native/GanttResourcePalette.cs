/*
 * Holds a sequence of colors for resources and lets it round-trip through a comma-separated
 * string. ToString joins each color's text form with ", ". The nested type converter parses such a
 * string back by splitting on commas and converting each trimmed piece with WPF's ColorConverter.
 * The TypeConverter attribute ties the converter to the class, so a palette can be set from text
 * in XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using DevExpress.Utils;
namespace DevExpress.Xpf.Gantt.Native {
	[TypeConverter(typeof(GanttResourcePaletteTypeConverter))]
	public sealed class GanttResourcePalette {
		public IEnumerable<Color> Colors { get; }
		public GanttResourcePalette(IEnumerable<Color> colors) {
			Guard.ArgumentNotNull(colors, "colors");
			Colors = colors;
		}
		public override string ToString() {
			return string.Join(", ", Colors.Select(x => x.ToString()));
		}
		public string ToString(IFormatProvider provider) {
			return string.Join(", ", Colors.Select(x => x.ToString(provider)));
		}
		class GanttResourcePaletteTypeConverter : TypeConverter {
			static readonly ColorConverter ColorConverter = new ColorConverter();
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
				return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
			}
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
				return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
			}
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
				if(value is GanttResourcePalette && destinationType == typeof(string))
					return ((GanttResourcePalette)value).ToString(culture);
				return base.ConvertTo(context, culture, value, destinationType);
			}
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
				// The Select is lazy, so each piece is parsed only when Colors is enumerated, and
				// again on every enumeration. An empty piece, such as one from a trailing comma,
				// reaches ColorConverter as an empty string.
				if(value is string)
					return new GanttResourcePalette(((string)value).Split(',').Select(x => (Color)ColorConverter.ConvertFromString(x.Trim())));
				return base.ConvertFrom(context, culture, value);
			}
		}
	}
}
