/*
 * Stamps a model with a RALROTO id, created only when none is stored, and with the id of its
 * standard as a document-level text property. GetStandardId reads that property back and returns 0
 * whenever it is absent, unparsable, not positive, or the COM read fails. Write failures are only
 * traced, so callers are never told that a write was skipped.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks;
using ralroto.Models.StandardProducts;
using ralroto.Services.ComponentNumbers;
using ralroto.Services.SolidWorks.FileProperties;

namespace ralroto.Services.StandardProducts
{
    internal sealed class StandardPartIdentityService
    {
        /// <summary>
        /// Pins the ID in a blank configurationless document model.
        /// </summary>
        private const string DocumentConfiguration = "";
        /// <summary>
        /// Holds the RALROTO id read and write helpers.
        /// </summary>
        private readonly RalrotoIdPropertyService ralrotoIdService = new RalrotoIdPropertyService();
        /// <summary>
        /// SetProperties returns one change per item, each of which can report a failure.
        /// </summary>
        private readonly FilePropertyWriter writer = new FilePropertyWriter();

        /// <summary>
        /// Writes a persistent RALROTO id to standard part properties.
        /// </summary>
        public void SetIdentity(ModelDoc2 model, StandardProductStandard standard)
        {
            if (model == null) return;
            // An existing id is kept, and a new one is created only when the read value is empty.
            if (ralrotoIdService.Read(model).Length == 0) ralrotoIdService.Write(model, RalrotoIdPropertyService.CreateRalrotoId());
            // A null standard or one with Id 0 or below leaves any stored standard id unchanged.
            if (standard != null && standard.Id > 0) SetStandardId(model, standard.Id);
        }

        /// <summary>
        /// Saves the standard object id for rename updates.
        /// </summary>
        private void SetStandardId(ModelDoc2 model, int standardId)
        {
            try {
                // Only the first failed change is logged; with a single item, that is the only
                // one.
                FilePropertyChange failed = writer.SetProperties(model, DocumentConfiguration,
                    new[] { CreateStandardIdItem(standardId) }).Find(change => change.IsFailed);
                if (failed != null) Trace.TraceWarning("[STDIDENTITY-001] The standard " +
                    "ID was not written: " + failed.Message);
            }
            catch (System.Runtime.InteropServices.COMException exception) {
                Trace.TraceWarning("[STDIDENTITY-002] The standard ID was not written: " +
                    exception.Message);
            }
        }

        /// <summary>
        /// Creates the text item for the hidden standard id.
        /// </summary>
        private static FilePropertyItem CreateStandardIdItem(int standardId)
        {
            // Written in invariant culture, so 42 is always stored as "42".
            return new FilePropertyItem {
                Name = "ralroto_standard_id",
                Value = standardId.ToString(CultureInfo.InvariantCulture),
                HasValue = true,
                Type = "text"
            };
        }

        /// <summary>
        /// Reads the saved standard object id.
        /// </summary>
        public int GetStandardId(ModelDoc2 model)
        {
            if (model == null) return 0;
            try {
                CustomPropertyManager manager = FilePropertyReader.GetManager(model, DocumentConfiguration);
                if (!FilePropertyReader.HasProperty(manager, "ralroto_standard_id")) return 0;
                int standardId;
                // Whitespace is trimmed before parsing, so " 17 " gives 17, while "abc" or "-3"
                // gives 0.
                return int.TryParse(FilePropertyReader.GetRawValue(manager, "ralroto_standard_id").Trim(),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out standardId) &&
                    standardId > 0 ? standardId : 0;
            }
            catch (COMException exception) {
                Trace.TraceWarning("[STDIDENTITY-003] The standard ID was not read: " + exception.Message);
                return 0;
            }
        }
    }
}
