/*
 * A WPF button whose content is bound one-way to a single caption object that every instance
 * shares, so one call to SetCaption relabels all account buttons at once. Each click also raises
 * the bubbling AccountRequested routed event, so an ancestor element can handle the request
 * without holding a reference to the button.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ralroto.Forms.Common {
    public sealed class AccountCommandButton : Button {
        /// <summary>
        /// Static and never replaced, so the binding each constructor creates keeps tracking it;
        /// until SetCaption runs, every button shows "Sign in".
        /// </summary>
        private static readonly SharedCaption Caption = new SharedCaption();
        public static readonly RoutedEvent AccountRequestedEvent = EventManager.RegisterRoutedEvent(
            "AccountRequested",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(AccountCommandButton));
        public event RoutedEventHandler AccountRequested {
            add { AddHandler(AccountRequestedEvent, value); }
            remove { RemoveHandler(AccountRequestedEvent, value); }
        }
        /// <summary>
        /// A null caption is stored as an empty string. Setting the same text again raises no
        /// notification, because SharedCaption compares before it assigns.
        /// </summary>
        public static void SetCaption(string text) { Caption.Text = text ?? ""; }
        public AccountCommandButton() {
            SetBinding(ContentProperty, new Binding("Text") { Source = Caption, Mode = BindingMode.OneWay });
        }
        protected override void OnClick() {
            // The base click runs first, so Click handlers and any bound Command run before
            // AccountRequested is raised.
            base.OnClick();
            RaiseEvent(new RoutedEventArgs(AccountRequestedEvent, this));
        }

        private sealed class SharedCaption : INotifyPropertyChanged {
            private string text = "Sign in";
            public event PropertyChangedEventHandler PropertyChanged;
            public string Text {
                get { return text; }
                set {
                    if (text == value)
                        return;
                    text = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                }
            }
        }
    }
}
