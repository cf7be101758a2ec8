/*
 * Builds in code one Button whose content is a DockPanel holding a glyph image and then the face
 * text; every binding reads this control's own dependency properties, not its data context. The
 * image docks to the side named by HBGlyphAlignment, and the text, added last, fills what remains.
 * Clicks go through the button's command binding, and right presses on the button raise the tag
 * event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.UC
{
    /// <summary>
    /// Hot button that sends a new order: a face text with an optional glyph on one side. A click
    /// runs HBCommand with HBCommandParameter; a right click raises NewPreviewMouseRightClick with
    /// the button's tag (its name) as sender.
    /// </summary>
    public class NewOrdBumpButton : UserControl
    {
        public static readonly DependencyProperty FaceTextProperty = Register<string>(nameof(FaceText));
        public static readonly DependencyProperty BtnToolTipProperty = Register<string>(nameof(BtnToolTip));
        public static readonly DependencyProperty BtnBackGroundProperty = Register<Brush>(nameof(BtnBackGround));
        public static readonly DependencyProperty BtnForeGroundProperty = Register<Brush>(nameof(BtnForeGround));
        public static readonly DependencyProperty HBCommandProperty = Register<ICommand>(nameof(HBCommand));
        public static readonly DependencyProperty HBCommandParameterProperty = Register<object>(nameof(HBCommandParameter));
        public static readonly DependencyProperty HBGlyphProperty = Register<ImageSource>(nameof(HBGlyph));
        /// <summary>
        /// default(Dock) is Dock.Left, so the glyph sits left of the text until HBGlyphAlignment is
        /// set.
        /// </summary>
        public static readonly DependencyProperty HBGlyphAlignmentProperty = Register<Dock>(nameof(HBGlyphAlignment));
        /// <summary>
        /// Width and height start at 0.0, so the image takes no space until both are set, even when
        /// HBGlyph has a source.
        /// </summary>
        public static readonly DependencyProperty HBGlyphWidthProperty = Register<double>(nameof(HBGlyphWidth));
        public static readonly DependencyProperty HBGlyphHeightProperty = Register<double>(nameof(HBGlyphHeight));
        public static readonly DependencyProperty HBGlyphToContentOffsetProperty = Register<double>(nameof(HBGlyphToContentOffset));

        /// <summary>
        /// The sender is BtnTag, not the control; the arguments are always EventArgs.Empty, and the
        /// right press is not marked handled.
        /// </summary>
        public event EventHandler NewPreviewMouseRightClick;

        public NewOrdBumpButton()
        {
            var glyph = new Image();
            glyph.SetBinding(Image.SourceProperty, Bind(nameof(HBGlyph)));
            glyph.SetBinding(WidthProperty, Bind(nameof(HBGlyphWidth)));
            glyph.SetBinding(HeightProperty, Bind(nameof(HBGlyphHeight)));
            // DockPanel.Dock is an attached property, so the parent panel reads it from the image;
            // a change of HBGlyphAlignment moves the glyph at once.
            glyph.SetBinding(DockPanel.DockProperty, Bind(nameof(HBGlyphAlignment)));
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, Bind(nameof(FaceText)));
            var panel = new DockPanel { LastChildFill = true };
            panel.Children.Add(glyph);
            panel.Children.Add(text);

            var button = new Button { Content = panel };
            button.SetBinding(Button.CommandProperty, Bind(nameof(HBCommand)));
            button.SetBinding(Button.CommandParameterProperty, Bind(nameof(HBCommandParameter)));
            button.SetBinding(BackgroundProperty, Bind(nameof(BtnBackGround)));
            button.SetBinding(ForegroundProperty, Bind(nameof(BtnForeGround)));
            button.SetBinding(ToolTipProperty, Bind(nameof(BtnToolTip)));
            // Forwards this control's HorizontalContentAlignment, so setting it on the control
            // places the glyph-and-text panel inside the inner button.
            button.SetBinding(HorizontalContentAlignmentProperty, Bind(nameof(HorizontalContentAlignment)));
            // Hooked on the inner button, which is the control's whole content; the preview event
            // tunnels, so it fires before the button handles the press.
            button.PreviewMouseRightButtonDown += (s, e) => NewPreviewMouseRightClick?.Invoke(BtnTag, EventArgs.Empty);
            Content = button;
        }

        public string BtnTag { get; set; }
        public string FaceText { get => (string)GetValue(FaceTextProperty); set => SetValue(FaceTextProperty, value); }
        public string BtnToolTip { get => (string)GetValue(BtnToolTipProperty); set => SetValue(BtnToolTipProperty, value); }
        public Brush BtnBackGround { get => (Brush)GetValue(BtnBackGroundProperty); set => SetValue(BtnBackGroundProperty, value); }
        public Brush BtnForeGround { get => (Brush)GetValue(BtnForeGroundProperty); set => SetValue(BtnForeGroundProperty, value); }
        public ICommand HBCommand { get => (ICommand)GetValue(HBCommandProperty); set => SetValue(HBCommandProperty, value); }
        public object HBCommandParameter { get => GetValue(HBCommandParameterProperty); set => SetValue(HBCommandParameterProperty, value); }
        public ImageSource HBGlyph { get => (ImageSource)GetValue(HBGlyphProperty); set => SetValue(HBGlyphProperty, value); }
        public Dock HBGlyphAlignment { get => (Dock)GetValue(HBGlyphAlignmentProperty); set => SetValue(HBGlyphAlignmentProperty, value); }
        public double HBGlyphWidth { get => (double)GetValue(HBGlyphWidthProperty); set => SetValue(HBGlyphWidthProperty, value); }
        public double HBGlyphHeight { get => (double)GetValue(HBGlyphHeightProperty); set => SetValue(HBGlyphHeightProperty, value); }

        /// <summary>
        /// Space between the glyph and the face text.
        /// </summary>
        public double HBGlyphToContentOffset
        {
            get => (double)GetValue(HBGlyphToContentOffsetProperty);
            // Children[1] is the text block, added after the glyph. A value of 4 gives it
            // Thickness(4,0,4,0), 4 units on both sides, so the gap holds whichever side the glyph
            // docks on. The cast chain relies on Content still being the button built in the
            // constructor.
            set { SetValue(HBGlyphToContentOffsetProperty, value); ((DockPanel)((Button)Content).Content).Children[1].SetValue(MarginProperty, new Thickness(value, 0, value, 0)); }
        }

        private Binding Bind(string path) => new Binding(path) { Source = this };

        /// <summary>
        /// Registers each property under its name, owned by this type, with default(T): null for
        /// the strings, brushes, command, parameter and image source.
        /// </summary>
        private static DependencyProperty Register<T>(string name) => DependencyProperty.Register(name, typeof(T), typeof(NewOrdBumpButton), new PropertyMetadata(default(T)));
    }
}
