/*
 * Measures SolidWorks parts and assemblies for a model record: sorted bounding-box dimensions in
 * millimeters, mass properties, center-of-mass coordinates, material name, appearance values and
 * sheet metal thickness. GetDimensions and GetCalculatedProperty go through GetModelValue, which
 * connects to a running SolidWorks, builds the file path and configuration from the record and
 * hands a reader delegate to ReadModelValue. That method reuses an already open document or opens
 * the file silently and read-only, and closes it afterwards only if it opened it itself.
 * ReadConfigurationValue switches to the requested configuration around the read and switches back
 * afterwards. Failures found by the checks are thrown as exceptions whose messages start with a
 * MODELDIM code.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Models;
using ralroto.Models.SolidWorks;
using ralroto.Resources;
using ralroto.Services.SolidWorks.Appearance;

namespace ralroto.Services.SolidWorks
{
    internal static class ModelDimensionsService
    {
        /// <summary>
        /// Two thicknesses closer than this, a tenth of a nanometer, count as equal, both when
        /// grouping body thicknesses and when comparing them with the part's declared default.
        /// </summary>
        private const double SheetMetalThicknessToleranceInMeters = 1e-10;
        /// <summary>
        /// Type name matched against GetTypeName2 to find a body's sheet metal feature.
        /// </summary>
        private const string SheetMetalFeatureType = "SheetMetal";
        /// <summary>
        /// Preference id passed to GetUserPreferenceInteger to read the length unit for
        /// center-of-mass coordinates; the returned code is then looked up in LengthUnitsInMeters.
        /// </summary>
        private const int MassPropertyLengthUnitPreference = 258;

        /// <summary>
        /// Meters per unit for each swLengthUnit_e code; a code missing here makes
        /// GetLengthUnitInMeters throw. Feet-inches maps to the inch factor, so a value in that
        /// unit comes out as a plain number of inches, e.g. 0.3048 m becomes 12.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, double> LengthUnitsInMeters =
            new System.Collections.Generic.Dictionary<int, double>
            {
                { (int)swLengthUnit_e.swMM, 1d / 1000d },
                { (int)swLengthUnit_e.swCM, 1d / 100d },
                { (int)swLengthUnit_e.swMETER, 1d },
                { (int)swLengthUnit_e.swINCHES, 0.0254d },
                { (int)swLengthUnit_e.swFEET, 0.3048d },
                { (int)swLengthUnit_e.swFEETINCHES, 0.0254d },
                { (int)swLengthUnit_e.swANGSTROM, 1e-10d },
                { (int)swLengthUnit_e.swNANOMETER, 1e-9d },
                { (int)swLengthUnit_e.swMICRON, 1e-6d },
                { (int)swLengthUnit_e.swMIL, 25.4e-6d },
                { (int)swLengthUnit_e.swUIN, 25.4e-9d }
            };

        /// <summary>
        /// Returns the three box extents in millimeters, smallest first, as computed by
        /// GetDocumentDimensions on the resolved document.
        /// </summary>
        internal static double[] GetDimensions(SWModelsData model)
        {
            return GetModelValue(model, GetDocumentDimensions);
        }

        /// <summary>
        /// Color and transparency rules are read through PartAppearanceService and refused for
        /// assemblies; every other rule goes to the document-level overload, which throws for rules
        /// it doesn't know.
        /// </summary>
        internal static string GetCalculatedProperty(SWModelsData model, string rule)
        {
            if (rule == "{calculated-color}")
                return GetPartAppearanceValue(model, PartAppearanceService.ReadColor,
                    "[MODELDIM-026] Assemblies have no part color: the color is set in each part.");
            if (rule == "{calculated-transparency}")
                return GetPartAppearanceValue(model, PartAppearanceService.ReadTransparency,
                    "[MODELDIM-027] Assemblies have no part transparency: the transparency is set in each part.");
            return GetModelValue(model, document => GetCalculatedProperty(document, rule));
        }

        private static string GetPartAppearanceValue(SWModelsData model,
            Func<SldWorks, ModelDoc2, string> read, string assemblyError)
        {
            // The assembly check comes before connecting, so an assembly is refused even when
            // SolidWorks isn't running; a null model falls through to GetModelValue's
            // ArgumentNullException.
            if (model?.IsAssembly() == true) throw new InvalidOperationException(assemblyError);
            return GetModelValue(model, read);
        }

        private static T GetModelValue<T>(SWModelsData model, Func<ModelDoc2, T> read)
        {
            // Adapts a reader that needs only the document to the form that also receives the
            // application.
            return GetModelValue(model, (application, document) => read(document));
        }

        private static T GetModelValue<T>(SWModelsData model, Func<SldWorks, ModelDoc2, T> read)
        {
            if (model == null) throw new ArgumentNullException("model");
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            if (!connection.IsSuccessful)
                throw new InvalidOperationException("[MODELDIM-001] Connect to one running SolidWorks instance to calculate dimensions.");

            // Null path parts are treated as empty strings so Combine never receives null.
            string path = System.IO.Path.Combine(model.path ?? "", model.file_name_first_load ?? "");
            // An empty configuration means the read uses whichever configuration is active; the
            // OutsideConfiguration marker and a null name both map to it.
            string configuration = model.name_config == Globalization.OutsideConfiguration
                ? "" : model.name_config ?? "";
            return ReadModelValue(connection.Application, path, configuration,
                document => read(connection.Application, document));
        }

        private static T ReadModelValue<T>(SldWorks application, string path,
            string configuration, Func<ModelDoc2, T> read)
        {
            // documentOpenedBySystem stays null for a document that was already open, so the
            // finally below closes only documents this method opened.
            ModelDoc2 document = GetOpenDocument(application, path), documentOpenedBySystem = null;
            if (document == null)
            {
                documentOpenedBySystem = OpenDocument(application, path, configuration);
                document = documentOpenedBySystem;
            }
            if (document == null) throw new InvalidOperationException("[MODELDIM-002] The model could not be opened for measurement.");
            // The close runs even when the read or the configuration switch throws, so a failed
            // measurement leaves no extra document open.
            try { return ReadConfigurationValue(document, configuration, read); }
            finally { if (documentOpenedBySystem != null) application.CloseDoc(document.GetTitle()); }
        }

        // Returns null for a path that is not open yet; throws when another
        // open model merely shares the file name.
        private static ModelDoc2 GetOpenDocument(SldWorks application, string path)
        {
            var document = application.GetOpenDocumentByName(path) as ModelDoc2;
            // Falling back to the bare file name finds a same-named model opened from another
            // folder, which the path check below then refuses instead of measuring the wrong file.
            if (document == null)
                document = application.GetOpenDocumentByName(System.IO.Path.GetFileName(path)) as ModelDoc2;
            if (document != null && !string.Equals(document.GetPathName(), path, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("[MODELDIM-010] Close the other open model with the same file name before measuring.");
            return document;
        }

        private static ModelDoc2 OpenDocument(SldWorks application, string path, string configuration)
        {
            // Only an existing .SLDPRT or .SLDASM file is opened; the extension test ignores case,
            // so .sldprt passes too.
            if (!System.IO.File.Exists(path))
                throw new System.IO.IOException("[MODELDIM-003] The model file does not exist.");
            string extension = System.IO.Path.GetExtension(path);
            int type;
            if (extension.Equals(".SLDPRT", StringComparison.OrdinalIgnoreCase)) type = (int)swDocumentTypes_e.swDocPART;
            else if (extension.Equals(".SLDASM", StringComparison.OrdinalIgnoreCase)) type = (int)swDocumentTypes_e.swDocASSEMBLY;
            else throw new InvalidOperationException("[MODELDIM-004] Only parts and assemblies have model dimensions.");

            int error = 0, warning = 0;
            // Opened silently and read-only in the requested configuration; only the error code is
            // checked afterwards, so warnings don't stop the read.
            ModelDoc2 document = application.OpenDoc6(path, type,
                (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly),
                configuration, ref error, ref warning);
            // A document returned together with an error is closed before throwing; a null
            // document is returned to ReadModelValue, which reports MODELDIM-002.
            if (document != null && error != 0)
            {
                application.CloseDoc(document.GetTitle());
                throw new InvalidOperationException("[MODELDIM-005] SolidWorks reported a model load error: " + error + ".");
            }
            return document;
        }

        private static T ReadConfigurationValue<T>(ModelDoc2 document, string configuration,
            Func<ModelDoc2, T> read)
        {
            string original = document.ConfigurationManager.ActiveConfiguration.Name;
            // No switch happens for an empty request or when the requested configuration is
            // already active, and in that case nothing is restored either.
            bool shouldChange = configuration.Length > 0 && configuration != original;
            try
            {
                if (shouldChange && !document.ShowConfiguration2(configuration))
                    throw new InvalidOperationException("[MODELDIM-006] The requested configuration could not be activated.");
                return read(document);
            }
            finally
            {
                // Restoring also runs after a failed switch or read; a failed restore throws from
                // finally, which replaces the read's result or exception with MODELDIM-008.
                if (shouldChange && !document.ShowConfiguration2(original))
                    throw new InvalidOperationException("[MODELDIM-008] The original model configuration could not be restored.");
            }
        }

        /// <summary>
        /// Expects six values, one corner's X, Y, Z followed by the opposite corner's, in meters as
        /// SolidWorks reports them. Each extent is |a - b| times 1000, rounded to 0.01 mm, then
        /// sorted ascending, so axis order is lost: {0, 0, 0, 0.1, 0.025, 0.3} gives [25, 100,
        /// 300].
        /// </summary>
        internal static double[] GetDimensionsFromBox(double[] boundingBox)
        {
            if (boundingBox == null || boundingBox.Length != 6 || boundingBox.Any(value => double.IsNaN(value) || double.IsInfinity(value)))
                throw new InvalidOperationException("[MODELDIM-009] SolidWorks returned invalid model dimensions.");
            double[] dimensions = Enumerable.Range(0, 3)
                .Select(index => Math.Round(Math.Abs(boundingBox[index] - boundingBox[index + 3]) * 1000d, 2))
                .ToArray();
            Array.Sort(dimensions);
            return dimensions;
        }

        private static double[] GetDocumentDimensions(ModelDoc2 document)
        {
            // Parts are measured with GetPartBox and assemblies with GetBox; any other document
            // type throws.
            PartDoc part = document as PartDoc;
            if (part != null) return GetDimensionsFromBox(part.GetPartBox(true) as double[]);
            AssemblyDoc assembly = document as AssemblyDoc;
            if (assembly != null) return GetDimensionsFromBox(assembly.GetBox(0) as double[]);
            throw new InvalidOperationException("[MODELDIM-007] Only parts and assemblies can be measured.");
        }

        private static string GetCalculatedProperty(ModelDoc2 document, string rule)
        {
            // Material and sheet metal rules are answered without mass properties; all remaining
            // rules create a MassProperty object, released in finally whether the read succeeds or
            // throws.
            if (rule == "{calculated-material}") return GetMaterialName(document);
            if (rule == "{calculated-sheet-thickness}")
                return FormatMeasurement(GetSheetMetalThickness(document));
            if (rule == "{confirmed-linked-sheet-thickness}")
                return FormatMeasurement(GetConfirmedSheetMetalLinkThickness(document));
            MassProperty properties = document.Extension.CreateMassProperty();
            if (properties == null) throw new InvalidOperationException("[MODELDIM-011] Mass properties are unavailable.");
            try
            {
                // A non-negative result is used as the axis index 0, 1 or 2 of a center-of-mass
                // rule; a negative one sends the rule to GetMassPropertyValue.
                int centerAxis = MainTableAutomaticFillService.GetCenterOfMassAxis(rule);
                return FormatMeasurement(centerAxis >= 0
                    ? GetCenterOfMassCoordinate(document, properties, centerAxis)
                    : GetMassPropertyValue(properties, rule));
            }
            finally { Marshal.ReleaseComObject(properties); }
        }

        // Formats a measurement in the current culture with up to twelve
        // significant digits.
        private static string FormatMeasurement(double value)
        {
            // For example, 1/3 formats as 0.333333333333, and in a culture with a decimal comma
            // 2.5 formats as 2,5.
            return value.ToString("G12", System.Globalization.CultureInfo.CurrentCulture);
        }

        private static double GetMassPropertyValue(MassProperty properties, string rule)
        {
            // With UseSystemUnits off the values come in the document's units rather than SI
            // units, and density is mass over volume in those same units.
            properties.UseSystemUnits = false;
            double value;
            switch (rule)
            {
                case "{calculated-mass}": value = properties.Mass; break;
                case "{calculated-density}": value = GetDensity(properties.Mass, properties.Volume); break;
                case "{calculated-volume}": value = properties.Volume; break;
                case "{calculated-surface-area}": value = properties.SurfaceArea; break;
                default: throw new InvalidOperationException("[MODELDIM-012] Unknown calculated property.");
            }
            // Zero passes this check; negative, NaN or infinite values throw.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0d)
                throw new InvalidOperationException("[MODELDIM-013] SolidWorks returned an invalid measurement.");
            return value;
        }

        internal static double GetDensity(double mass, double volume)
        {
            // Zero or negative input throws instead of dividing: mass 7.85 and volume 1 give 7.85,
            // but volume 0 throws MODELDIM-016.
            if (volume <= 0d || mass <= 0d)
                throw new InvalidOperationException("[MODELDIM-016] The model has no solid volume or mass, so its density cannot be calculated.");
            return mass / volume;
        }

        private static string GetMaterialName(ModelDoc2 document)
        {
            PartDoc part = document as PartDoc;
            if (!(document is PartDoc)) throw new InvalidOperationException("[MODELDIM-014] Assemblies have no material of their own.");
            string database;
            // The active configuration here is the one ReadConfigurationValue selected, so the
            // material is the one assigned to the requested configuration; the database name is
            // not used.
            string material = part.GetMaterialPropertyName2(document.ConfigurationManager.ActiveConfiguration.Name, out database);
            if (string.IsNullOrEmpty(material)) throw new InvalidOperationException("[MODELDIM-015] No material is assigned to this configuration.");
            return material;
        }

        private static double GetCenterOfMassCoordinate(ModelDoc2 document, MassProperty properties, int axis)
        {
            // System units give the center in meters; the coordinate is then divided by the
            // meters-per-unit of the document's mass-properties length unit.
            properties.UseSystemUnits = true;
            int lengthUnitCode = document.Extension.GetUserPreferenceInteger(
                MassPropertyLengthUnitPreference,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified);
            return GetCenterOfMassCoordinate(properties.Mass, properties.CenterOfMass as double[],
                axis, GetMassPropertyLengthUnitInMeters(lengthUnitCode));
        }

        internal static double GetCenterOfMassCoordinate(double mass,
            double[] centerInMeters, int axis, double unitInMeters)
        {
            // Mass must be positive; NaN or zero throws before the center is looked at.
            if (double.IsNaN(mass) || mass <= 0d)
                throw new InvalidOperationException("[MODELDIM-017] The model has no mass, so its center of mass cannot be calculated.");
            // Only the requested component is checked, so a NaN in another one doesn't stop the
            // read. Example: center {0.012, 0.5, 0}, axis 0 and a millimeter unit of 0.001 give
            // 12.
            if (centerInMeters == null || centerInMeters.Length < 3 || axis < 0 || axis > 2
                || double.IsNaN(centerInMeters[axis]) || double.IsInfinity(centerInMeters[axis]))
                throw new InvalidOperationException("[MODELDIM-018] SolidWorks returned an invalid center of mass.");
            return ConvertFromMeters(centerInMeters[axis], unitInMeters);
        }

        private static double GetSheetMetalThickness(ModelDoc2 document)
        {
            PartDoc part = GetSheetMetalPart(document);
            // The result is in the document's linear unit: bodies of 0.002 m with millimeters as
            // the unit give 2.
            return GetCommonSheetMetalThickness(GetSheetMetalBodyThicknesses(part),
                GetLinearUnitInMeters(document));
        }

        // Confirms the measured thickness equals the one the part's own sheet
        // metal features declare, and returns the reading unchanged if it does.
        private static double GetConfirmedSheetMetalLinkThickness(ModelDoc2 document)
        {
            try
            {
                PartDoc part = GetSheetMetalPart(document);
                return GetLinkedSheetMetalThickness(GetSheetMetalBodyThicknesses(part),
                    GetDefaultSheetMetalThickness(document), GetLinearUnitInMeters(document));
            }
            catch (InvalidOperationException error)
            {
                // Only InvalidOperationException becomes a refusal, keeping its message; COM and
                // other exceptions pass through unchanged.
                throw new AutomaticFillRefusalException(error.Message);
            }
        }

        private static PartDoc GetSheetMetalPart(ModelDoc2 document)
        {
            return document as PartDoc ?? throw new InvalidOperationException("[MODELDIM-020] Only parts have a sheet metal thickness.");
        }

        private static double GetLinearUnitInMeters(ModelDoc2 document)
        {
            // Reads the document's linear unit code and turns it into meters per unit; an unknown
            // code throws MODELDIM-025.
            int lengthUnitCode = document.Extension.GetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsLinear,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified);
            return GetDocumentLengthUnitInMeters(lengthUnitCode);
        }

        // Thickness declared by the first sheet metal feature in the feature
        // tree, or NaN when the part declares none.
        private static double GetDefaultSheetMetalThickness(ModelDoc2 document)
        {
            var folder = document.FeatureManager.GetSheetMetalFolder() as SheetMetalFolder;
            var feature = folder?.GetFeature();
            var data = feature?.GetDefinition() as SheetMetalFeatureData;
            // Any missing step, whether folder, feature or definition, gives NaN, which
            // GetLinkedSheetMetalThickness refuses with MODELDIM-028.
            return data?.Thickness ?? double.NaN;
        }

        // The confirmed link of the displayed thickness: every body of the
        // active configuration has the thickness the part declares by default.
        internal static double GetLinkedSheetMetalThickness(
            System.Collections.Generic.IList<double> bodyThicknessesInMeters,
            double defaultThicknessInMeters, double unitInMeters)
        {
            // The body checks run first, so missing, invalid or mixed body thicknesses fail with
            // their own codes before the default is looked at.
            double bodyThickness = GetCommonSheetMetalThickness(bodyThicknessesInMeters, unitInMeters);
            if (double.IsNaN(defaultThicknessInMeters) || double.IsInfinity(defaultThicknessInMeters)
                || defaultThicknessInMeters <= 0d)
                throw new InvalidOperationException("[MODELDIM-028] The default sheet metal thickness of the part is unavailable, so its link cannot be confirmed.");
            // Compared in meters against the raw body values: a default of 0.0015 with bodies of
            // 0.002 and millimeters throws, reporting 1.5 against 2.
            if (bodyThicknessesInMeters.Any(value =>
                Math.Abs(value - defaultThicknessInMeters) > SheetMetalThicknessToleranceInMeters))
                throw new InvalidOperationException("[MODELDIM-029] The default sheet metal thickness of the part is " + FormatMeasurement(
                        ConvertFromMeters(defaultThicknessInMeters, unitInMeters)) + ", but the sheet metal bodies in this configuration are "
                    + FormatMeasurement(bodyThickness) + " thick.");
            // Returns the body thickness already converted to the document unit, not the default.
            return bodyThickness;
        }

        private static System.Collections.Generic.List<double> GetSheetMetalBodyThicknesses(PartDoc part)
        {
            var thicknesses = new System.Collections.Generic.List<double>();
            // A null result from GetBodies2 is treated as no bodies, which
            // GetCommonSheetMetalThickness then refuses; only solid bodies flagged as sheet metal
            // are measured.
            foreach (Body2 body in part.GetBodies2((int)swBodyType_e.swSolidBody, false) as object[] ?? new object[0])
                if (body.IsSheetMetal()) thicknesses.Add(GetBodyThickness(body));
            return thicknesses;
        }

        // Thickness stored in the sheet metal feature of a body, in meters.
        private static double GetBodyThickness(Body2 body)
        {
            object[] features = body.GetFeatures() as object[];
            // Only the first feature of type SheetMetal on the body is used.
            Feature feature = features?.OfType<Feature>().FirstOrDefault(item => item.GetTypeName2() == SheetMetalFeatureType);
            var data = feature?.GetDefinition() as SheetMetalFeatureData;
            if (data == null) throw new InvalidOperationException("[MODELDIM-021] The sheet metal parameters of a body are unavailable, for example in a derived part.");
            return data.Thickness;
        }

        internal static double GetCommonSheetMetalThickness(
            System.Collections.Generic.IList<double> thicknessesInMeters, double unitInMeters)
        {
            // Checks run in order: no bodies, then any non-positive or non-finite value, then more
            // than one distinct thickness.
            if (thicknessesInMeters == null || thicknessesInMeters.Count == 0)
                throw new InvalidOperationException("[MODELDIM-022] The part has no sheet metal bodies in this configuration, so it has no sheet metal thickness.");
            if (thicknessesInMeters.Any(value => double.IsNaN(value) || double.IsInfinity(value) || value <= 0d))
                throw new InvalidOperationException("[MODELDIM-023] SolidWorks returned an invalid sheet metal thickness. Rebuild the part and fix its sheet metal features.");
            var distinct = GetDistinctThicknesses(thicknessesInMeters);
            // For example, bodies of 0.002 and 0.003 m in millimeters throw listing 2; 3, smallest
            // first.
            if (distinct.Count > 1)
                throw new InvalidOperationException("[MODELDIM-024] The sheet metal bodies have different thicknesses: " + string.Join("; ",
                    distinct.Select(value => FormatMeasurement(ConvertFromMeters(value, unitInMeters)))) + ". "
                    + "Make the thicknesses equal or use a separate part for each thickness.");
            // All values lie within the tolerance of the first kept one, so that value, converted,
            // is returned.
            return ConvertFromMeters(distinct[0], unitInMeters);
        }

        private static System.Collections.Generic.List<double> GetDistinctThicknesses(
            System.Collections.Generic.IEnumerable<double> thicknessesInMeters)
        {
            var distinct = new System.Collections.Generic.List<double>();
            // Values are sorted ascending and each is compared with the last kept value, not the
            // previous one: 0.002, 0.002 + 0.6e-10 and 0.002 + 1.2e-10 keep the first and third,
            // since only the third is more than 1e-10 above 0.002.
            foreach (double thickness in thicknessesInMeters.OrderBy(value => value))
            {
                if (distinct.Count > 0 && thickness - distinct[distinct.Count - 1] <= SheetMetalThicknessToleranceInMeters)
                    continue;
                distinct.Add(thickness);
            }
            return distinct;
        }

        internal static double GetMassPropertyLengthUnitInMeters(int unit)
        {
            // Both lookups share the same table and differ only in the prefix of the error
            // message.
            return GetLengthUnitInMeters(unit, "[MODELDIM-019] The document uses an unknown mass properties length unit: ");
        }

        internal static double GetDocumentLengthUnitInMeters(int unit)
        {
            return GetLengthUnitInMeters(unit, "[MODELDIM-025] The document uses an unknown length unit: ");
        }

        private static double GetLengthUnitInMeters(int unit, string error)
        {
            double unitInMeters;
            // The failing code is appended to the message so the unknown unit can be identified.
            if (!LengthUnitsInMeters.TryGetValue(unit, out unitInMeters))
                throw new InvalidOperationException(error + unit + ".");
            return unitInMeters;
        }

        private static double ConvertFromMeters(double meters, double unitInMeters)
        {
            // Rounds to ten decimals to drop floating-point noise; adding 0d turns a negative zero
            // into positive zero, so -1e-14 m in millimeters becomes 0 and formats as 0, not -0.
            return Math.Round(meters / unitInMeters, 10) + 0d;
        }
    }
}
