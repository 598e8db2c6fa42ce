using System;
using System.ComponentModel;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// Progress of the main window's current job (step and range); the progress dialog shows it.
    /// </summary>
    internal sealed class OperationProgress : IDisposable
    {
        public int Maximum { get; private set; }
        public int Value { get; private set; }
        public bool IsRunning { get; private set; }

        public void Start(int maximum)
        {
            Maximum = Math.Max(1, maximum);
            Value = 0;
            IsRunning = true;
        }

        public void SetValue(int value)
        {
            Value = Math.Max(0, Math.Min(value, Maximum));
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>A status bar text the window binds to; code sets Text.</summary>
    internal sealed class StatusValue : INotifyPropertyChanged
    {
        private string text = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
