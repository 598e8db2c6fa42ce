/*
 * Builds SolidWorks part geometry for a retaining washer and a drywall screw, and manages part
 * configurations. RetainingWasherProfileConstraints works on a washer profile that is already
 * drawn. It first joins the profile's segments into one closed loop and ties its centres to the
 * sketch origin. It then adds orientation, tangency, equal-radius, symmetry and closing relations,
 * and finally the seven named dimensions listed in DimensionNames. ModelConfigurationBuilder
 * renames the active configuration, adds the remaining ones, then activates each in turn, sets
 * every ConfiguredFeature's suppression from its configuration list and rebuilds.
 * PlasterboardScrewBodyBuilder sketches outlines and closed point profiles, constrains them
 * through callbacks, turns each sketch into a revolve, revolve cut, extruded cut or circular
 * pattern, and names every resulting feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Adds relations and dimensions to segments held by a RetainingWasherProfile; no method here
    /// creates sketch geometry, so the profile must already be drawn.
    /// </summary>
    internal static class RetainingWasherProfileConstraints
    {
        /// <summary>
        /// Seven names, in the same order as the dimensions AddDimensions creates: three in
        /// AddCatalogueDimensions, then four in AddUndercutDimensions.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "d2",
            "D",
            "a",
            "UndercutRadius",
            "ArmEndRadius",
            "ProngWidth",
            "UndercutEndHeight"
        };

        /// <summary>
        /// Throws RETWASHPROF-010 only when the profile is null. Otherwise it runs the relation
        /// groups in a fixed sequence: the contour coincidences and origin anchors come before the
        /// tangency, equality, symmetry and closing relations.
        /// </summary>
        public static void AddRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-010] Retaining washer profile geometry was not created.");
            }

            ConnectProfileSegments(model, profile);
            AnchorCenteredGeometry(model, profile);
            AddOrientationRelations(model, profile);
            AddTangencyRelations(model, profile);
            AddEqualRadiusRelations(model, profile);
            AddSymmetryRelations(model, profile);
            AddClosingRelations(model, profile);
        }

        private static void ConnectProfileSegments(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // Joins the end point of each segment to the start point of the next one. The modulo
            // wraps the last segment back to the first, which closes the loop. With four segments
            // the pairs are 0→1, 1→2, 2→3 and 3→0. An empty contour adds nothing, and a single
            // segment is joined to itself.
            SketchSegment[] contour = profile.GetContour();
            for (int index = 0; index < contour.Length; index++)
            {
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(contour[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour[(index + 1) % contour.Length], true));
            }
        }

        private static void AnchorCenteredGeometry(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // Each arc listed as origin-centred gets its centre fixed at the sketch origin;
            // GetArcCenter throws if any entry is not an arc.
            SketchSegment[] centeredArcs = profile.GetOriginCenteredArcs();
            foreach (SketchSegment arc in centeredArcs)
            {
                SketchConstraintBuilder.AddOriginRelation(model, GetArcCenter(arc));
            }

            // Makes the seat and outer circles concentric with the origin and starts the axis line
            // there. The axis is made vertical further down and its end is placed on the outer
            // circle, so it runs from the origin straight to the outer circle.
            SketchConstraintBuilder.AddOriginRelation(model, GetArcCenter(profile.SeatCircle));
            SketchConstraintBuilder.AddOriginRelation(model, GetArcCenter(profile.OuterCircle));
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(profile.Axis, true));
        }

        private static void AddOrientationRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            AddVertical(model, profile.Axis);
            AddVertical(model, profile.LeftOpeningEdge);
            AddVertical(model, profile.RightOpeningEdge);
            // The prong tip is placed on the seat circle and made vertical with the origin, so it
            // must sit where the vertical through the origin meets the seat circle.
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, GetProngTip(profile), profile.SeatCircle);
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                GetProngTip(profile),
                SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D");
        }

        private static void AddVertical(ModelDoc2 model, SketchSegment segment)
        {
            // sgVERTICAL2D is the SolidWorks sketch relation for a single vertical segment.
            SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgVERTICAL2D");
        }

        private static void AddTangencyRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // Each tip arc is made tangent both to its opening edge and to the outer arc, which
            // blends the opening into the rim on both sides.
            AddTangency(model, profile.LeftTipArc, profile.LeftOpeningEdge);
            AddTangency(model, profile.LeftTipArc, profile.OuterArc);
            AddTangency(model, profile.RightTipArc, profile.RightOpeningEdge);
            AddTangency(model, profile.RightTipArc, profile.OuterArc);
        }

        private static void AddTangency(ModelDoc2 model, SketchSegment first, SketchSegment second)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(model, first, second, "sgTANGENT");
        }

        private static void AddEqualRadiusRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // sgSAMELENGTH on arcs and circles makes their radii equal. That is why only the left
            // undercut arc and the left tip arc get radial dimensions below; the right arcs follow
            // them. The seat arcs follow the d2 circle and the outer arc follows the D circle.
            AddEqual(model, profile.LeftSeatArc, profile.SeatCircle);
            AddEqual(model, profile.RightSeatArc, profile.SeatCircle);
            AddEqual(model, profile.OuterArc, profile.OuterCircle);
            AddEqual(model, profile.RightUndercutArc, profile.LeftUndercutArc);
            AddEqual(model, profile.RightTipArc, profile.LeftTipArc);
        }

        /// <summary>
        /// Shared helper for the equal-radius pairs; the first argument is the segment that gets
        /// tied to the second.
        /// </summary>
        private static void AddEqual(ModelDoc2 model, SketchSegment first, SketchSegment second)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(model, first, second, "sgSAMELENGTH");
        }

        private static void AddSymmetryRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // Puts the two inner ends of the prong flanks on one horizontal line. The ProngWidth
            // dimension is later measured between these same two points.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                GetSegmentEnd(profile.ProngLeftFlank),
                GetSegmentStart(profile.ProngRightFlank),
                "sgHORIZONTAL2D");
            // Keeps the outer ends of the two steps at the same height, so the two undercuts
            // mirror each other across the axis.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                GetSegmentStart(profile.LeftStep),
                GetSegmentEnd(profile.RightStep),
                "sgHORIZONTAL2D");
        }

        private static void AddClosingRelations(
            ModelDoc2 model,
            RetainingWasherProfile profile)
        {
            // Ends the axis line on the outer circle; together with its start at the origin, this
            // fixes its length to the outer radius.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                GetSegmentEnd(profile.Axis),
                profile.OuterCircle);
            // Places the origin on both step segments, which ties the steps to the same reference
            // point used by the UndercutEndHeight dimension.
            SketchPoint origin = SketchOriginSelector.GetOriginPoint(model);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, profile.LeftStep);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, profile.RightStep);
            // Puts the start of the left opening edge and the end of the right one at the same
            // height; with both edges vertical, the gap "a" is then measured between parallel
            // lines.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                GetSegmentStart(profile.LeftOpeningEdge),
                GetSegmentEnd(profile.RightOpeningEdge),
                "sgHORIZONTAL2D");
        }

        /// <summary>
        /// Adds no null check, unlike AddRelations. In the calls shown, geometry supplies only the
        /// positions of the dimension text, scaled by the part's radii so the labels move with the
        /// part size.
        /// </summary>
        public static void AddDimensions(
            ModelDoc2 model,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            AddCatalogueDimensions(model, profile, geometry);
            AddUndercutDimensions(model, profile, geometry);
        }

        private static void AddCatalogueDimensions(
            ModelDoc2 model,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // Text position example: with SeatRadius 0.01 the d2 label is placed at (0.008,
            // -0.008).
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                profile.SeatCircle,
                geometry.SeatRadius * 0.8,
                -geometry.SeatRadius * 0.8,
                "d2");
            // With OuterRadius 0.02 the D label is placed at (-0.018, -0.026), outside the circle
            // and below the seat label.
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                profile.OuterCircle,
                -geometry.OuterRadius * 0.9,
                -geometry.OuterRadius * 1.3,
                "D");
            // The opening width "a" is measured between the two vertical opening edges, with its
            // text centred at x = 0 and 1.5 outer radii below the origin.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.LeftOpeningEdge,
                profile.RightOpeningEdge,
                true,
                0,
                -geometry.OuterRadius * 1.5,
                "a");
        }

        private static void AddUndercutDimensions(
            ModelDoc2 model,
            RetainingWasherProfile profile,
            RetainingWasherGeometry geometry)
        {
            // Dimensions only the left undercut arc; the right one follows it through the
            // equal-radius relation.
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.LeftUndercutArc,
                -geometry.UndercutRadius * 1.1,
                geometry.UndercutRadius * 1.1,
                "UndercutRadius");
            // The ArmEndRadius text is placed at the tip-arc centre height, to the left of the
            // part.
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.LeftTipArc,
                -geometry.OuterRadius * 1.2,
                geometry.TipCenterY,
                "ArmEndRadius");
            // Measures the same two flank points that the symmetry relation put on one horizontal
            // line, so this distance is the width across the prong tip.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                GetSegmentEnd(profile.ProngLeftFlank),
                GetSegmentStart(profile.ProngRightFlank),
                true,
                0,
                geometry.OuterRadius * 1.2,
                "ProngWidth");
            // Measures from the origin to the outer end of the left step; the origin already lies
            // on that step because of the closing relations.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                GetSegmentStart(profile.LeftStep),
                false,
                -geometry.OuterRadius * 0.6,
                geometry.UndercutRadius * 0.5,
                "UndercutEndHeight");
        }

        /// <summary>
        /// Both the on-circle relation and the vertical-with-origin relation use this point, the
        /// start of the left prong flank.
        /// </summary>
        private static SketchPoint GetProngTip(RetainingWasherProfile profile)
        {
            return GetSegmentStart(profile.ProngLeftFlank);
        }

        /// <summary>
        /// Treats the true flag of GetSegmentPoint as the start point, and GetSegmentEnd treats
        /// false as the end; every relation in this class relies on that pairing.
        /// </summary>
        private static SketchPoint GetSegmentStart(SketchSegment segment)
        {
            return SketchConstraintBuilder.GetSegmentPoint(segment, true);
        }

        private static SketchPoint GetSegmentEnd(SketchSegment segment)
        {
            return SketchConstraintBuilder.GetSegmentPoint(segment, false);
        }

        private static SketchPoint GetArcCenter(SketchSegment arc)
        {
            // A segment that is not a SketchArc, or an arc whose centre is not a SketchPoint,
            // leaves center null and raises RETWASHPROF-011.
            SketchArc sketchArc = arc as SketchArc;
            SketchPoint center = sketchArc == null ? null : sketchArc.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHPROF-011] Failed to resolve a retaining washer arc center.");
            }
            return center;
        }
    }

    /// <summary>
    /// Holds a feature together with the configurations in which it participates.
    /// </summary>
    internal sealed class ConfiguredFeature
    {
        /// <summary>
        /// Copies configurations into a new list, so later changes to the caller's sequence do not
        /// alter this entry; a null sequence makes the List constructor throw
        /// ArgumentNullException. The feature itself is not checked here, but SetSuppression
        /// rejects a null one.
        /// </summary>
        public ConfiguredFeature(Feature feature, IEnumerable<string> configurations)
        {
            Feature = feature;
            Configurations = new List<string>(configurations);
        }

        public Feature Feature { get; private set; }

        public List<string> Configurations { get; private set; }
    }

    /// <summary>
    /// Creates model configurations and sets the feature suppression of each configuration.
    /// </summary>
    internal static class ModelConfigurationBuilder
    {
        /// <summary>
        /// Applies the supplied series configurations, rebuilding after each activation.
        /// </summary>
        /// <param name="model">The part model containing the configurations.</param>
        /// <param name="configurationNames">The series names, in the order to generate.</param>
        /// <param name="features">The model features and their configuration usage.</param>
        public static void ApplyConfigurations(
            ModelDoc2 model,
            IList<string> configurationNames,
            IList<ConfiguredFeature> features)
        {
            // Parts with no list or a single name are left unchanged, and the active configuration
            // keeps its current name.
            if (configurationNames == null || configurationNames.Count < 2)
            {
                return;
            }

            // Example: for ["A", "B", "C"] the active configuration is renamed A, then B and C are
            // added. Each is then activated, its features are set and it is rebuilt, and A is
            // shown again at the end.
            CreateConfigurations(model, configurationNames);
            foreach (string name in configurationNames)
            {
                ShowConfiguration(model, name);
                SetFeatureStates(features, name);
                // Rebuilds while this configuration is active, so its new suppression states reach
                // the geometry before the next activation.
                model.ForceRebuild3(false);
            }

            ShowConfiguration(model, configurationNames[0]);
        }

        /// <summary>
        /// Renames the active configuration and adds one configuration per remaining name.
        /// </summary>
        /// <param name="model">The part model containing the base configuration.</param>
        /// <param name="names">The desired configuration names, in order.</param>
        internal static void CreateConfigurations(ModelDoc2 model, IList<string> names)
        {
            // Reuses the existing active configuration for the first name instead of adding one,
            // so a part with n names ends with n configurations.
            Configuration active = model.ConfigurationManager.ActiveConfiguration;
            if (active == null)
            {
                throw new InvalidOperationException(
                    "[MODELCONFIG-001] The part has no active configuration.");
            }

            active.Name = names[0];
            for (int index = 1; index < names.Count; index++)
            {
                // A null result raises MODELCONFIG-002 naming the configuration; configurations
                // added before the failure remain in the part.
                if (model.AddConfiguration3(names[index], "", "", 0) == null)
                {
                    throw new InvalidOperationException(
                        "[MODELCONFIG-002] Failed to add the configuration: " + names[index] + ".");
                }
            }
        }

        /// <summary>
        /// Makes a configuration active by name.
        /// </summary>
        /// <param name="model">The part model.</param>
        /// <param name="name">The configuration name.</param>
        internal static void ShowConfiguration(ModelDoc2 model, string name)
        {
            if (!model.ShowConfiguration2(name))
            {
                throw new InvalidOperationException(
                    "[MODELCONFIG-003] Failed to activate the configuration: " + name + ".");
            }
        }

        private static void SetFeatureStates(IList<ConfiguredFeature> features, string name)
        {
            // Runs three passes: suppress the features not used by this configuration, unsuppress
            // the ones listed for it, then suppress the unused ones again. After the unsuppress
            // pass, every unlisted feature therefore ends up suppressed in this configuration.
            SuppressUnusedFeatures(features, name);
            foreach (ConfiguredFeature item in features)
            {
                if (item.Configurations.Contains(name))
                {
                    SetSuppression(item.Feature, name, false);
                }
            }
            SuppressUnusedFeatures(features, name);
        }

        private static void SuppressUnusedFeatures(IList<ConfiguredFeature> features, string name)
        {
            // Walks from the last entry to the first. Contains compares names with default,
            // case-sensitive string equality, so "a" and "A" count as different configurations.
            for (int index = features.Count - 1; index >= 0; index--)
            {
                if (!features[index].Configurations.Contains(name))
                {
                    SetSuppression(features[index].Feature, name, true);
                }
            }
        }

        /// <summary>
        /// Suppresses the feature only in whichever configuration is active; with no active
        /// configuration it throws MODELCONFIG-006 before touching the feature.
        /// </summary>
        public static void SuppressInActiveConfiguration(ModelDoc2 model, Feature feature)
        {
            Configuration configuration = model.ConfigurationManager.ActiveConfiguration;
            if (configuration == null)
            {
                throw new InvalidOperationException(
                    "[MODELCONFIG-006] The part has no active configuration.");
            }
            SetSuppression(feature, configuration.Name, true);
        }

        private static void SetSuppression(Feature feature, string configuration, bool isSuppressed)
        {
            if (feature == null)
            {
                throw new ArgumentNullException(
                    "feature",
                    "[MODELCONFIG-004] Feature is required to set its suppression.");
            }

            // A one-element name array, used both to read and to change the state, with
            // swSpecifyConfiguration so that only this configuration is affected.
            string[] configurationNames = new[] { configuration };
            // Returns without calling SolidWorks when the feature already has the requested state.
            if (IsSuppressed(feature, configurationNames) == isSuppressed)
            {
                return;
            }

            feature.SetSuppression2(
                (int)(isSuppressed ? swFeatureSuppressionAction_e.swSuppressFeature : swFeatureSuppressionAction_e.swUnSuppressFeature),
                (int)swInConfigurationOpts_e.swSpecifyConfiguration,
                configurationNames);
            // Reads the state again after the change and throws MODELCONFIG-005 if it still
            // differs, so a silent API failure does not pass unnoticed.
            if (IsSuppressed(feature, configurationNames) != isSuppressed)
            {
                throw new InvalidOperationException(
                    "[MODELCONFIG-005] Failed to set the suppression of the feature: " +
                        feature.Name + " in the configuration: " + configuration + ".");
            }
        }

        private static bool IsSuppressed(Feature feature, string[] configurationNames)
        {
            // Only the first returned status is used. A null or empty result counts as not
            // suppressed, so an unsuppress request then returns early, while a suppress request is
            // attempted and throws if the state still cannot be read.
            Array statuses = feature.IsSuppressed2(
                (int)swInConfigurationOpts_e.swSpecifyConfiguration,
                configurationNames) as Array;
            return statuses != null && statuses.Length > 0 && Convert.ToBoolean(statuses.GetValue(0));
        }
    }

    /// <summary>
    /// Creates drywall screw bodies and cuts from sketched contours.
    /// </summary>
    internal static class PlasterboardScrewBodyBuilder
    {
        /// <summary>
        /// Angles are in radians; 2π gives a full 360° revolve or pattern span.
        /// </summary>
        private const double FullRevolution = 2.0 * Math.PI;
        /// <summary>
        /// Selection marks passed to AppendSelection for the axis and for the seed feature before
        /// the circular pattern is created.
        /// </summary>
        private const int PatternAxisMark = 1;
        private const int PatternFeatureMark = 4;
        /// <summary>
        /// With the span of FullRevolution and equal spacing, two instances sit 180° apart.
        /// </summary>
        private const int FluteCount = 2;
        private const string ProfileOperation = "Profile";
        private const string CutOperation = "Cut";

        /// <summary>
        /// Creates the core or the body by revolving its outline about the screw axis.
        /// </summary>
        public static Feature CreateBody(
            SldWorks application,
            ModelDoc2 model,
            PlasterboardScrewGeometry geometry,
            PlasterboardScrewBodyKind kind,
            Feature axis)
        {
            // Core and body share the same sketch and revolve path; kind only picks the outline
            // and the sketch and feature names.
            bool isCore = kind == PlasterboardScrewBodyKind.Core;
            ScrewBuildTools.OpenSketch(model, 0);
            string profileName = SketchDefinitionTools.SetActiveSketchName(
                model,
                isCore ? "CoreProfile" : "BodyProfile");

            List<ScrewOutlineSegment> contour = PlasterboardScrewOutline.GetBodyOutline(geometry, kind);
            // segments keeps the outline's order, so segments[i] was drawn from contour[i];
            // ConstrainBody receives both lists and can pair them by index.
            SketchSegment[] segments = DrawOutline(model.SketchManager, contour);
            // The centre line runs along the x axis from the origin to x = TipX and is passed to
            // the constraint step together with the outline.
            SketchSegment axisLine = CreateAxisLine(model.SketchManager, geometry.TipX);
            PlasterboardScrewSketchConstraints.ConstrainBody(application, model, geometry, contour, segments, axisLine);
            SketchDefinitionTools.TraceIncompleteDefinition(model, profileName);
            Feature sketch = ScrewBuildTools.CloseSketch(model);

            // The revolve uses the current selection: the closed sketch first, then the screw axis
            // appended to it.
            ScrewBuildTools.SelectSketch(model, sketch, 0);
            ScrewBuildTools.AppendSelection(axis, 16);
            Feature body = RevolveBody(model);
            SketchDefinitionTools.SetFeatureName(model, body, isCore ? "CoreRevolve" : "BodyRevolve");
            // Clears the selection so the sketch and axis picks do not leak into the next feature
            // call.
            model.ClearSelection2(true);
            return body;
        }

        private static Feature RevolveBody(ModelDoc2 model)
        {
            // Revolves one direction as a solid through FullRevolution with a blind end, producing
            // a closed body of revolution; a null result raises DRYWALLBODY-001.
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                0,
                FullRevolution,
                0,
                false,
                false,
                0,
                0,
                0,
                0,
                0,
                true,
                true,
                true);
            if (feature == null)
            {
                throw new InvalidOperationException("[DRYWALLBODY-001] Failed to revolve the drywall screw body.");
            }
            return feature;
        }

        private static SketchSegment[] DrawOutline(
            SketchManager sketchManager,
            List<ScrewOutlineSegment> outline)
        {
            SketchSegment[] segments = new SketchSegment[outline.Count];
            // Segments are created inside the BuildGeometry callback. A null segment throws from
            // within the callback, so the error escapes at the first segment that fails to draw.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
            {
                for (int index = 0; index < outline.Count; index++)
                {
                    segments[index] = DrawSegment(sketchManager, outline[index]);
                    if (segments[index] == null)
                    {
                        throw new InvalidOperationException("[DRYWALLBODY-002] Failed to create the drywall screw profile.");
                    }
                }
            });
            return segments;
        }

        private static SketchSegment CreateAxisLine(SketchManager sketchManager, double length)
        {
            SketchSegment line = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { line = sketchManager.CreateCenterLine(0.0, 0.0, 0.0, length, 0.0, 0.0); });
            if (line == null)
            {
                throw new InvalidOperationException(
                    "[DRYWALLBODY-007] Failed to create the drywall screw axis line.");
            }
            return line;
        }

        private static SketchSegment DrawSegment(
            SketchManager sketchManager,
            ScrewOutlineSegment segment)
        {
            // Sketch coordinates are 2D, so every z value is 0.
            if (!segment.IsArc)
            {
                return sketchManager.CreateLine(
                    segment.StartX,
                    segment.StartY,
                    0,
                    segment.EndX,
                    segment.EndY,
                    0);
            }

            // Arcs use a centre, a start and an end point, with ArcDirection choosing which way
            // the arc turns between them.
            return sketchManager.CreateArc(
                segment.CenterX,
                segment.CenterY,
                0,
                segment.StartX,
                segment.StartY,
                0,
                segment.EndX,
                segment.EndY,
                0,
                segment.ArcDirection);
        }

        /// <summary>
        /// Cuts the conic point by revolving its profile about the screw axis.
        /// </summary>
        public static Feature CutSharpPoint(
            SldWorks application,
            ModelDoc2 model,
            PlasterboardScrewGeometry geometry,
            Feature axis)
        {
            // The same points array is used to draw the profile and is passed to the constraint
            // callback, so constraints can refer to the drawn corners.
            double[][] points = PlasterboardScrewOutline.GetPointCutProfile(geometry);
            Feature sketch = SketchClosedProfile(
                model,
                0,
                points,
                "PointProfile",
                delegate(SketchSegment[] sides)
                {
                    PlasterboardScrewSketchConstraints.ConstrainPointCut(application, model, sides, points);
                });
            ScrewBuildTools.SelectSketch(model, sketch, 0);
            ScrewBuildTools.AppendSelection(axis, 16);
            // Cuts through a full revolution about the selected axis, using the sketch and axis
            // selected just before.
            Feature feature = model.FeatureManager.FeatureRevolveCut2(
                FullRevolution,
                false,
                0.0,
                0,
                0,
                true,
                true,
                false,
                false,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException("[DRYWALLBODY-003] Failed to cut the drywall screw point.");
            }
            SketchDefinitionTools.SetFeatureName(model, feature, "PointCut");
            model.ClearSelection2(true);
            return feature;
        }

        /// <summary>
        /// Cuts the two wings of the cross recess.
        /// </summary>
        /// <param name="application">The active SolidWorks application.</param>
        /// <param name="model">The active part document.</param>
        /// <param name="geometry">The model geometry.</param>
        /// <param name="nameSuffix">The conditional catalogue suffix, or an empty value.</param>
        public static List<Feature> CutRecess(
            SldWorks application,
            ModelDoc2 model,
            PlasterboardScrewGeometry geometry,
            string nameSuffix)
        {
            // Wing 1 is sketched on plane index 0 and wing 2 on plane index 1; the wing number
            // comes from the count of features already cut, giving 1 and then 2.
            int[] wingPlanes = { 0, 1 };
            List<Feature> features = new List<Feature>();
            foreach (int planeIndex in wingPlanes)
            {
                int wingNumber = features.Count + 1;
                Feature feature = CutRecessWing(
                    application,
                    model,
                    geometry,
                    planeIndex,
                    GetWingName(wingNumber, ProfileOperation, nameSuffix));
                // The sketch gets the Profile name and the cut gets the Cut name, both built from
                // the same wing number and suffix.
                SketchDefinitionTools.SetFeatureName(
                    model,
                    feature,
                    GetWingName(wingNumber, CutOperation, nameSuffix));
                features.Add(feature);
            }
            return features;
        }

        /// <summary>
        /// Appends the suffix after the indexed name; an empty suffix leaves the name as
        /// GetIndexedName returns it.
        /// </summary>
        private static string GetWingName(
            int number,
            string operation,
            string nameSuffix)
        {
            return StandardFeatureNames.GetIndexedName(
                    "RecessWing",
                    number,
                    operation) +
                nameSuffix;
        }

        private static Feature CutRecessWing(
            SldWorks application,
            ModelDoc2 model,
            PlasterboardScrewGeometry geometry,
            int planeIndex,
            string sketchName)
        {
            // Both wings use the same profile points, so they differ only by the plane they are
            // sketched on.
            double[][] points = PlasterboardScrewOutline.GetRecessWingProfile(geometry);
            Feature sketch = SketchClosedProfile(
                model,
                planeIndex,
                points,
                sketchName,
                delegate(SketchSegment[] sides)
                {
                    PlasterboardScrewSketchConstraints.ConstrainRecessWing(application, model, sides, points);
                });
            ScrewBuildTools.SelectSketch(model, sketch, 0);
            // The cut runs in both directions from the sketch plane, each to this blind depth.
            // Example: a RecessWingWidth of 0.002 gives 0.001 on each side, so the wing is 0.002
            // thick in total.
            double depth = geometry.RecessWingWidth / 2.0;
            Feature feature = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                depth,
                depth,
                false,
                false,
                false,
                false,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException("[DRYWALLBODY-004] Failed to cut the cross recess.");
            }
            model.ClearSelection2(true);
            return feature;
        }

        /// <summary>
        /// Cuts one drill flute and patterns it about the screw axis.
        /// </summary>
        /// <param name="application">The active SolidWorks application.</param>
        /// <param name="model">The active part document.</param>
        /// <param name="geometry">The model geometry.</param>
        /// <param name="axis">The screw axis feature.</param>
        /// <param name="nameSuffix">The conditional catalogue suffix, or an empty value.</param>
        public static List<Feature> CutFlutes(
            SldWorks application,
            ModelDoc2 model,
            PlasterboardScrewGeometry geometry,
            Feature axis,
            string nameSuffix)
        {
            double[][] points = PlasterboardScrewOutline.GetFluteProfile(geometry);
            Feature sketch = SketchClosedProfile(
                model,
                0,
                points,
                "DrillFluteProfile" + nameSuffix,
                delegate(SketchSegment[] sides)
                {
                    PlasterboardScrewSketchConstraints.ConstrainFlute(application, model, sides, points);
                });
            ScrewBuildTools.SelectSketch(model, sketch, 0);
            Feature flute = CutFlute(model);
            SketchDefinitionTools.SetFeatureName(model, flute, "DrillFluteCut" + nameSuffix);
            Feature pattern = PatternFlute(model, flute, axis);
            SketchDefinitionTools.SetFeatureName(model, pattern, "DrillFlutePattern" + nameSuffix);
            return new List<Feature> { flute, pattern };
        }

        private static Feature CutFlute(ModelDoc2 model)
        {
            // Cuts in one direction only, through all material from the sketch plane.
            Feature feature = model.FeatureManager.FeatureCut4(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondBlind,
                0,
                0,
                false,
                false,
                false,
                false,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                (int)swStartConditions_e.swStartSketchPlane,
                0,
                false,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException("[DRYWALLBODY-005] Failed to cut the drill point flute.");
            }
            return feature;
        }

        private static Feature PatternFlute(ModelDoc2 model, Feature flute, Feature axis)
        {
            // Clears any previous picks so the pattern sees only the axis and the flute, each
            // under its own mark.
            model.ClearSelection2(true);
            ScrewBuildTools.AppendSelection(axis, PatternAxisMark);
            ScrewBuildTools.AppendSelection(flute, PatternFeatureMark);
            // Creates FluteCount equally spaced instances across FullRevolution; a null result
            // raises DRYWALLBODY-006.
            Feature pattern = model.FeatureManager.FeatureCircularPattern4(
                FluteCount,
                FullRevolution,
                false,
                "NULL",
                false,
                true,
                false);
            if (pattern == null)
            {
                throw new InvalidOperationException(
                    "[DRYWALLBODY-006] Failed to pattern the drill point flute.");
            }
            model.ClearSelection2(true);
            return pattern;
        }

        /// <summary>
        /// Shared sketch sequence for the cut profiles: open a sketch on the given plane, name it,
        /// draw the closed point profile, run the caller's constraints on the drawn sides, report
        /// any incomplete definition, then close and return the sketch feature.
        /// </summary>
        private static Feature SketchClosedProfile(
            ModelDoc2 model,
            int planeIndex,
            double[][] points,
            string sketchName,
            Action<SketchSegment[]> constrain)
        {
            ScrewBuildTools.OpenSketch(model, planeIndex);
            string profileName = SketchDefinitionTools.SetActiveSketchName(model, sketchName);
            SketchSegment[] sides = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, points);
            constrain(sides);
            SketchDefinitionTools.TraceIncompleteDefinition(model, profileName);
            return ScrewBuildTools.CloseSketch(model);
        }
    }
}
