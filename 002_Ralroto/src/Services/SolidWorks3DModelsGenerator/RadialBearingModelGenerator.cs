/*
 * Builds a SolidWorks part model of a radial bearing from standard-product parameters, at one or
 * more requested detail levels. GenerateRadialBearing first expands and deduplicates the requested
 * levels, then reads the geometry, creates the part document and a hidden axis that every revolve
 * and pattern uses. With exactly one level, the bodies are built directly. With several levels,
 * every level's features are built into one part and grouped into one tree folder per level. Each
 * level then gets its own configuration, and features are suppressed in every configuration that
 * does not use them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Класс создает 3D модели радиальных подшипников.
    /// Радиальные подшипники.
    /// </summary>
    internal sealed class RadialBearingModelGenerator
    {
        /// <summary>
        /// Indices passed to ReferencePlaneSelector.GetReferencePlane. The Front and Top planes
        /// define the bearing axis, and the Right plane is the base for the mounting planes.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        private const int TopPlaneIndex = 1;
        private const int RightPlaneIndex = 2;
        /// <summary>
        /// Selection marks attached to the selected entities, so that each feature call can tell
        /// the profile, the revolution axis, the pattern body and the pattern axis apart within one
        /// selection set.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        private const int PatternBodySelectionMark = 256;
        private const int PatternAxisSelectionMark = 1;
        /// <summary>
        /// Angle in radians for both the revolves and the circular pattern, so every body and
        /// pattern spans the full circle.
        /// </summary>
        private const double FullRevolution = 2.0d * Math.PI;
        /// <summary>
        /// Names given to the created features, folders and planes. The envelope, ring, track and
        /// rolling element names are also passed into the error message when a revolve fails.
        /// </summary>
        private const string AxisFeatureName = "BearingAxis";
        private const string EnvelopeFeatureName = "EnvelopeRevolve";
        private const string InnerRingFeatureName = "InnerRingRevolve";
        private const string OuterRingFeatureName = "OuterRingRevolve";
        private const string RollingTrackFeatureName = "RollingTrackRevolve";
        private const string RollingElementFeatureName = "RollingElementRevolve";
        private const string RollingElementPatternName = "RollingElementPattern";
        private const string HousingFeatureName = "HousingRevolve";
        private const string FrontFacePlaneName = "FrontFacePlane";
        private const string BackFacePlaneName = "BackFacePlane";
        /// <summary>
        /// Ordered lookup from detail level to the configuration and folder name.
        /// GetConfigurationName scans it linearly and throws BEARINGGEN-037 for any level not
        /// listed here.
        /// </summary>
        private static readonly KeyValuePair<RadialBearingDetailLevel, string>[] ConfigurationNames =
            new KeyValuePair<RadialBearingDetailLevel, string>[]
            {
                CreateConfigurationName(RadialBearingDetailLevel.Envelope, "Envelope"),
                CreateConfigurationName(RadialBearingDetailLevel.Rings, "Rings"),
                CreateConfigurationName(RadialBearingDetailLevel.RollingElements, "Rolling elements"),
                CreateConfigurationName(RadialBearingDetailLevel.SimplifiedIso, "Simplified ISO 8826-1"),
                CreateConfigurationName(RadialBearingDetailLevel.SimplifiedGost, "Simplified GOST 2.420-69"),
                CreateConfigurationName(RadialBearingDetailLevel.SimplifiedIsoSolid, "Simplified ISO 8826-1 solid"),
                CreateConfigurationName(RadialBearingDetailLevel.SimplifiedGostSolid, "Simplified GOST 2.420-69 solid")
            };
        /// <summary>
        /// Signature shared by the RadialBearingSketcher section methods, so BuildSection can
        /// sketch, revolve and name any section the same way.
        /// </summary>
        private delegate BearingSectionSketch SectionBuilder(SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry);

        /// <summary>
        /// Метод создает модель радиального подшипника по выбранному виду.
        /// Радиальные подшипники.
        /// </summary>
        public ModelDoc2 GenerateRadialBearing(SldWorks application, StandardProductParameters parameters,
            IList<RadialBearingDetailLevel> detailLevels)
        {
            // Fails with ArgumentNullException before any parameters are read or any document is
            // created.
            ValidateApplication(application);

            // Never empty, because a null or empty request falls back to Envelope. The first entry
            // decides the initially shown configuration in the multi-level case.
            List<RadialBearingDetailLevel> buildLevels = GetBuildLevels(detailLevels);
            // Geometry is read before the document exists, so a missing parameter throws without
            // leaving an empty part open in SolidWorks.
            RadialBearingGeometry geometry = GetGeometry(parameters, buildLevels);
            ModelDoc2 model = CreatePartDocument(application);
            // The axis must exist before any body is built, because each revolve and the rolling
            // element pattern select it.
            Feature bearingAxis = CreateBearingAxis(model);

            // Zoom to fit runs only after all bodies, folders and configurations exist, so the
            // view covers the finished model.
            BuildBodies(application, model, geometry, buildLevels, bearingAxis);
            model.ViewZoomtofit2();

            return model;
        }

        /// <summary>
        /// Expands each requested level through RadialBearingDetailLevels.GetBuildLevels and keeps
        /// the first occurrence of each result in request order. A null list is treated as empty,
        /// and an empty result becomes the single level Envelope.
        /// </summary>
        private static List<RadialBearingDetailLevel> GetBuildLevels(
            IList<RadialBearingDetailLevel> detailLevels)
        {
            List<RadialBearingDetailLevel> buildLevels = new List<RadialBearingDetailLevel>();
            IList<RadialBearingDetailLevel> levels = detailLevels
                ?? new List<RadialBearingDetailLevel>();

            foreach (RadialBearingDetailLevel level in levels)
            {
                AddBuildLevels(buildLevels, level);
            }

            // Covers both a null or empty request and requested levels that expand to nothing, so
            // BuildBodies can always index element 0.
            if (buildLevels.Count == 0)
            {
                buildLevels.Add(RadialBearingDetailLevel.Envelope);
            }

            return buildLevels;
        }

        /// <summary>
        /// Appends only levels not already present, so overlapping expansions of different
        /// requested levels add each build level once. List.Contains makes this quadratic, which is
        /// negligible for a handful of levels.
        /// </summary>
        private static void AddBuildLevels(
            List<RadialBearingDetailLevel> levels, RadialBearingDetailLevel level)
        {
            foreach (RadialBearingDetailLevel buildLevel in RadialBearingDetailLevels.GetBuildLevels(level))
            {
                if (!levels.Contains(buildLevel))
                {
                    levels.Add(buildLevel);
                }
            }
        }

        /// <summary>
        /// One level builds plain bodies with no configurations, folders or mounting planes. Two or
        /// more levels switch to the configuration path.
        /// </summary>
        private static void BuildBodies(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, List<RadialBearingDetailLevel> detailLevels,
            Feature bearingAxis)
        {
            if (detailLevels.Count > 1)
            {
                BuildConfigurations(application, model, geometry, bearingAxis, detailLevels);
                return;
            }

            BuildRepresentation(application, model, geometry, detailLevels[0], bearingAxis);
        }

        /// <summary>
        /// Single-level build. Envelope is one revolve. Rings adds inner ring, outer ring and
        /// rolling track. RollingElements adds inner ring, outer ring and the patterned elements
        /// but no track. Simplified levels go to the outline-and-symbol builder.
        /// </summary>
        private static void BuildRepresentation(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, RadialBearingDetailLevel detailLevel,
            Feature bearingAxis)
        {
            if (RadialBearingDetailLevels.IsSimplified(detailLevel))
            {
                BuildSimplifiedRepresentation(application, model, geometry, bearingAxis,
                    detailLevel);
                return;
            }

            if (detailLevel == RadialBearingDetailLevel.Envelope)
            {
                BuildSection(application, model, geometry, bearingAxis,
                    RadialBearingSketcher.BuildEnvelopeSection, EnvelopeFeatureName);
                return;
            }

            // Reached for every non-simplified level except Envelope. Both rings are shared by
            // Rings and RollingElements.
            BuildSection(application, model, geometry, bearingAxis,
                RadialBearingSketcher.BuildInnerRingSection, InnerRingFeatureName);
            BuildSection(application, model, geometry, bearingAxis,
                RadialBearingSketcher.BuildOuterRingSection, OuterRingFeatureName);

            if (detailLevel == RadialBearingDetailLevel.Rings)
            {
                BuildSection(application, model, geometry, bearingAxis,
                    RadialBearingSketcher.BuildRollingTrackSection, RollingTrackFeatureName);
                return;
            }

            // Any other non-simplified level ends here with rolling elements instead of a track.
            BuildRollingElements(application, model, geometry, bearingAxis);
        }

        /// <summary>
        /// Builds the outline body in the style chosen by the level, then the symbol features with
        /// the cross orientation chosen by the level. The features returned by both calls are
        /// discarded because no configuration scope is needed here.
        /// </summary>
        private static void BuildSimplifiedRepresentation(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, Feature bearingAxis,
            RadialBearingDetailLevel detailLevel)
        {
            RadialBearingSymbolStyle style = GetSymbolStyle(detailLevel);

            BuildSimplifiedOutline(application, model, geometry, bearingAxis, style);
            RadialBearingSimplifiedBuilder.BuildSymbols(application, model, geometry,
                GetSymbolCross(detailLevel), style);
        }

        /// <summary>
        /// The two solid simplified levels revolve a frame section named HousingRevolve. The two
        /// surface levels delegate the outline to RadialBearingSimplifiedBuilder. The created
        /// feature is returned so the configuration path can scope it.
        /// </summary>
        private static Feature BuildSimplifiedOutline(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, Feature bearingAxis,
            RadialBearingSymbolStyle style)
        {
            if (style == RadialBearingSymbolStyle.ThinSolid)
            {
                return BuildSection(application, model, geometry, bearingAxis,
                    RadialBearingSketcher.BuildOutlineFrameSection, HousingFeatureName);
            }

            return RadialBearingSimplifiedBuilder.BuildOutlineSurface(application, model,
                geometry, bearingAxis);
        }

        /// <summary>
        /// Both GOST levels give a Diagonal cross. Every other level, including ISO and any
        /// non-simplified value, falls to Upright.
        /// </summary>
        private static RadialBearingSymbolCross GetSymbolCross(
            RadialBearingDetailLevel detailLevel)
        {
            switch (detailLevel)
            {
                case RadialBearingDetailLevel.SimplifiedGost:
                case RadialBearingDetailLevel.SimplifiedGostSolid:
                    return RadialBearingSymbolCross.Diagonal;
                default:
                    return RadialBearingSymbolCross.Upright;
            }
        }

        /// <summary>
        /// Only the two solid simplified levels give ThinSolid. All others give Surface. Together
        /// with GetSymbolCross, this is the inverse of GetSimplifiedLevel.
        /// </summary>
        private static RadialBearingSymbolStyle GetSymbolStyle(
            RadialBearingDetailLevel detailLevel)
        {
            if (detailLevel == RadialBearingDetailLevel.SimplifiedIsoSolid ||
                detailLevel == RadialBearingDetailLevel.SimplifiedGostSolid)
            {
                return RadialBearingSymbolStyle.ThinSolid;
            }

            return RadialBearingSymbolStyle.Surface;
        }

        /// <summary>
        /// Revolves one rolling element about its own axis, then circularly patterns that body
        /// around the bearing axis RollingElementCount times.
        /// </summary>
        private static void BuildRollingElements(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, Feature bearingAxis)
        {
            Feature element = BuildSection(application, model, geometry, bearingAxis,
                RadialBearingSketcher.BuildRollingElementSection, RollingElementFeatureName);
            PatternRollingElements(model, element, bearingAxis, geometry.RollingElementCount);
        }

        /// <summary>
        /// Shared sketch-select-revolve-rename sequence. The selection is cleared at the end so the
        /// next feature call starts from an empty selection set.
        /// </summary>
        private static Feature BuildSection(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, Feature bearingAxis,
            SectionBuilder buildSection, string featureName)
        {
            BearingSectionSketch section = buildSection(application, model, geometry);
            SelectRevolveProfile(model, section, bearingAxis);
            Feature feature = RevolveSection(model, featureName);
            // The name is set after creation because the revolve call takes no name argument.
            SketchDefinitionTools.SetFeatureName(model, feature, featureName);
            model.ClearSelection2(true);

            return feature;
        }

        /// <summary>
        /// Revolves the currently selected profile about the currently selected axis through
        /// FullRevolution with a blind end condition. It relies on SelectRevolveProfile having run
        /// just before, and turns a null result into BEARINGGEN-021 naming the failed body.
        /// </summary>
        private static Feature RevolveSection(ModelDoc2 model, string featureName)
        {
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution,
                0,
                false,
                false,
                0,
                0,
                (int)swThinWallType_e.swThinWallOneDirection,
                0,
                0,
                false,
                true,
                true);

            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-021] Failed to revolve the radial bearing body: "
                    + featureName + ".");
            }

            return feature;
        }

        /// <summary>
        /// Selects the sketch first without appending, replacing any earlier selection, and then
        /// appends an axis with the axis mark. Sections without their own axis use the bearing
        /// axis. A section that supplies RevolutionAxis, as the rolling element section does
        /// according to its error text, revolves about that entity instead.
        /// </summary>
        private static void SelectRevolveProfile(ModelDoc2 model,
            BearingSectionSketch section, Feature bearingAxis)
        {
            model.ClearSelection2(true);
            SelectionMgr selectionManager = model.SelectionManager as SelectionMgr;
            // Turning contour selection off makes the sketch feature selection pick the whole
            // sketch rather than a single contour region.
            selectionManager.EnableContourSelection = false;

            if (!section.SketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-019] Failed to select the radial bearing profile sketch.");
            }

            // A null RevolutionAxis means the section is a ring-type profile revolved about the
            // shared bearing axis.
            if (section.RevolutionAxis == null)
            {
                SelectBearingAxis(bearingAxis, RevolveAxisSelectionMark, "BEARINGGEN-020");
                return;
            }

            // Select4 takes the mark through a SelectData object, unlike Feature.Select2, which
            // takes it as an integer.
            SelectData axisSelectData = selectionManager.CreateSelectData();
            axisSelectData.Mark = RevolveAxisSelectionMark;

            if (!section.RevolutionAxis.Select4(true, axisSelectData))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-022] Failed to select the rolling element revolution axis.");
            }
        }

        /// <summary>
        /// Selection order matters. The seed body goes in first with the body mark, then the
        /// bearing axis is appended with the pattern axis mark. The pattern is then created over
        /// FullRevolution with the given count, renamed, and the selection is cleared.
        /// </summary>
        private static Feature PatternRollingElements(ModelDoc2 model, Feature element,
            Feature bearingAxis, int count)
        {
            model.ClearSelection2(true);
            // Patterns the body rather than the revolve feature, so GetFeatureBody must resolve
            // the solid produced by the element revolve.
            SelectRollingElementBody(model, element);
            SelectBearingAxis(bearingAxis, PatternAxisSelectionMark, "BEARINGGEN-024");

            Feature pattern = model.FeatureManager.FeatureCircularPattern4(
                count,
                FullRevolution,
                false,
                "NULL",
                false,
                true,
                false);

            if (pattern == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-025] Failed to pattern the radial bearing rolling elements.");
            }

            SketchDefinitionTools.SetFeatureName(model, pattern, RollingElementPatternName);
            model.ClearSelection2(true);

            return pattern;
        }

        /// <summary>
        /// Selects the body with the pattern body mark and no append, so this must come before the
        /// axis is appended. A missing body or failed selection throws BEARINGGEN-023.
        /// </summary>
        private static void SelectRollingElementBody(ModelDoc2 model, Feature element)
        {
            Body2 body = GetFeatureBody(element);
            SelectData selectData = model.SelectionManager.CreateSelectData() as SelectData;
            selectData.Mark = PatternBodySelectionMark;

            if (body == null || !body.Select2(false, selectData))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-023] Failed to select the rolling element body to pattern.");
            }
        }

        /// <summary>
        /// Resolves a feature's body through its first face, since the feature object here is used
        /// only for its faces. A feature with no faces throws BEARINGGEN-028 before any cast is
        /// attempted.
        /// </summary>
        private static Body2 GetFeatureBody(Feature feature)
        {
            Array faces = feature.GetFaces() as Array;

            if (faces == null || faces.Length == 0)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-028] Failed to resolve the rolling element body.");
            }

            Face2 face = (Face2)faces.GetValue(0);
            return (Body2)face.GetBody();
        }

        /// <summary>
        /// Uses the user's default part template. If that preference is null or empty, it throws
        /// BEARINGGEN-011 instead of creating a document.
        /// </summary>
        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-011] Default SolidWorks part template is not configured.");
            }

            // The paper size and the zero width and height are arguments NewDocument requires; a
            // part template does not use them.
            ModelDoc2 model = (ModelDoc2)application.NewDocument(template,
                (int)swDwgPaperSizes_e.swDwgPaperAsize, 0, 0);

            if (model == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-012] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        /// <summary>
        /// Selecting two planes and calling InsertAxis2 creates the axis along their intersection.
        /// The Front and Top plane indices are used, the second one appended.
        /// </summary>
        private static Feature CreateBearingAxis(ModelDoc2 model)
        {
            model.ClearSelection2(true);
            SelectReferencePlane(model, FrontPlaneIndex, false);
            SelectReferencePlane(model, TopPlaneIndex, true);

            if (!model.InsertAxis2(true))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-026] Failed to create the radial bearing axis.");
            }

            model.ClearSelection2(true);
            // InsertAxis2 returns only a success flag, so the new axis is fetched as the last
            // feature added. It is then renamed and hidden.
            Feature axis = model.Extension.GetLastFeatureAdded() as Feature;

            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-027] Failed to resolve the radial bearing axis feature.");
            }

            SketchDefinitionTools.SetFeatureName(model, axis, AxisFeatureName);
            HideReferenceGeometry(model, axis, "BEARINGGEN-029");

            return axis;
        }

        /// <summary>
        /// Hides a reference feature by selecting it alone and blanking the selected reference
        /// geometry. The errorCode argument tells the axis case (029) apart from the mounting-plane
        /// case (031).
        /// </summary>
        private static void HideReferenceGeometry(ModelDoc2 model,
            Feature referenceGeometry, string errorCode)
        {
            model.ClearSelection2(true);

            if (referenceGeometry == null || !referenceGeometry.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[" + errorCode + "] Failed to select the bearing reference geometry.");
            }

            model.BlankRefGeom();
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Throws BEARINGGEN-013 both when the index yields no plane and when selecting it fails.
        /// Pass append as false to start a new selection, or true to add to the current one.
        /// </summary>
        private static void SelectReferencePlane(ModelDoc2 model, int planeIndex, bool append)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);

            if (plane == null || !plane.Select2(append, 0))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-013] A base reference plane was not found.");
            }
        }

        /// <summary>
        /// Always appends, so callers must already have selected the profile or body that the axis
        /// goes with.
        /// </summary>
        private static void SelectBearingAxis(Feature bearingAxis, int selectionMark,
            string errorCode)
        {
            if (bearingAxis == null || !bearingAxis.Select2(true, selectionMark))
            {
                throw new InvalidOperationException(
                    "[" + errorCode + "] Failed to select the radial bearing axis.");
            }
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application",
                    "[BEARINGGEN-001] SolidWorks application is not connected.");
            }
        }

        /// <summary>
        /// When every build level is simplified, only bore, outer diameter and width are required.
        /// Otherwise chamfer_min and rolling_element_type are read as well. A blank Unit defaults
        /// to "mm".
        /// </summary>
        private static RadialBearingGeometry GetGeometry(StandardProductParameters parameters,
            List<RadialBearingDetailLevel> detailLevels)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters",
                    "[BEARINGGEN-002] Radial bearing parameters are not provided.");
            }

            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            // An outline-only request does not fail when chamfer or rolling element data is absent
            // from simplified product records.
            if (IsSimplifiedOnly(detailLevels))
            {
                return GetOutlineGeometry(parameters, unit);
            }

            return GetFullGeometry(parameters, unit);
        }

        private static bool IsSimplifiedOnly(List<RadialBearingDetailLevel> detailLevels)
        {
            foreach (RadialBearingDetailLevel level in detailLevels)
            {
                if (!RadialBearingDetailLevels.IsSimplified(level))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Diameters are halved into radii before they reach the geometry, for example a
        /// bore_diameter of 20 becomes a radius of 10 in the same unit. Width stays a full length.
        /// </summary>
        private static RadialBearingGeometry GetOutlineGeometry(
            StandardProductParameters parameters, string unit)
        {
            return RadialBearingGeometry.CreateOutline(
                GetRequiredLength(parameters, "bore_diameter", unit, 3) / 2.0d,
                GetRequiredLength(parameters, "outer_diameter", unit, 4) / 2.0d,
                GetRequiredLength(parameters, "bearing_width", unit, 5));
        }

        /// <summary>
        /// Same radii and width as the outline, plus the minimum chamfer and the parsed rolling
        /// element type. chamfer_min reports error number 006 if missing.
        /// </summary>
        private static RadialBearingGeometry GetFullGeometry(
            StandardProductParameters parameters, string unit)
        {
            return RadialBearingGeometry.Create(
                GetRequiredLength(parameters, "bore_diameter", unit, 3) / 2.0d,
                GetRequiredLength(parameters, "outer_diameter", unit, 4) / 2.0d,
                GetRequiredLength(parameters, "bearing_width", unit, 5),
                GetRequiredLength(parameters, "chamfer_min", unit, 6),
                RadialBearingRollingElements.Parse(parameters.GetValue("rolling_element_type")));
        }

        /// <summary>
        /// Builds the error code from the number, zero-padded to three digits with invariant
        /// culture. For example, key "bore_diameter" with number 3 gives the message
        /// "[BEARINGGEN-003] bore_diameter is required."
        /// </summary>
        private static double GetRequiredLength(StandardProductParameters parameters,
            string key, string unit, int errorNumber)
        {
            string errorCode = "BEARINGGEN-" + errorNumber.ToString("000", CultureInfo.InvariantCulture);
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                "[" + errorCode + "] " + key + " is required.");
        }

        private static KeyValuePair<RadialBearingDetailLevel, string> CreateConfigurationName(
            RadialBearingDetailLevel level, string name)
        {
            return new KeyValuePair<RadialBearingDetailLevel, string>(level, name);
        }

        /// <summary>
        /// Also fixes each configuration name to its folder name, since both are taken from this
        /// lookup.
        /// </summary>
        private static string GetConfigurationName(RadialBearingDetailLevel level)
        {
            foreach (KeyValuePair<RadialBearingDetailLevel, string> item in ConfigurationNames)
            {
                if (item.Key == level)
                {
                    return item.Value;
                }
            }

            throw new InvalidOperationException(
                "[BEARINGGEN-037] The bearing build way has no configuration name.");
        }

        /// <summary>
        /// Pairs a built feature with the configuration names that keep it unsuppressed. The first
        /// name also decides which folder the feature lands in.
        /// </summary>
        private sealed class ConfigurationFeature
        {
            public ConfigurationFeature(Feature feature, params string[] configurations)
            {
                Feature = feature;
                Configurations = configurations;
            }

            public Feature Feature { get; private set; }

            public string[] Configurations { get; private set; }
        }

        /// <summary>
        /// The order is fixed. The mounting planes are built first and get no ConfigurationFeature
        /// entry, so they stay active in every configuration. Bodies come next, then folders.
        /// Configurations are created before suppression, because SetSuppression2 names
        /// configurations that must already exist. The first level's configuration is shown at the
        /// end.
        /// </summary>
        private static void BuildConfigurations(SldWorks application, ModelDoc2 model,
            RadialBearingGeometry geometry, Feature bearingAxis,
            List<RadialBearingDetailLevel> detailLevels)
        {
            // Mounting planes are created only on the multi-level path. A single-level part has
            // none.
            CreateMountingPlanes(model, geometry);
            List<ConfigurationFeature> features = BuildRepresentations(application, model,
                geometry, bearingAxis, detailLevels);
            CreateFeatureFolders(model, features, detailLevels);
            CreateConfigurations(model, detailLevels);
            SetConfigurationScope(features, detailLevels);
            // Makes the first configuration the one shown when the document opens, which matches
            // the configuration CreateConfigurations renamed from the template's active one.
            model.ShowConfiguration2(GetConfigurationName(detailLevels[0]));
        }

        /// <summary>
        /// Builds every level's features into the same part in a fixed order: envelope, rings,
        /// rolling elements, simplified. Each step adds nothing when none of its levels was
        /// requested.
        /// </summary>
        private static List<ConfigurationFeature> BuildRepresentations(
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels)
        {
            List<ConfigurationFeature> features = new List<ConfigurationFeature>();
            AddEnvelopeFeature(features, application, model, geometry, bearingAxis,
                detailLevels);
            AddRingFeatures(features, application, model, geometry, bearingAxis,
                detailLevels);
            AddRollingElementFeatures(features, application, model, geometry, bearingAxis,
                detailLevels);
            AddSimplifiedFeatures(features, application, model, geometry, bearingAxis,
                detailLevels);
            return features;
        }

        private static void AddEnvelopeFeature(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels)
        {
            string[] configurations = GetConfigurationUsers(detailLevels,
                RadialBearingDetailLevel.Envelope);

            if (configurations.Length == 0)
            {
                return;
            }

            features.Add(new ConfigurationFeature(BuildSection(application, model, geometry,
                bearingAxis, RadialBearingSketcher.BuildEnvelopeSection,
                EnvelopeFeatureName), configurations));
        }

        /// <summary>
        /// Both rings are built once and shared by Rings and RollingElements. For example, levels
        /// Rings and RollingElements give the rings users "Rings" and "Rolling elements", while the
        /// track gets only "Rings".
        /// </summary>
        private static void AddRingFeatures(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels)
        {
            string[] users = GetConfigurationUsers(detailLevels,
                RadialBearingDetailLevel.Rings, RadialBearingDetailLevel.RollingElements);

            if (users.Length == 0)
            {
                return;
            }

            features.Add(new ConfigurationFeature(BuildSection(application, model, geometry,
                bearingAxis, RadialBearingSketcher.BuildInnerRingSection,
                InnerRingFeatureName), users));
            features.Add(new ConfigurationFeature(BuildSection(application, model, geometry,
                bearingAxis, RadialBearingSketcher.BuildOuterRingSection,
                OuterRingFeatureName), users));

            // The rolling track belongs to Rings alone, so with only RollingElements requested the
            // method returns after the rings.
            string[] trackUsers = GetConfigurationUsers(detailLevels,
                RadialBearingDetailLevel.Rings);

            if (trackUsers.Length == 0)
            {
                return;
            }

            features.Add(new ConfigurationFeature(BuildSection(application, model, geometry,
                bearingAxis, RadialBearingSketcher.BuildRollingTrackSection,
                RollingTrackFeatureName), trackUsers));
        }

        /// <summary>
        /// The seed element and its pattern are recorded as separate entries with the same users,
        /// so both are suppressed outside RollingElements.
        /// </summary>
        private static void AddRollingElementFeatures(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels)
        {
            string[] configurations = GetConfigurationUsers(detailLevels,
                RadialBearingDetailLevel.RollingElements);

            if (configurations.Length == 0)
            {
                return;
            }

            Feature element = BuildSection(application, model, geometry, bearingAxis,
                RadialBearingSketcher.BuildRollingElementSection, RollingElementFeatureName);
            Feature pattern = PatternRollingElements(model, element, bearingAxis,
                geometry.RollingElementCount);
            features.Add(new ConfigurationFeature(element, configurations));
            features.Add(new ConfigurationFeature(pattern, configurations));
        }

        /// <summary>
        /// Surface style runs before ThinSolid. Each style builds its own outline only when one of
        /// its two cross levels was requested.
        /// </summary>
        private static void AddSimplifiedFeatures(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels)
        {
            AddSimplifiedStyleFeatures(features, application, model, geometry, bearingAxis,
                detailLevels, RadialBearingSymbolStyle.Surface);
            AddSimplifiedStyleFeatures(features, application, model, geometry, bearingAxis,
                detailLevels, RadialBearingSymbolStyle.ThinSolid);
        }

        /// <summary>
        /// The outline body is shared by the Upright and Diagonal levels of one style. Symbols are
        /// built separately for each cross whose level was requested. For example, if only
        /// SimplifiedGostSolid is requested, the ThinSolid outline and Diagonal symbols are built
        /// and Upright is skipped.
        /// </summary>
        private static void AddSimplifiedStyleFeatures(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            Feature bearingAxis, List<RadialBearingDetailLevel> detailLevels,
            RadialBearingSymbolStyle style)
        {
            RadialBearingDetailLevel uprightLevel = GetSimplifiedLevel(style,
                RadialBearingSymbolCross.Upright);
            RadialBearingDetailLevel diagonalLevel = GetSimplifiedLevel(style,
                RadialBearingSymbolCross.Diagonal);
            string[] users = GetConfigurationUsers(detailLevels, uprightLevel, diagonalLevel);

            if (users.Length == 0)
            {
                return;
            }

            features.Add(new ConfigurationFeature(BuildSimplifiedOutline(application, model,
                geometry, bearingAxis, style), users));
            AddSymbolFeatures(features, application, model, geometry, detailLevels,
                RadialBearingSymbolCross.Upright, style, uprightLevel);
            AddSymbolFeatures(features, application, model, geometry, detailLevels,
                RadialBearingSymbolCross.Diagonal, style, diagonalLevel);
        }

        /// <summary>
        /// Maps style and cross back to a level: ThinSolid with Diagonal gives SimplifiedGostSolid,
        /// ThinSolid with Upright gives SimplifiedIsoSolid, Surface with Diagonal gives
        /// SimplifiedGost, and Surface with Upright gives SimplifiedIso.
        /// </summary>
        private static RadialBearingDetailLevel GetSimplifiedLevel(
            RadialBearingSymbolStyle style, RadialBearingSymbolCross cross)
        {
            if (style == RadialBearingSymbolStyle.ThinSolid)
            {
                return cross == RadialBearingSymbolCross.Diagonal
                    ? RadialBearingDetailLevel.SimplifiedGostSolid
                    : RadialBearingDetailLevel.SimplifiedIsoSolid;
            }

            return cross == RadialBearingSymbolCross.Diagonal
                ? RadialBearingDetailLevel.SimplifiedGost
                : RadialBearingDetailLevel.SimplifiedIso;
        }

        /// <summary>
        /// Each symbol feature gets its own entry, so every one of them is suppressed outside that
        /// single level's configuration.
        /// </summary>
        private static void AddSymbolFeatures(List<ConfigurationFeature> features,
            SldWorks application, ModelDoc2 model, RadialBearingGeometry geometry,
            List<RadialBearingDetailLevel> detailLevels, RadialBearingSymbolCross cross,
            RadialBearingSymbolStyle style, RadialBearingDetailLevel level)
        {
            string[] users = GetConfigurationUsers(detailLevels, level);

            if (users.Length == 0)
            {
                return;
            }

            Feature[] symbols = RadialBearingSimplifiedBuilder.BuildSymbols(application, model,
                geometry, cross, style);

            foreach (Feature symbol in symbols)
            {
                features.Add(new ConfigurationFeature(symbol, users));
            }
        }

        /// <summary>
        /// Returns the configuration names of the candidates present in detailLevels, in candidate
        /// order rather than request order. An empty result tells callers to skip building that
        /// feature.
        /// </summary>
        private static string[] GetConfigurationUsers(
            List<RadialBearingDetailLevel> detailLevels,
            params RadialBearingDetailLevel[] candidates)
        {
            List<string> names = new List<string>();

            foreach (RadialBearingDetailLevel level in candidates)
            {
                if (detailLevels.Contains(level))
                {
                    names.Add(GetConfigurationName(level));
                }
            }

            return names.ToArray();
        }

        /// <summary>
        /// The two planes are offset by HalfWidth from the base plane on opposite sides, one with
        /// the flip flag. So they sit at plus and minus HalfWidth along the axis.
        /// </summary>
        private static void CreateMountingPlanes(ModelDoc2 model, RadialBearingGeometry geometry)
        {
            CreateMountingPlane(model, geometry.HalfWidth, false, BackFacePlaneName);
            CreateMountingPlane(model, geometry.HalfWidth, true, FrontFacePlaneName);
        }

        private static void CreateMountingPlane(ModelDoc2 model, double offset,
            bool isFlipped, string planeName)
        {
            // Selecting without append replaces any leftover selection, so InsertRefPlane sees
            // only the base plane.
            SelectReferencePlane(model, RightPlaneIndex, false);
            Feature plane = model.FeatureManager.InsertRefPlane(
                GetOffsetConstraint(isFlipped), offset, 0, 0, 0, 0) as Feature;

            if (plane == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-030] Failed to create the bearing mounting plane: "
                    + planeName + ".");
            }

            SketchDefinitionTools.SetFeatureName(model, plane, planeName);
            HideReferenceGeometry(model, plane, "BEARINGGEN-031");
        }

        /// <summary>
        /// Adds the flip option bit to the distance constraint with a bitwise OR, which places the
        /// offset on the opposite side of the base plane.
        /// </summary>
        private static int GetOffsetConstraint(bool isFlipped)
        {
            int constraint = (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Distance;

            if (!isFlipped)
            {
                return constraint;
            }

            return constraint |
                   (int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_OptionFlip;
        }

        /// <summary>
        /// Creates one folder per level in request order, named after its configuration. Levels
        /// that own no features as their first user get no folder.
        /// </summary>
        private static void CreateFeatureFolders(ModelDoc2 model,
            List<ConfigurationFeature> features, List<RadialBearingDetailLevel> detailLevels)
        {
            foreach (RadialBearingDetailLevel level in detailLevels)
            {
                string name = GetConfigurationName(level);
                List<Feature> folderFeatures = GetFolderFeatures(features, name);
                CreateFeatureFolder(model, folderFeatures, name);
            }
        }

        /// <summary>
        /// Only the first user name is compared. A feature shared by several configurations, such
        /// as the rings used by Rings and RollingElements, goes only into the folder of its first
        /// candidate, here the Rings folder. Configurations is never empty, because entries are
        /// added only after a non-empty users check.
        /// </summary>
        private static List<Feature> GetFolderFeatures(List<ConfigurationFeature> features,
            string configuration)
        {
            List<Feature> folderFeatures = new List<Feature>();

            foreach (ConfigurationFeature item in features)
            {
                if (item.Configurations[0] == configuration)
                {
                    folderFeatures.Add(item.Feature);
                }
            }

            return folderFeatures;
        }

        /// <summary>
        /// An empty list returns before anything is selected, since a folder with nothing selected
        /// cannot be inserted.
        /// </summary>
        private static void CreateFeatureFolder(ModelDoc2 model, List<Feature> features,
            string folderName)
        {
            if (features.Count == 0)
            {
                return;
            }

            model.ClearSelection2(true);

            foreach (Feature feature in features)
            {
                // Each feature is appended, so the containing folder wraps the whole group.
                feature.Select2(true, 0);
            }

            Feature folder = model.FeatureManager.InsertFeatureTreeFolder2(
                (int)swFeatureTreeFolderType_e.swFeatureTreeFolder_Containing) as Feature;

            if (folder == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-035] Failed to create the bearing feature folder: "
                    + folderName + ".");
            }

            SetFolderName(folder, folderName);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Reads the name back and compares it ordinally. If SolidWorks did not store exactly the
        /// requested name, this throws BEARINGGEN-036.
        /// </summary>
        private static void SetFolderName(Feature folder, string folderName)
        {
            folder.Name = folderName;

            if (!string.Equals(folder.Name, folderName, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-036] Failed to rename the bearing feature folder to "
                    + folderName + ".");
            }
        }

        /// <summary>
        /// Reuses the document's active configuration for the first level by renaming it, then adds
        /// one new configuration per remaining level. Level count and configuration count therefore
        /// match, and the name lookup keeps each name unique.
        /// </summary>
        private static void CreateConfigurations(ModelDoc2 model,
            List<RadialBearingDetailLevel> detailLevels)
        {
            Configuration active = model.ConfigurationManager.ActiveConfiguration as Configuration;

            if (active == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-032] The bearing part has no active configuration.");
            }

            active.Name = GetConfigurationName(detailLevels[0]);

            for (int i = 1; i < detailLevels.Count; i++)
            {
                CreateConfiguration(model, GetConfigurationName(detailLevels[i]));
            }
        }

        /// <summary>
        /// Added with empty comment and alternate name and no options. A null result throws
        /// BEARINGGEN-033 with the configuration name.
        /// </summary>
        private static void CreateConfiguration(ModelDoc2 model, string name)
        {
            object configuration = model.AddConfiguration3(name, "", "", 0);

            if (configuration == null)
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-033] Failed to add the bearing configuration: " + name + ".");
            }
        }

        /// <summary>
        /// Runs after all configurations exist. Each feature stays unsuppressed in its user
        /// configurations and is suppressed in every other one.
        /// </summary>
        private static void SetConfigurationScope(List<ConfigurationFeature> features,
            List<RadialBearingDetailLevel> detailLevels)
        {
            foreach (ConfigurationFeature feature in features)
            {
                SuppressOutsideConfigurations(feature, detailLevels);
            }
        }

        /// <summary>
        /// For example, with levels Envelope and Rings, the envelope revolve is suppressed only in
        /// "Rings", and the rolling track only in "Envelope".
        /// </summary>
        private static void SuppressOutsideConfigurations(ConfigurationFeature feature,
            List<RadialBearingDetailLevel> detailLevels)
        {
            string[] outsideConfigurations = GetOtherConfigurations(feature.Configurations,
                detailLevels);

            // A feature used by every configuration needs no suppression call.
            if (outsideConfigurations.Length == 0)
            {
                return;
            }

            if (!feature.Feature.SetSuppression2(
                (int)swFeatureSuppressionAction_e.swSuppressFeature,
                (int)swInConfigurationOpts_e.swSpecifyConfiguration,
                outsideConfigurations))
            {
                throw new InvalidOperationException(
                    "[BEARINGGEN-034] Failed to suppress the bearing feature outside its configuration: "
                    + feature.Feature.Name + ".");
            }
        }

        /// <summary>
        /// Walks the requested levels in order and keeps each configuration name missing from the
        /// feature's user list, using Array.IndexOf with ordinal string equality.
        /// </summary>
        private static string[] GetOtherConfigurations(string[] configurations,
            List<RadialBearingDetailLevel> detailLevels)
        {
            List<string> outsideConfigurations = new List<string>();

            foreach (RadialBearingDetailLevel level in detailLevels)
            {
                string name = GetConfigurationName(level);

                if (Array.IndexOf(configurations, name) < 0)
                {
                    outsideConfigurations.Add(name);
                }
            }

            return outsideConfigurations.ToArray();
        }
    }
}
