/*
 * Turns a point_type string and size parameters into a hexagon socket set screw part.
 * GenerateSetScrew checks its inputs, picks the geometry subclass for the point type, and only
 * then opens a part document. The matching profile builder sketches the closed half section with
 * its axis, and CreateRevolvedBody revolves it a full turn into the body. The socket is cut last,
 * into the end at the origin. The profile sketch must exist before the revolve, and the body
 * before the socket cut.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds a hexagon socket set screw: the revolved body with the chosen point, then the socket
    /// cut into the end at the origin.
    /// </summary>
    internal sealed class SetScrewModelGenerator
    {
        /// <summary>
        /// Selection marks tell FeatureRevolve2 which selection is the profile (0) and which is the
        /// axis (16), so both must be set before the call.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        private const double FullRevolution = Math.PI * 2;

        /// <summary>
        /// Keys are compared ignoring case, so "Cone" or "CUP" parse as well as the lowercase
        /// names.
        /// </summary>
        private static readonly Dictionary<string, SetScrewPointType> PointTypes =
            new Dictionary<string, SetScrewPointType>(StringComparer.OrdinalIgnoreCase)
            {
                { "cone", SetScrewPointType.Cone },
                { "flat", SetScrewPointType.Flat },
                { "dog", SetScrewPointType.Dog },
                { "cup", SetScrewPointType.Cup }
            };

        public static bool TryParsePointType(string value, out SetScrewPointType pointType)
        {
            // A null value becomes empty and is trimmed, so null, blank or unknown input returns
            // false and leaves pointType at its default.
            return PointTypes.TryGetValue((value ?? "").Trim(), out pointType);
        }

        public ModelDoc2 GenerateSetScrew(SldWorks application, StandardProductParameters parameters)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application), "[SSGEN-001] SolidWorks application is not connected.");
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters), "[SSGEN-002] Set screw parameters are not provided.");
            SetScrewPointType pointType;
            // An unknown point type stops here, before any geometry is read.
            if (!TryParsePointType(parameters.GetValue("point_type"), out pointType))
                throw new ArgumentException("[SSGEN-003] point_type must be one of: cone, flat, dog, cup.");

            // The geometry is checked in full before a document is created.
            SetScrewGeometry geometry = CreateGeometry(pointType, parameters);
            ModelDoc2 model = CreatePartDocument(application);
            SetScrewProfile profile = CreateProfile(application, model, geometry);
            CreateRevolvedBody(model, profile);
            // The socket is cut only after the body exists, since a cut needs solid material to
            // remove.
            HexagonSocketBuilder.CutHexagonSocket(application, model, geometry.SocketSize, geometry.SocketDepth);
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Any enum value other than Flat, Dog or Cup, including Cone, builds cone-point geometry.
        /// </summary>
        internal static SetScrewGeometry CreateGeometry(SetScrewPointType pointType, StandardProductParameters parameters)
        {
            switch (pointType)
            {
                case SetScrewPointType.Flat:
                    return FlatPointSetScrewGeometry.Create(parameters);
                case SetScrewPointType.Dog:
                    return DogPointSetScrewGeometry.Create(parameters);
                case SetScrewPointType.Cup:
                    return CupPointSetScrewGeometry.Create(parameters);
                default:
                    return ConePointSetScrewGeometry.Create(parameters);
            }
        }

        /// <summary>
        /// Dispatches on the runtime subclass. The final cast assumes any other geometry is
        /// cone-point, which holds for everything CreateGeometry returns.
        /// </summary>
        private static SetScrewProfile CreateProfile(SldWorks application, ModelDoc2 model, SetScrewGeometry geometry)
        {
            if (geometry is FlatPointSetScrewGeometry flat)
                return FlatPointSetScrewProfileBuilder.CreateProfileSketch(application, model, flat);
            if (geometry is DogPointSetScrewGeometry dog)
                return DogPointSetScrewProfileBuilder.CreateProfileSketch(application, model, dog);
            if (geometry is CupPointSetScrewGeometry cup)
                return CupPointSetScrewProfileBuilder.CreateProfileSketch(application, model, cup);
            return ConePointSetScrewProfileBuilder.CreateProfileSketch(application, model, (ConePointSetScrewGeometry)geometry);
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // The caller has already rejected a null application, so it is not checked again here.
            string template = application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
                throw new InvalidOperationException("[SSGEN-004] Default SolidWorks part template is not configured.");
            var model = (ModelDoc2)application.NewDocument(template, (int)swDwgPaperSizes_e.swDwgPaperAsize, 0, 0);
            if (model == null)
                throw new InvalidOperationException("[SSGEN-005] Failed to create a new SolidWorks part document.");
            return model;
        }

        private static void CreateRevolvedBody(ModelDoc2 model, SetScrewProfile profile)
        {
            // Clearing first keeps earlier selections out of the revolve. The sketch is selected
            // without appending, and the axis is then appended with mark 16.
            model.ClearSelection2(true);
            SelectionMgr selectionManager = (SelectionMgr)model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!profile.SketchFeature.Select2(false, RevolveProfileSelectionMark))
                throw new InvalidOperationException("[SSGEN-006] Failed to select the set screw profile sketch.");
            SelectData selectionData = (SelectData)selectionManager.CreateSelectData();
            selectionData.Mark = RevolveAxisSelectionMark;
            if (!profile.Axis.Select4(true, selectionData))
                throw new InvalidOperationException("[SSGEN-007] Failed to select the set screw revolution axis.");

            // Revolves the profile as a boss, not a cut, blind through a full turn of 2π radians
            // about the selected axis.
            Feature feature = model.FeatureManager.FeatureRevolve2(true, true, false, false, false, false,
                (int)swEndConditions_e.swEndCondBlind, (int)swThinWallType_e.swThinWallOneDirection,
                FullRevolution, 0, false, false, 0, 0, (int)swStartConditions_e.swStartSketchPlane, 0, 0, true, true, true);
            if (feature == null)
                throw new InvalidOperationException("[SSGEN-008] Failed to revolve the set screw body.");
            // Renames the new feature to BodyRevolve in the feature tree.
            SketchDefinitionTools.SetFeatureName(model, feature, "BodyRevolve");
        }
    }
}
