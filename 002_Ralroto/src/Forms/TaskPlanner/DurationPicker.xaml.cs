/*
 * Edits a duration as separate hours and minutes text boxes and converts between them and a total
 * minute count. Minutes parses both boxes on every read rather than storing a value, and
 * SetMinutes writes them back. The buttons and the arrow keys in each box all route through
 * SetSteppedMinutes, which clamps to the MinMinutes to MaxMinutes range. NumberBox_TextChanged
 * forwards text changes as ValueChanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    public partial class DurationPicker : UserControl, ILocalizableWindow
    {
        private static readonly Brush NormalBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#CBD5E1");
        private static readonly Brush InvalidBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#DC2626");
        /// <summary>
        /// The step GetNextStep uses for the minute arrows; it is also the lowest value the arrows
        /// and buttons can produce.
        /// </summary>
        public const int MinuteStep = 5;

        public int MinMinutes { get; set; } = 5;
        public int MaxMinutes { get; set; } = 480;

        public DurationPicker()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Null when both boxes are blank, when either holds anything but plain digits, or when the
        /// minutes part exceeds 59. A single blank box counts as 0, so hours "2" with empty minutes
        /// reads as 120. Typed values are not clamped to MinMinutes or MaxMinutes.
        /// </summary>
        public int? Minutes
        {
            get
            {
                string hoursText = HoursBox.Text.Trim();
                string minutesText = MinutesBox.Text.Trim();
                if (hoursText.Length == 0 && minutesText.Length == 0)
                {
                    return null;
                }

                int? hours = ParsePart(hoursText);
                int? minutes = ParsePart(minutesText);
                if (!hours.HasValue || !minutes.HasValue || minutes.Value > 59)
                {
                    return null;
                }

                return hours.Value * 60 + minutes.Value;
            }
        }

        public void SetMinutes(int minutes)
        {
            // Negative input becomes 0; 125 is written as "2" and "05".
            int clampedMinutes = Math.Max(0, minutes);
            HoursBox.Text = (clampedMinutes / 60).ToString(CultureInfo.InvariantCulture);
            MinutesBox.Text = (clampedMinutes % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the two frame borders change; the text in the boxes is left as it is.
        /// </summary>
        public void SetInvalid(bool isInvalid)
        {
            Brush brush = isInvalid ? InvalidBorderBrush : NormalBorderBrush;
            HoursFrame.BorderBrush = brush;
            MinutesFrame.BorderBrush = brush;
        }

        public void FocusHours()
        {
            HoursBox.Focus();
            HoursBox.SelectAll();
        }

        /// <summary>
        /// NumberStyles.None accepts digits only, so signs, separators and inner spaces fail, and
        /// so do values too large for int.
        /// </summary>
        private static int? ParsePart(string text)
        {
            if (text.Length == 0)
            {
                return 0;
            }

            int value;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }

            return value;
        }

        private void HoursUpButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank or unreadable entry counts as 0 for stepping.
            SetSteppedMinutes(Minutes.GetValueOrDefault() + 60);
        }

        private void HoursDownButton_Click(object sender, RoutedEventArgs e)
        {
            SetSteppedMinutes(Minutes.GetValueOrDefault() - 60);
        }

        private void MinutesUpButton_Click(object sender, RoutedEventArgs e)
        {
            SetSteppedMinutes(GetNextStep(Minutes.GetValueOrDefault(), 1));
        }

        private void MinutesDownButton_Click(object sender, RoutedEventArgs e)
        {
            SetSteppedMinutes(GetNextStep(Minutes.GetValueOrDefault(), -1));
        }

        private void HoursBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                HoursUpButton_Click(sender, e);
                // Handled is set so the arrow key does not also move the caret.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                HoursDownButton_Click(sender, e);
                e.Handled = true;
            }
        }

        private void MinutesBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                MinutesUpButton_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                MinutesDownButton_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up rounds down to a multiple of MinuteStep and adds one step; down rounds up and
        /// subtracts one. With MinuteStep 5, 17 goes to 20 or 15, and 20 goes to 25 or 15.
        /// </summary>
        public static int GetNextStep(int minutes, int direction)
        {
            return direction > 0
                ? (minutes / MinuteStep + 1) * MinuteStep
                : ((minutes + MinuteStep - 1) / MinuteStep - 1) * MinuteStep;
        }

        private void SetSteppedMinutes(int minutes)
        {
            // The floor is never below MinuteStep, so a down step from 0:05 gives 0 and is clamped
            // back to 5. With the defaults, hours down from 0:30 gives -30, which is clamped to 5.
            // If MinMinutes exceeds MaxMinutes, MaxMinutes wins.
            int minimum = Math.Max(MinMinutes, MinuteStep);
            SetMinutes(Math.Min(MaxMinutes, Math.Max(minimum, minutes)));
        }

        private void NumberBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires without checking validity, so a handler reading Minutes may get null while an
            // entry is half typed.
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        public void ApplyLocalization()
        {
            HoursUnitText.Text = TaskPlannerText.Get("Duration.HoursUnit", "h");
            MinutesUnitText.Text = TaskPlannerText.Get("Duration.MinutesUnit", "min");
            // The hours tooltip uses MaxMinutes as it is when this runs. The constructor call sees
            // the default 480 and shows 8, so a later MaxMinutes change appears only after
            // ApplyLocalization runs again.
            HoursBox.ToolTip = TaskPlannerText.Format("Duration.HoursToolTip", "Hours, up to {0}", MaxMinutes / 60);
            MinutesBox.ToolTip = TaskPlannerText.Get("Duration.MinutesToolTip", "Minutes; the arrows change them by 5");
            AutomationProperties.SetName(HoursBox, TaskPlannerText.Get("Duration.HoursName", "Duration, hours"));
            AutomationProperties.SetName(MinutesBox, TaskPlannerText.Get("Duration.MinutesName", "Duration, minutes"));
            AutomationProperties.SetName(HoursUpButton, TaskPlannerText.Get("Duration.MoreHoursName", "One hour more"));
            AutomationProperties.SetName(HoursDownButton, TaskPlannerText.Get("Duration.FewerHoursName", "One hour less"));
            AutomationProperties.SetName(MinutesUpButton, TaskPlannerText.Get("Duration.MoreMinutesName", "Five minutes more"));
            AutomationProperties.SetName(MinutesDownButton, TaskPlannerText.Get("Duration.FewerMinutesName", "Five minutes less"));
        }
    }
}
