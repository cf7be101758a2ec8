/*
 * Builds its whole visual tree in code: a DockPanel with the up arrow docked left, the down arrow
 * docked right and the face border filling the space between them. Every part binds to this
 * control's own dependency properties rather than to its data context. Both arrows share
 * ModifyCommand and differ only in glyph, background brush and parameter, which tells the command
 * the direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Client.UC
{
    /// <summary>
    /// Hot button that changes the working order's quantity or price (ButtonType "Qty" or "Px"):
    /// an up and a down arrow around the face text, each running ModifyCommand with its own
    /// parameter. A right click raises ModifyPreviewMouseRightClick with the button's tag (its
    /// name) as sender.
    /// </summary>
    public class ModifyBumpButton : UserControl
    {
        public static readonly DependencyProperty FaceTextProperty = Register<string>(nameof(FaceText));
        public static readonly DependencyProperty BtnBackGroundProperty = Register<Brush>(nameof(BtnBackGround));
        public static readonly DependencyProperty BtnForeGroundProperty = Register<Brush>(nameof(BtnForeGround));
        public static readonly DependencyProperty BtnArrowBackGroundUpProperty = Register<Brush>(nameof(BtnArrowBackGroundUp));
        public static readonly DependencyProperty BtnArrowBackGroundDownProperty = Register<Brush>(nameof(BtnArrowBackGroundDown));
        public static readonly DependencyProperty ModifyCommandProperty = Register<ICommand>(nameof(ModifyCommand));
        public static readonly DependencyProperty ModifyUpCommandParameterProperty = Register<object>(nameof(ModifyUpCommandParameter));
        public static readonly DependencyProperty ModifyDownCommandParameterProperty = Register<object>(nameof(ModifyDownCommandParameter));

        /// <summary>
        /// The sender is BtnTag, not the control, so handlers identify the button by that string;
        /// the arguments are always EventArgs.Empty.
        /// </summary>
        public event EventHandler ModifyPreviewMouseRightClick;

        public ModifyBumpButton()
        {
            var up = Arrow("\u25B2", nameof(BtnArrowBackGroundUp), nameof(ModifyUpCommandParameter));
            var down = Arrow("\u25BC", nameof(BtnArrowBackGroundDown), nameof(ModifyDownCommandParameter));
            var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, Bind(nameof(FaceText)));
            var face = new Border { Child = text };
            face.SetBinding(Border.BackgroundProperty, Bind(nameof(BtnBackGround)));
            // The foreground goes on the text block because Border has no Foreground property; the
            // face background is bound on the border instead.
            text.SetBinding(TextBlock.ForegroundProperty, Bind(nameof(BtnForeGround)));
            DockPanel.SetDock(up, Dock.Left);
            DockPanel.SetDock(down, Dock.Right);
            // LastChildFill makes the face, added third, fill the space the two arrows leave; if
            // it were added earlier, the down arrow would fill instead.
            var panel = new DockPanel { LastChildFill = true };
            panel.Children.Add(up);
            panel.Children.Add(down);
            panel.Children.Add(face);
            // PreviewMouseRightButtonDown tunnels from this control downward, so the event fires
            // for a right press anywhere on it, arrows included, before the arrow sees it;
            // e.Handled is left false.
            PreviewMouseRightButtonDown += (s, e) => ModifyPreviewMouseRightClick?.Invoke(BtnTag, EventArgs.Empty);
            Content = panel;
        }

        /// <summary>
        /// These are plain CLR properties, not dependency properties, so they cannot be binding
        /// targets; BtnTag is read each time a right press fires.
        /// </summary>
        public string BtnTag { get; set; }
        public string ButtonType { get; set; }
        public string FaceText { get => (string)GetValue(FaceTextProperty); set => SetValue(FaceTextProperty, value); }
        public Brush BtnBackGround { get => (Brush)GetValue(BtnBackGroundProperty); set => SetValue(BtnBackGroundProperty, value); }
        public Brush BtnForeGround { get => (Brush)GetValue(BtnForeGroundProperty); set => SetValue(BtnForeGroundProperty, value); }
        public Brush BtnArrowBackGroundUp { get => (Brush)GetValue(BtnArrowBackGroundUpProperty); set => SetValue(BtnArrowBackGroundUpProperty, value); }
        public Brush BtnArrowBackGroundDown { get => (Brush)GetValue(BtnArrowBackGroundDownProperty); set => SetValue(BtnArrowBackGroundDownProperty, value); }
        public ICommand ModifyCommand { get => (ICommand)GetValue(ModifyCommandProperty); set => SetValue(ModifyCommandProperty, value); }
        public object ModifyUpCommandParameter { get => GetValue(ModifyUpCommandParameterProperty); set => SetValue(ModifyUpCommandParameterProperty, value); }
        public object ModifyDownCommandParameter { get => GetValue(ModifyDownCommandParameterProperty); set => SetValue(ModifyDownCommandParameterProperty, value); }

        /// <summary>
        /// The arrow's Command and CommandParameter are bound, so a click runs ModifyCommand with
        /// that parameter; with no command the click does nothing, and when CanExecute is false WPF
        /// disables the arrow.
        /// </summary>
        private Button Arrow(string glyph, string background, string parameter)
        {
            var button = new Button { Content = glyph };
            button.SetBinding(BackgroundProperty, Bind(background));
            button.SetBinding(Button.CommandProperty, Bind(nameof(ModifyCommand)));
            button.SetBinding(Button.CommandParameterProperty, Bind(parameter));
            return button;
        }

        private Binding Bind(string path) => new Binding(path) { Source = this };

        /// <summary>
        /// Registers the property under the given name, owned by this type, with default(T): null
        /// for every property registered here.
        /// </summary>
        private static DependencyProperty Register<T>(string name) => DependencyProperty.Register(name, typeof(T), typeof(ModifyBumpButton), new PropertyMetadata(default(T)));
    }
}
