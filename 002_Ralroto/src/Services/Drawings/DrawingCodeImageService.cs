/*
 * Renders a text value as a QR or barcode bitmap for a code placed on a drawing, and can save an
 * example of it as a PNG. Create first checks the layout through DrawingCodeLayoutService.Validate
 * and then checks the value against the chosen format's rules. Only then does it encode and
 * render. The size, margin and hint settings come from CreateOptions. Formats is the single list
 * of supported formats and their display names, which both services and the error messages read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix.Encoder;
using ZXing.PDF417.Internal;
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class DrawingCodeImageService
    {
        /// <summary>
        /// Maps each supported format to the name shown in messages; a format missing here fails
        /// IsSupported and is rejected by layout validation.
        /// </summary>
        public static IReadOnlyDictionary<BarcodeFormat, string> Formats { get; } = new Dictionary<BarcodeFormat, string>
        {
            { BarcodeFormat.QR_CODE, "QR Code" }, { BarcodeFormat.DATA_MATRIX, "Data Matrix" }, { BarcodeFormat.AZTEC, "Aztec" },
            { BarcodeFormat.PDF_417, "PDF417" }, { BarcodeFormat.CODE_128, "Code 128" }, { BarcodeFormat.CODE_39, "Code 39" },
            { BarcodeFormat.EAN_13, "EAN-13" }, { BarcodeFormat.EAN_8, "EAN-8" }, { BarcodeFormat.UPC_A, "UPC-A" }, { BarcodeFormat.ITF, "ITF" }
        };

        public static bool IsSupported(BarcodeFormat format) { return Formats.ContainsKey(format); }

        /// <summary>
        /// Formats drawn as square 2D symbols; they get a smaller margin, and layout validation
        /// requires their width and height to be equal.
        /// </summary>
        public static bool IsSquare(BarcodeFormat format)
        {
            return format == BarcodeFormat.QR_CODE || format == BarcodeFormat.DATA_MATRIX || format == BarcodeFormat.AZTEC;
        }

        public static DrawingCodeDefinition CreateExampleDefinition(BarcodeFormat format)
        {
            // Square formats get 25 × 25 mm, PDF417 gets 80 × 40 mm and the other linear codes 80
            // × 25 mm, so each example passes layout validation.
            return new DrawingCodeDefinition { Id = Guid.NewGuid(), Name = "Example", PropertyName = "Value", Format = format,
                WidthMm = IsSquare(format) ? 25 : 80, HeightMm = format == BarcodeFormat.PDF_417 ? 40 : 25 };
        }

        public static void SaveExampleAsPng(BarcodeFormat format, string value, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("[CODEIMG-013] Choose a file for the QR/barcode image.", "filePath");
            using (Bitmap bitmap = Create(CreateExampleDefinition(format), value)) bitmap.Save(filePath, ImageFormat.Png);
        }

        /// <summary>
        /// Errors come out as ArgumentException with a coded message, which is what TryCreate
        /// relies on. Layout and content checks run before the try, so their own messages reach the
        /// caller unchanged.
        /// </summary>
        public static Bitmap Create(DrawingCodeDefinition code, string value)
        {
            DrawingCodeLayoutService.Validate(code);
            ValidateContent(code.Format, value);
            try
            {
                EncodingOptions options = CreateOptions(code);
                // Encoding at 0 × 0 yields the symbol's minimum module matrix, so its size can be
                // compared with the target pixel area before rendering.
                BitMatrix matrix = new MultiFormatWriter().encode(value, code.Format, 0, 0, options.Hints);
                if (matrix.Width > options.Width || matrix.Height > options.Height)
                    throw new ArgumentException("[CODEIMG-001] The data does not fit at this size. Increase the code dimensions.");
                Bitmap bitmap = new BarcodeWriter { Format = code.Format, Options = options }.Write(value);
                // The rotation swaps the bitmap's width and height, matching the swapped size that
                // GetSizeMm reports.
                if (code.Rotate90) bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                return bitmap;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is WriterException || ex is InvalidOperationException)
            {
                throw new ArgumentException("[CODEIMG-002] Cannot encode this value as " + Formats[code.Format] + ". Check the allowed characters, length and check digit, or increase the code dimensions.");
            }
        }

        /// <summary>
        /// Only ArgumentException is turned into a false result with its message; any other
        /// exception still propagates.
        /// </summary>
        public static bool TryCreate(DrawingCodeDefinition code, string value, out Bitmap bitmap, out string error)
        {
            try { bitmap = Create(code, value); error = ""; return true; }
            catch (ArgumentException ex) { bitmap = null; error = ex.Message; return false; }
        }

        /// <summary>
        /// Pixel size is 12 per millimetre, capped at 4096: 25 mm gives 300 px and 80 mm gives 960
        /// px, while 1000 mm would be 12000 px and is held at 4096.
        /// </summary>
        private static EncodingOptions CreateOptions(DrawingCodeDefinition code)
        {
            EncodingOptions options = new EncodingOptions
            {
                Width = Math.Min(4096, (int)Math.Ceiling(code.WidthMm * 12.0)),
                Height = Math.Min(4096, (int)Math.Ceiling(code.HeightMm * 12.0)),
                PureBarcode = true,
                Margin = IsSquare(code.Format) ? 4 : 10
            };
            options.Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            // Byte compaction keeps the UTF-8 bytes of PDF417 content intact instead of packing
            // them as text or numbers.
            if (code.Format == BarcodeFormat.PDF_417) options.Hints[EncodeHintType.PDF417_COMPACTION] = Compaction.BYTE;
            if (code.Format == BarcodeFormat.DATA_MATRIX)
            {
                options.Hints[EncodeHintType.DATA_MATRIX_SHAPE] = SymbolShapeHint.FORCE_SQUARE;
                options.Hints[EncodeHintType.FORCE_C40] = true;
            }
            return options;
        }

        /// <summary>
        /// The cheap per-format character checks run before the strict UTF-8 pass, so the caller
        /// gets the most specific message available.
        /// </summary>
        private static void ValidateContent(BarcodeFormat format, string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("[CODEIMG-003] The source drawing property is empty or missing.");
            if (value.Length > 8000) throw new ArgumentException("[CODEIMG-004] The source value is too long. Use at most 8000 characters.");
            if (format == BarcodeFormat.CODE_128 && value.Any(character => character > 127))
                throw new ArgumentException("[CODEIMG-005] Code 128 supports ASCII characters only. Use QR Code for Unicode text.");
            if (format == BarcodeFormat.DATA_MATRIX && value.Any(char.IsSurrogate))
                throw new ArgumentException("[CODEIMG-011] Data Matrix does not support supplementary Unicode characters. Use QR Code or Aztec.");
            if (format == BarcodeFormat.CODE_39 && value.Any(character => "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%".IndexOf(character) < 0))
                throw new ArgumentException("[CODEIMG-006] Code 39 allows A-Z, digits, spaces and - . $ / + % only.");
            ValidateDigits(format, value);
            // The throwing encoder rejects unpaired surrogate characters, which would otherwise be
            // replaced silently during encoding.
            try { new UTF8Encoding(false, true).GetByteCount(value); }
            catch (EncoderFallbackException) { throw new ArgumentException("[CODEIMG-007] The source value contains invalid Unicode text."); }
        }

        private static void ValidateDigits(BarcodeFormat format, string value)
        {
            // Zero means the format has no fixed digit count; of those, only ITF continues to the
            // digit checks.
            int length = format == BarcodeFormat.EAN_13 ? 13 : format == BarcodeFormat.EAN_8 ? 8 : format == BarcodeFormat.UPC_A ? 12 : 0;
            if (length == 0 && format != BarcodeFormat.ITF) return;
            if (value.Any(character => character < '0' || character > '9')) throw new ArgumentException("[CODEIMG-008] " + Formats[format] + " requires digits only.");
            // Both the length without a check digit and the full length are accepted, and only a
            // full-length value has its check digit tested here.
            if (length > 0 && value.Length != length && value.Length != length - 1)
                throw new ArgumentException("[CODEIMG-009] " + Formats[format] + " requires " + (length - 1) + " digits, or " + length + " digits including a valid check digit.");
            if (format == BarcodeFormat.ITF && (value.Length % 2 != 0 || value.Length > 80)) throw new ArgumentException("[CODEIMG-010] ITF requires an even number of digits, up to 80.");
            if (length > 0 && value.Length == length) ValidateCheckDigit(value);
        }

        /// <summary>
        /// Applies the EAN/UPC weighting: going right to left from the digit before the check
        /// digit, weights alternate 3, 1, 3 and so on. For EAN-8 96385074 the sum is
        /// 7·3+0+5·3+8+3·3+6+9·3 = 86, and (10 − 6) % 10 = 4 matches the last digit.
        /// </summary>
        private static void ValidateCheckDigit(string value)
        {
            int sum = 0, weight = 3;
            for (int index = value.Length - 2; index >= 0; index--) { sum += (value[index] - '0') * weight; weight = 4 - weight; }
            if ((10 - sum % 10) % 10 != value[value.Length - 1] - '0')
                throw new ArgumentException("[CODEIMG-012] The check digit is invalid. Correct it or omit it to calculate it automatically.");
        }
    }
}
