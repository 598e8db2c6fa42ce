/*
 * Keeps a decimal value and the text of a WPF text box in step in both directions. OnTextChanged
 * takes typed text, parses it, checks the range and rounds it before storing it. Values set in
 * code go through SetText, which formats the text under the isSettingText guard so that
 * OnTextChanged does not parse it back. SetValid colours the box and SetValue stores the value;
 * each raises its event only when its state changes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Text box for a decimal number in a range. The arrow keys step the value; text that is not a
    /// number in the range is marked red and keeps the last valid value.
    /// </summary>
    public class DecimalInput : TextBox
    {
        /// <summary>
        /// minimum starts at 0, so until Configure runs a typed negative number is invalid.
        /// </summary>
        private decimal minimum;
        private decimal maximum = decimal.MaxValue;
        private decimal step = 1m;
        private int decimals = 2;
        private decimal value;
        private bool isValid = true;
        private bool isSettingText;

        public event EventHandler ValueChanged;
        public event EventHandler ValidStateChanged;

        public DecimalInput()
        {
            MinWidth = 80;
        }

        public bool IsValid => isValid;

        public bool IsEmpty => string.IsNullOrWhiteSpace(Text);

        public decimal Value
        {
            get { return value; }
            // Math.Round rounds halves to even, so with 2 decimals 1.235 becomes 1.24 and 1.225
            // becomes 1.22. Unlike typed text, a value set here is stored even when out of range
            // and is only marked invalid.
            set { SetText(Math.Round(value, decimals)); }
        }

        public void Configure(decimal minimum, decimal maximum, decimal step, int decimals, decimal value)
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.step = step;
            this.decimals = decimals;
            // Set after the fields, so rounding and the range check use the new decimals and
            // limits.
            Value = value;
        }

        /// <summary>
        /// Accepts the current culture's decimal separator and the point; group separators are
        /// refused, so "1.5" is never read as 15.
        /// </summary>
        internal static bool TryParse(string text, out decimal result)
        {
            // NumberStyles.Float also allows surrounding spaces, a leading sign and an exponent,
            // so "1e2" reads as 100.
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out result)
                || decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (isSettingText)
                return;

            decimal parsed;
            // Empty or unparsable text, or a number out of range, leaves value as it was and only
            // marks the box.
            bool valid = TryParse(Text, out parsed) && parsed >= minimum && parsed <= maximum;
            SetValid(valid);
            if (valid)
                SetValue(Math.Round(parsed, decimals));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key != Key.Up && e.Key != Key.Down)
                return;

            // Steps from the stored value, not from the text, and then clamps: with range 0 to 10
            // and step 0.5, Up on 9.8 gives 10. Handled keeps the text box from handling the key
            // itself.
            decimal next = value + (e.Key == Key.Up ? step : -step);
            Value = Math.Min(maximum, Math.Max(minimum, next));
            e.Handled = true;
        }

        private void SetText(decimal newValue)
        {
            isSettingText = true;
            try
            {
                // Trailing zeros are dropped: with 2 decimals the format is "0.##" and 2.50 shows
                // as "2.5".
                Text = newValue.ToString("0." + new string('#', Math.Max(decimals, 1)), CultureInfo.CurrentCulture);
            }
            finally
            {
                isSettingText = false;
            }
            SetValid(newValue >= minimum && newValue <= maximum);
            SetValue(newValue);
        }

        private void SetValue(decimal newValue)
        {
            if (newValue == value)
                return;
            value = newValue;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetValid(bool valid)
        {
            if (valid)
            {
                ClearValue(BackgroundProperty);
                ClearValue(BorderBrushProperty);
            }
            else
            {
                Background = InputStateBrushes.ErrorBackground;
                BorderBrush = InputStateBrushes.ErrorAccent;
            }

            if (valid == isValid)
                return;
            isValid = valid;
            ValidStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
