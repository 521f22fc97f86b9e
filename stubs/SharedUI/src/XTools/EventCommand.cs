// Stand-in for the missing SharedUI UI helper library: routes element events to commands.
using System.Windows;
using System.Windows.Input;

namespace SharedUI.XTools
{
    /// <summary>
    /// Attached properties that run a command when an element raises the event of the same name,
    /// e.g. xtools:EventCommand.KeyDown="{Binding IOnKeyDown}". The event arguments are the command
    /// parameter, so the command can read keys and mouse positions and set Handled.
    /// </summary>
    public static class EventCommand
    {
        #region Properties

        public static readonly DependencyProperty DragEnterProperty = Register("DragEnter", UIElement.DragEnterEvent);
        public static readonly DependencyProperty DragLeaveProperty = Register("DragLeave", UIElement.DragLeaveEvent);
        public static readonly DependencyProperty DropProperty = Register("Drop", UIElement.DropEvent);
        public static readonly DependencyProperty GotFocusProperty = Register("GotFocus", UIElement.GotFocusEvent);
        public static readonly DependencyProperty KeyDownProperty = Register("KeyDown", UIElement.KeyDownEvent);
        public static readonly DependencyProperty LoadedProperty = Register("Loaded", FrameworkElement.LoadedEvent);
        public static readonly DependencyProperty LostFocusProperty = Register("LostFocus", UIElement.LostFocusEvent);
        public static readonly DependencyProperty MouseDownProperty = Register("MouseDown", UIElement.MouseDownEvent);
        public static readonly DependencyProperty MouseEnterProperty = Register("MouseEnter", UIElement.MouseEnterEvent);
        public static readonly DependencyProperty MouseLeftButtonDownProperty = Register("MouseLeftButtonDown", UIElement.MouseLeftButtonDownEvent);
        public static readonly DependencyProperty MouseLeftButtonUpProperty = Register("MouseLeftButtonUp", UIElement.MouseLeftButtonUpEvent);
        public static readonly DependencyProperty MouseMoveProperty = Register("MouseMove", UIElement.MouseMoveEvent);
        public static readonly DependencyProperty MouseRightButtonDownProperty = Register("MouseRightButtonDown", UIElement.MouseRightButtonDownEvent);
        public static readonly DependencyProperty MouseRightButtonUpProperty = Register("MouseRightButtonUp", UIElement.MouseRightButtonUpEvent);
        public static readonly DependencyProperty PreviewKeyDownProperty = Register("PreviewKeyDown", UIElement.PreviewKeyDownEvent);

        #endregion

        #region Accessors

        public static ICommand GetDragEnter(DependencyObject d) => (ICommand)d.GetValue(DragEnterProperty);
        public static void SetDragEnter(DependencyObject d, ICommand value) => d.SetValue(DragEnterProperty, value);
        public static ICommand GetDragLeave(DependencyObject d) => (ICommand)d.GetValue(DragLeaveProperty);
        public static void SetDragLeave(DependencyObject d, ICommand value) => d.SetValue(DragLeaveProperty, value);
        public static ICommand GetDrop(DependencyObject d) => (ICommand)d.GetValue(DropProperty);
        public static void SetDrop(DependencyObject d, ICommand value) => d.SetValue(DropProperty, value);
        public static ICommand GetGotFocus(DependencyObject d) => (ICommand)d.GetValue(GotFocusProperty);
        public static void SetGotFocus(DependencyObject d, ICommand value) => d.SetValue(GotFocusProperty, value);
        public static ICommand GetKeyDown(DependencyObject d) => (ICommand)d.GetValue(KeyDownProperty);
        public static void SetKeyDown(DependencyObject d, ICommand value) => d.SetValue(KeyDownProperty, value);
        public static ICommand GetLoaded(DependencyObject d) => (ICommand)d.GetValue(LoadedProperty);
        public static void SetLoaded(DependencyObject d, ICommand value) => d.SetValue(LoadedProperty, value);
        public static ICommand GetLostFocus(DependencyObject d) => (ICommand)d.GetValue(LostFocusProperty);
        public static void SetLostFocus(DependencyObject d, ICommand value) => d.SetValue(LostFocusProperty, value);
        public static ICommand GetMouseDown(DependencyObject d) => (ICommand)d.GetValue(MouseDownProperty);
        public static void SetMouseDown(DependencyObject d, ICommand value) => d.SetValue(MouseDownProperty, value);
        public static ICommand GetMouseEnter(DependencyObject d) => (ICommand)d.GetValue(MouseEnterProperty);
        public static void SetMouseEnter(DependencyObject d, ICommand value) => d.SetValue(MouseEnterProperty, value);
        public static ICommand GetMouseLeftButtonDown(DependencyObject d) => (ICommand)d.GetValue(MouseLeftButtonDownProperty);
        public static void SetMouseLeftButtonDown(DependencyObject d, ICommand value) => d.SetValue(MouseLeftButtonDownProperty, value);
        public static ICommand GetMouseLeftButtonUp(DependencyObject d) => (ICommand)d.GetValue(MouseLeftButtonUpProperty);
        public static void SetMouseLeftButtonUp(DependencyObject d, ICommand value) => d.SetValue(MouseLeftButtonUpProperty, value);
        public static ICommand GetMouseMove(DependencyObject d) => (ICommand)d.GetValue(MouseMoveProperty);
        public static void SetMouseMove(DependencyObject d, ICommand value) => d.SetValue(MouseMoveProperty, value);
        public static ICommand GetMouseRightButtonDown(DependencyObject d) => (ICommand)d.GetValue(MouseRightButtonDownProperty);
        public static void SetMouseRightButtonDown(DependencyObject d, ICommand value) => d.SetValue(MouseRightButtonDownProperty, value);
        public static ICommand GetMouseRightButtonUp(DependencyObject d) => (ICommand)d.GetValue(MouseRightButtonUpProperty);
        public static void SetMouseRightButtonUp(DependencyObject d, ICommand value) => d.SetValue(MouseRightButtonUpProperty, value);
        public static ICommand GetPreviewKeyDown(DependencyObject d) => (ICommand)d.GetValue(PreviewKeyDownProperty);
        public static void SetPreviewKeyDown(DependencyObject d, ICommand value) => d.SetValue(PreviewKeyDownProperty, value);

        #endregion

        #region Internal

        /// <summary>
        /// Registers the attached property; while it holds a command, the element's event runs the
        /// command with the event arguments if the command can execute with them.
        /// </summary>
        private static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            DependencyProperty property = null;

            // RoutedEventHandler is accepted for every routed event; the arguments keep their real
            // type (KeyEventArgs, DragEventArgs, ...).
            RoutedEventHandler handler = (sender, e) =>
            {
                if (sender is DependencyObject d && d.GetValue(property) is ICommand command && command.CanExecute(e))
                    command.Execute(e);
            };

            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
            {
                if (d is UIElement element)
                {
                    element.RemoveHandler(routedEvent, handler);
                    if (e.NewValue is not null)
                        element.AddHandler(routedEvent, handler);
                }
            }));

            return property;
        }

        #endregion
    }
}
