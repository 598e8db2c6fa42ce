using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// One row of the reference window: the grade's texts and picture, and the options that go
    /// into the symbols placed with it.
    /// </summary>
    internal sealed class SurfaceFinishGradeRow : INotifyPropertyChanged
    {
        private readonly SurfaceFinishTexts _texts;
        private readonly SurfaceFinishOptionChoices _choices;
        private bool _isPlacing;

        public SurfaceFinishGradeRow(
            SurfaceFinishGrade grade,
            SurfaceFinishTexts texts,
            ImageSource picture,
            SurfaceFinishOptionChoices choices)
        {
            Grade = grade;
            _texts = texts;
            _choices = choices;
            Picture = picture;
            RaText = "Ra " + grade.GetRaText();
            Methods = texts.GetMethods(grade);
            Applications = texts.GetApplications(grade);
            // Starts with the lay for code 0, the same code GetOptions writes when no lay is
            // selected.
            SelectedLay = choices.GetLay(0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SurfaceFinishGrade Grade { get; }

        public string RaText { get; }

        public string Methods { get; }

        public string Applications { get; }

        public ImageSource Picture { get; }

        /// <summary>
        /// Of the settable properties only IsPlacing raises PropertyChanged.
        /// </summary>
        public bool IsAllAround { get; set; }

        public SurfaceFinishLay SelectedLay { get; set; }

        public string ProductionMethod { get; set; } = string.Empty;

        public string MachiningAllowance { get; set; } = string.Empty;

        public IReadOnlyList<SurfaceFinishLay> LayChoices => _choices.Lays;

        public string[] ProductionMethodChoices => _choices.ProductionMethods;

        public string AllAroundText => _texts.AllAround;

        public string AllAroundHint => _texts.AllAroundHint;

        public string LayLabel => _texts.LayLabel;

        public string ProductionMethodLabel => _texts.ProductionMethodLabel;

        public string ProductionMethodHint => _texts.ProductionMethodHint;

        public string MachiningAllowanceLabel => _texts.MachiningAllowanceLabel;

        public string MachiningAllowanceHint => _texts.MachiningAllowanceHint;

        public string PlaceButtonText => _texts.PlaceButton;

        public bool IsPlacing
        {
            get => _isPlacing;
            set
            {
                // Setting the same value raises no event.
                if (_isPlacing == value) return;
                _isPlacing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPlacing)));
            }
        }

        /// <summary>
        /// An empty allowance is valid (the symbol keeps its own); otherwise it must be a number of
        /// zero or more, written with a point or the user's decimal separator.
        /// </summary>
        public bool IsMachiningAllowanceValid
        {
            get
            {
                // Null counts as empty, and surrounding spaces are ignored, as GetOptions trims
                // them too.
                string text = (MachiningAllowance ?? string.Empty).Trim();
                double value;
                // The invariant culture is tried first, so "1.5" is accepted everywhere, "1,5"
                // only where a comma is the decimal separator; a negative value such as "-0.2" is
                // rejected.
                return text.Length == 0
                    || ((double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                        || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                        && value >= 0);
            }
        }

        public void SetOptions(SurfaceFinishSymbolOptions options)
        {
            IsAllAround = options.IsAllAround;
            // What a code with no matching lay gives is up to GetLay.
            SelectedLay = _choices.GetLay(options.LayCode);
            ProductionMethod = options.ProductionMethod ?? string.Empty;
            MachiningAllowance = options.MachiningAllowance ?? string.Empty;
        }

        public SurfaceFinishSymbolOptions GetOptions()
        {
            // The allowance stays text as typed, only trimmed, so "1,5" is passed on as "1,5";
            // with no selected lay, LayCode is 0.
            return new SurfaceFinishSymbolOptions
            {
                IsAllAround = IsAllAround,
                LayCode = SelectedLay == null ? 0 : SelectedLay.Code,
                ProductionMethod = (ProductionMethod ?? string.Empty).Trim(),
                MachiningAllowance = (MachiningAllowance ?? string.Empty).Trim()
            };
        }
    }
}
