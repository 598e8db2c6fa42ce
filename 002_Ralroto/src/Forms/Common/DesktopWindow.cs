/*
 * Base class for the application's WPF dialogs. It sets shared fonts, colors and the icon,
 * registers default Button and TextBox styles, and localizes its texts from a resource set picked
 * from the subclass's namespace. Localization runs when the window loads and again on every
 * LanguageChanged event. The window subscribes to that event on Loaded and unsubscribes on Closed.
 * The window handle is also exposed through the WinForms IWin32Window interface, and Dispose
 * closes the window if it is still open.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ralroto.Services;
using ralroto.Services.Localization;
using WinFormsWindow = System.Windows.Forms.IWin32Window;
using WindowsApplication = System.Windows.Application;
using WindowsButton = System.Windows.Controls.Button;
using WindowsControl = System.Windows.Controls.Control;
using WindowsStyle = System.Windows.Style;
using WindowsTextBox = System.Windows.Controls.TextBox;

namespace ralroto.Forms.Common
{
    public class DesktopWindow : Window, ILocalizableWindow, IDisposable, WinFormsWindow
    {
        /// <summary>
        /// Created once in the constructor. GetType() there returns the runtime subclass, so each
        /// derived window gets its own resource set.
        /// </summary>
        private readonly ResourceTextProvider textProvider;

        /// <summary>
        /// The base constructor runs before the subclass's InitializeComponent, so the implicit
        /// styles added by SetControlStyles are already in Resources when the subclass's XAML
        /// controls are created.
        /// </summary>
        public DesktopWindow()
        {
            textProvider = new ResourceTextProvider(GetResourceBaseName());
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            FontSize = 13;
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(247, 249, 251));
            Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(23, 32, 51));
            UseLayoutRounding = true;
            Icon = WpfImageSourceService.CreateApplicationIcon();
            SetControlStyles();
            Loaded += OnWindowLoaded;
            Closed += OnWindowClosed;
        }

        /// <summary>
        /// Set when the window closes. Dispose uses it to skip Close, and long-running work such as
        /// thumbnail loading checks it to stop early.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// EnsureHandle creates the Win32 handle if the window has not been shown yet, so a valid
        /// handle is returned even before Show.
        /// </summary>
        IntPtr WinFormsWindow.Handle => new WindowInteropHelper(this).EnsureHandle();

        public virtual void Dispose()
        {
            if (!IsClosed)
            {
                Close();
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            ApplyLocalization();
            // Subscribing here pairs with unsubscribing in OnWindowClosed. Without the pair, the
            // static LocalizationService would keep closed windows reachable through its event.
            LocalizationService.Current.LanguageChanged += OnLanguageChanged;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            IsClosed = true;
            LocalizationService.Current.LanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread. In that case the update is queued with
            // BeginInvoke, and it is dropped once the dispatcher has begun shutting down.
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
            }
            else if (!Dispatcher.HasShutdownStarted)
            {
                Dispatcher.BeginInvoke(new Action(ApplyLocalization));
            }
        }

        public virtual void ApplyLocalization()
        {
            // The current Title is passed as the fallback for the "$this.Text" key.
            Title = GetText("$this.Text", Title);
            WindowTextLocalizer.Apply(this, GetText);
        }

        protected string GetText(string key, string fallback)
        {
            // Keys are prefixed with the runtime class name. For example, in class Foo,
            // GetText("OkButton.Text", ...) looks up "Foo.OkButton.Text".
            return GetWindowText(GetType().Name, key, fallback);
        }

        protected string GetWindowText(string windowName, string key, string fallback)
        {
            return textProvider.GetString(windowName + "." + key, fallback);
        }

        private string GetResourceBaseName()
        {
            string namespaceName = GetType().Namespace ?? string.Empty;
            // When the namespace has no dot, LastIndexOf returns -1 and Substring(0) yields the
            // whole namespace. Otherwise the last segment is taken, e.g. "ralroto.Forms.Pdf" gives
            // "Pdf".
            string area = namespaceName.Substring(namespaceName.LastIndexOf('.') + 1);
            return area == "TaskPlanner"
                ? "ralroto.Resources.Localization.TaskPlanner"
                : "ralroto.Resources.Localization.Desktop" + GetResourceArea();
        }

        private string GetResourceArea()
        {
            string namespaceName = GetType().Namespace ?? string.Empty;
            string area = namespaceName.Substring(namespaceName.LastIndexOf('.') + 1);
            // Only the Settings, Materials and Drawings namespaces get their own Desktop resource
            // set; any other namespace maps to "Dialogs". For example, a window in
            // ralroto.Forms.Pdf reads "ralroto.Resources.Localization.DesktopDialogs".
            return area == "Settings" || area == "Materials" || area == "Drawings" ? area : "Dialogs";
        }

        private void SetControlStyles()
        {
            SetButtonStyles();
            WindowsStyle textBoxStyle = new WindowsStyle(typeof(WindowsTextBox));
            textBoxStyle.Setters.Add(new System.Windows.Setter(WindowsControl.PaddingProperty, new Thickness(5)));
            textBoxStyle.Setters.Add(new System.Windows.Setter(FrameworkElement.MinHeightProperty, 28.0));
            // Keying the style by type makes it implicit, so every TextBox in this window without
            // an explicit Style picks it up.
            Resources[typeof(WindowsTextBox)] = textBoxStyle;
        }

        private void SetButtonStyles()
        {
            WindowsStyle buttonStyle = new WindowsStyle(typeof(WindowsButton));
            buttonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.PaddingProperty, new Thickness(14, 6, 14, 6)));
            buttonStyle.Setters.Add(new System.Windows.Setter(FrameworkElement.MinHeightProperty, 32.0));
            buttonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.BackgroundProperty, System.Windows.Media.Brushes.White));
            buttonStyle.Setters.Add(new System.Windows.Setter(
                WindowsControl.BorderBrushProperty,
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(203, 213, 225))));
            Resources[typeof(WindowsButton)] = buttonStyle;

            System.Windows.Media.SolidColorBrush accentBrush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(37, 99, 235));
            Resources["AccentBrush"] = accentBrush;
            // BasedOn buttonStyle means primary buttons keep its padding, minimum height and
            // border, and override only the colors. A button opts in by referencing the
            // "PrimaryButton" key.
            WindowsStyle primaryButtonStyle = new WindowsStyle(typeof(WindowsButton), buttonStyle);
            primaryButtonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.BackgroundProperty, accentBrush));
            primaryButtonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.ForegroundProperty, System.Windows.Media.Brushes.White));
            Resources["PrimaryButton"] = primaryButtonStyle;

            System.Windows.Media.SolidColorBrush dangerBrush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(220, 38, 38));
            Resources["DangerBrush"] = dangerBrush;
            // Also based on buttonStyle, but this one overrides the border brush as well. A button
            // opts in through the "DangerButton" key.
            WindowsStyle dangerButtonStyle = new WindowsStyle(typeof(WindowsButton), buttonStyle);
            dangerButtonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.BackgroundProperty, dangerBrush));
            dangerButtonStyle.Setters.Add(new System.Windows.Setter(WindowsControl.ForegroundProperty, System.Windows.Media.Brushes.White));
            dangerButtonStyle.Setters.Add(new System.Windows.Setter(
                WindowsControl.BorderBrushProperty,
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(185, 28, 28))));
            Resources["DangerButton"] = dangerButtonStyle;
        }
    }
}
