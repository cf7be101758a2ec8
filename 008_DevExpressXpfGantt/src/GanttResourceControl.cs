/*
 * Derives three read-only brushes for a resource item from a resource color and the row
 * background. Setting ResourceColor or RowBackground recalculates all three through UpdateColors.
 * The foreground is the plain resource color, while the background and border blend the resource
 * color over the row color at low weights. The resource and link objects are read from a
 * GanttResourceLinkData data context, and a resource hit-test acceptor is installed through
 * metadata.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
namespace DevExpress.Xpf.Gantt {
	public class GanttResourceControl : GanttItemControlBase {
		/// <summary>
		/// Weight of the resource color in the blended background and border, with the row color
		/// taking the remainder, so the border (0.25) comes out a little stronger than the
		/// background (0.15).
		/// </summary>
		const double backgroundOpacity = 0.15;
		const double borderOpacity = 0.25;
		public static readonly DependencyProperty CornerRadiusProperty;
		public static readonly DependencyProperty ResourceForegroundProperty;
		static readonly DependencyPropertyKey ResourceForegroundPropertyKey;
		public static readonly DependencyProperty ResourceBackgroundProperty;
		static readonly DependencyPropertyKey ResourceBackgroundPropertyKey;
		public static readonly DependencyProperty ResourceBorderBrushProperty;
		static readonly DependencyPropertyKey ResourceBorderBrushPropertyKey;
		public static readonly DependencyProperty ResourceColorProperty;
		public static readonly DependencyProperty RowBackgroundProperty;
		static GanttResourceControl() {
			Mvvm.UI.Native.DependencyPropertyRegistrator<GanttResourceControl>.New()
				.Register("CornerRadius", out CornerRadiusProperty, default(CornerRadius))
				.RegisterReadOnly("ResourceForeground", out ResourceForegroundPropertyKey, out ResourceForegroundProperty, default(Brush))
				.RegisterReadOnly("ResourceBackground", out ResourceBackgroundPropertyKey, out ResourceBackgroundProperty, default(Brush))
				.RegisterReadOnly("ResourceBorderBrush", out ResourceBorderBrushPropertyKey, out ResourceBorderBrushProperty, default(Brush))
				.Register("ResourceColor", out ResourceColorProperty, default(Color?), x => x.UpdateColors())
				.Register("RowBackground", out RowBackgroundProperty, default(Brush), x => x.UpdateColors())
				.OverrideMetadata(GridViewHitInfoBase.HitTestAcceptorProperty, new GanttResourceHitTestAcceptor())
				.OverrideDefaultStyleKey();
		}
		/// <summary>
		/// Brushes are derived only when a color is set and the row background is a
		/// SolidColorBrush, since other brushes have no single color to blend with; otherwise all
		/// three are cleared to null.
		/// </summary>
		void UpdateColors() {
			if(ResourceColor.HasValue && RowBackground is SolidColorBrush) {
				var rowBackColor = ((SolidColorBrush)RowBackground).Color;
				var resourceColor = ResourceColor.Value;
				ResourceForeground = new SolidColorBrush(resourceColor);
				ResourceBackground = new SolidColorBrush(MixColors(resourceColor, rowBackColor, backgroundOpacity));
				ResourceBorderBrush = new SolidColorBrush(MixColors(resourceColor, rowBackColor, borderOpacity));
			} else {
				ResourceBorderBrush = null;
				ResourceForeground = ResourceBackground = null;
			}
		}
		/// <summary>
		/// Linear blend per channel, with the fraction truncated by the byte cast; for example,
		/// back 200, front 100 and opacity 0.25 give 200*0.25 + 100*0.75 = 125.
		/// </summary>
		static byte MixChannel(byte backChannel, byte frontChannel, double opacity) {
			return (byte)(backChannel * opacity + frontChannel * (1d - opacity));
		}
		/// <summary>
		/// The first color gets the transparency weight, so in UpdateColors the resource color is
		/// weighted by the opacity and the row color by its complement, alpha included.
		/// </summary>
		static Color MixColors(Color backColor, Color frontColor, double transparency) {
			return Color.FromArgb(
				MixChannel(backColor.A, frontColor.A, transparency),
				MixChannel(backColor.R, frontColor.R, transparency),
				MixChannel(backColor.G, frontColor.G, transparency),
				MixChannel(backColor.B, frontColor.B, transparency));
		}
		/// <summary>
		/// Null when the data context is anything else, which also makes Resource and ResourceLink
		/// null.
		/// </summary>
		private GanttResourceLinkData LinkData { get => DataContext as GanttResourceLinkData; }
		public object Resource { get => LinkData?.ResourceData.Content; }
		public object ResourceLink { get => LinkData?.Content; }
		public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
		public Brush ResourceForeground { get { return (Brush)GetValue(ResourceForegroundProperty); } private set { SetValue(ResourceForegroundPropertyKey, value); } }
		public Brush ResourceBackground { get { return (Brush)GetValue(ResourceBackgroundProperty); } private set { SetValue(ResourceBackgroundPropertyKey, value); } }
		public Brush ResourceBorderBrush { get { return (Brush)GetValue(ResourceBorderBrushProperty); } private set { SetValue(ResourceBorderBrushPropertyKey, value); } }
		public Color? ResourceColor { get { return (Color?)GetValue(ResourceColorProperty); } set { SetValue(ResourceColorProperty, value); } }
		public Brush RowBackground { get { return (Brush)GetValue(RowBackgroundProperty); } set { SetValue(RowBackgroundProperty, value); } }
	}
}
