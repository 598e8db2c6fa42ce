using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZXing;

namespace ralroto.Models.Drawings
{
    /// <summary>
    /// Egy elhelyezendő rajz-kódjelölés definíciója: melyik SolidWorks custom property tartalma alapján,
    /// milyen symbology-ban, mekkora méretben es hova (melyik saroktól induló insertion point offset-tel)
    /// kerüljön a kódjelzés a profilban beállított sheeteken.
    /// </summary>
    internal sealed class DrawingCodeDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// The fields are set to non-null defaults so that bindings never see null. The defaults
        /// are a 25×25 mm QR code placed 10 mm from the bottom-right corner.
        /// </summary>
        private string _name = "";
        private string _propertyName = "";
        private BarcodeFormat _format = BarcodeFormat.QR_CODE;
        private double _widthMm = 25;
        private double _heightMm = 25;
        private bool _rotate90;
        private DrawingCodeCorner _corner = DrawingCodeCorner.BottomRight;
        private double _offsetXMm = 10;
        private double _offsetYMm = 10;
        /// <summary>
        /// Sheets starts at the enum's default value until it is set.
        /// </summary>
        private DrawingCodeSheets _sheets;

        /// <summary>Stabil azonosító.</summary>
        public Guid Id { get; set; }

        /// <summary>Felhasználó adta, tetszőleges azonosító (nincs egyediségi vagy nem-üres követelmény).</summary>
        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        /// <summary>A tartalmazó custom property neve.</summary>
        public string PropertyName
        {
            get { return _propertyName; }
            set { SetField(ref _propertyName, value); }
        }

        public BarcodeFormat Format
        {
            get { return _format; }
            set { SetField(ref _format, value); }
        }

        public double WidthMm
        {
            get { return _widthMm; }
            set { SetField(ref _widthMm, value); }
        }

        public double HeightMm
        {
            get { return _heightMm; }
            set { SetField(ref _heightMm, value); }
        }

        /// <summary>True esetén a kód képe 90°-kal elforgatva kerül a sheetre.</summary>
        public bool Rotate90
        {
            get { return _rotate90; }
            set { SetField(ref _rotate90, value); }
        }

        /// <summary>Melyik lap-saroktól indul az `OffsetXMm`/`OffsetYMm` insertion point.</summary>
        public DrawingCodeCorner Corner
        {
            get { return _corner; }
            set { SetField(ref _corner, value); }
        }

        /// <summary>Távolság a választott lap-szélektől.</summary>
        public double OffsetXMm
        {
            get { return _offsetXMm; }
            set { SetField(ref _offsetXMm, value); }
        }

        public double OffsetYMm
        {
            get { return _offsetYMm; }
            set { SetField(ref _offsetYMm, value); }
        }

        public DrawingCodeSheets Sheets
        {
            get { return _sheets; }
            set { SetField(ref _sheets, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equals returns early when the value is unchanged, so setting the same value raises
            // no PropertyChanged. This avoids needless binding refreshes.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // CallerMemberName fills in the calling property's name, so bindings get the right
            // name without string literals.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
