/*
 * Turns a click on the card's timer button into a bubbling TimerClick routed event raised from the
 * card itself, so one parent can handle timers for many cards; Item exposes the bound
 * TaskCardItem, or null when the DataContext is something else.
 */
using System.Windows.Controls;

namespace ralroto.Forms.TaskPlanner
{
    public partial class TaskCard : UserControl
    {
        public static readonly System.Windows.RoutedEvent TimerClickEvent = System.Windows.EventManager.RegisterRoutedEvent(nameof(TimerClick), System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(TaskCard));

        public event System.Windows.RoutedEventHandler TimerClick
        {
            add { AddHandler(TimerClickEvent, value); }
            remove { RemoveHandler(TimerClickEvent, value); }
        }

        public TaskCard()
        {
            InitializeComponent();
        }

        internal TaskCardItem Item => DataContext as TaskCardItem;

        private void TimerButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops the button's own Click here, so only TimerClick travels up.
            e.Handled = true;
            RaiseEvent(new System.Windows.RoutedEventArgs(TimerClickEvent, this));
        }
    }
}
