/*
 * User control that exposes a bubbling routed Close event and raises it when its close button is
 * clicked, so an ancestor element can react.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrepareLesson.Widgets
{
    /// <summary>
    /// WaitLayoutUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class WaitLayoutUserControl : UserControl
    {
        public WaitLayoutUserControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A bubbling event travels up the element tree, so any ancestor can handle Close with
        /// AddHandler, not only code holding this control.
        /// </summary>
        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitLayoutUserControl));
        public event RoutedEventHandler Close
        {
            add { this.AddHandler(CloseEvent, value); }
            remove { this.RemoveHandler(CloseEvent, value); }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Source is left unset; RaiseEvent fills it in with this control.
            RoutedEventArgs newEvent = new RoutedEventArgs();
            newEvent.RoutedEvent = WaitLayoutUserControl.CloseEvent;
            this.RaiseEvent(newEvent);
        }
    }
}
