// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.Editors.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);
    public delegate void SpinEventHandler(object sender, SpinEventArgs e);

    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        /// <summary>
        /// DisplayText is never set and stays null in this stub, unlike DevExpress, where it holds
        /// the editor's formatted text.
        /// </summary>
        public string DisplayText { get; }
        public bool? IsTextEditable { get; set; }
        public string NullText { get; set; }
        /// <summary>
        /// EditValueChanged is never raised, even when EditValue changes, unlike DevExpress
        /// editors, which raise it on each change of the edit value.
        /// </summary>
        public event EditValueChangedEventHandler EditValueChanged;
    }

    public class TextEditBase : BaseEdit
    {
        public string Mask { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }
        public string Text { get; set; }
    }

    public class TextEdit : TextEditBase { }

    public class ButtonEdit : TextEdit
    {
        public bool? AllowDefaultButton { get; set; }
        public ObservableCollection<ButtonInfoBase> Buttons { get; } = new ObservableCollection<ButtonInfoBase>();
    }

    public class SpinEdit : ButtonEdit
    {
        public bool AllowSpin { get; set; } = true;
        public decimal Increment { get; set; } = 1;
        /// <summary>
        /// Spin is never raised in this stub, unlike DevExpress, where the spin buttons and arrow
        /// keys raise it.
        /// </summary>
        public event SpinEventHandler Spin;
    }

    public class PopupBaseEdit : ButtonEdit { }

    public class LookUpEditBase : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(LookUpEditBase));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public event RoutedEventHandler SelectedIndexChanged;
    }

    public class ComboBoxEdit : LookUpEditBase { }

    public class DateEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(DateTime?), typeof(DateEdit));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(DateTime?), typeof(DateEdit));

        public DateTime? MinValue
        {
            get => (DateTime?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public DateTime? MaxValue
        {
            get => (DateTime?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }
    }

    public class CheckEdit : BaseEdit
    {
        public object Content { get; set; }
    }

    public class PopupColorEdit : PopupBaseEdit
    {
        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent(
            "ColorChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupColorEdit));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(PopupColorEdit));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public event RoutedEventHandler ColorChanged
        {
            add => AddHandler(ColorChangedEvent, value);
            remove => RemoveHandler(ColorChangedEvent, value);
        }
    }

    public class ComboBoxEditItem : ContentControl { }

    public abstract class ButtonInfoBase : ContentElement { }

    public class SpinButtonInfo : ButtonInfoBase
    {
        public event RoutedEventHandler SpinUpClick;
        public event RoutedEventHandler SpinDownClick;
    }

    public abstract class ColorPalette { }

    public class CustomPalette : ColorPalette
    {
        /// <summary>
        /// The name and colours are both dropped, so this palette holds no colours, unlike
        /// DevExpress, which keeps them.
        /// </summary>
        public CustomPalette(string name, IEnumerable<Color> colors) { }
    }

    public class PaletteCollection : Collection<ColorPalette>
    {
        public PaletteCollection(string name, IEnumerable<ColorPalette> palettes) : base(palettes.ToList()) { }
    }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public object NewValue { get; }
        public object OldValue { get; }
    }

    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public object NewValue { get; }
        public object OldValue { get; }
        public bool IsCancel { get; set; }
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public bool IsSpinUp { get; }
    }
}

namespace DevExpress.Xpf.Editors.Flyout
{
    public enum FlyoutPlacement { Bottom }
}
