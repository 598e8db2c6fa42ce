/*
 * Builds a plasterboard screw part document in the running CAD application, with one configuration
 * per requested thread display. The geometry is computed and validated first, so bad parameters
 * throw before any document is created. Nominal-diameter features are then built for the cosmetic
 * and helix displays, and a core body with real thread turns is built for the full-thread display.
 * Each feature is paired with the configuration names that use it, and ModelConfigurationBuilder
 * then applies that mapping once all features exist. ScrewBuild bundles the application, document,
 * geometry and axis that every build step needs.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class PlasterboardScrewModelGenerator
    {
        /// <summary>
        /// Name suffix that separates the recess and flute cuts of the full-thread core from those
        /// of the nominal body.
        /// </summary>
        private const string CoreCutSuffix = "FullThread";

        public ModelDoc2 GeneratePlasterboardScrew(SldWorks application,
            StandardProductParameters parameters,
            IList<ScrewThreadDisplay> threadDisplays)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[DRYWALLGEN-001] SolidWorks application is not connected.");
            }

            // Parameter errors throw here, before the document is created, so a failed request
            // leaves no empty part open.
            var geometry = PlasterboardScrewGeometry.Create(parameters);
            var displays = ScrewThreadDisplays.GetBuildDisplays(threadDisplays);
            var model = CreatePartDocument(application);
            var axis = ScrewBuildTools.CreateAxis(model, "ScrewAxis");
            var features = BuildThreadDisplays(application, model, geometry, axis, displays);
            // Configurations are applied only after every feature has been created and paired with
            // its user configurations.
            ModelConfigurationBuilder.ApplyConfigurations(model, GetConfigurationNames(displays), features);
            AddUnderHeadPlane(model, geometry, displays);
            model.ViewZoomtofit2();
            return model;
        }

        private static void AddUnderHeadPlane(ModelDoc2 model,
            PlasterboardScrewGeometry geometry, List<ScrewThreadDisplay> displays)
        {
            // The plane is added only when several configurations exist and the length is measured
            // from the underside (wafer or pan), so it marks the reference where ScrewLength
            // starts.
            if (displays.Count < 2 || !geometry.IsLengthUnderHead)
            {
                return;
            }
            ScrewBuildTools.CreateSectionPlane(model, geometry.ShankStartX, "UnderHeadPlane");
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // Uses the user's default part template; an empty setting throws instead of letting
            // NewDocument run without one.
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException("[DRYWALLGEN-002] Default SolidWorks part template is not configured.");
            }

            var model = application.NewDocument(template, 0, 0.0, 0.0) as ModelDoc2;
            if (model == null)
            {
                throw new InvalidOperationException("[DRYWALLGEN-003] Failed to create a new SolidWorks part document.");
            }
            return model;
        }

        private static List<string> GetConfigurationNames(List<ScrewThreadDisplay> displays)
        {
            var names = new List<string>();
            foreach (ScrewThreadDisplay display in displays)
            {
                names.Add(ScrewThreadDisplays.GetConfigurationName(display));
            }
            return names;
        }

        /// <summary>
        /// Builds the nominal displays first and the full-thread display second, and returns every
        /// feature with the configurations that keep it.
        /// </summary>
        private static List<ConfiguredFeature> BuildThreadDisplays(SldWorks application,
            ModelDoc2 model, PlasterboardScrewGeometry geometry, Feature axis,
            List<ScrewThreadDisplay> displays)
        {
            var features = new List<ConfiguredFeature>();
            var thread = geometry.CreateThreadDefinition();
            var build = new ScrewBuild(application, model, geometry, axis);
            var nominal = BuildNominalDisplays(build, thread, displays, features);
            if (!displays.Contains(ScrewThreadDisplay.FullThread))
            {
                return features;
            }

            // The nominal body is suppressed in the active configuration before the full-thread
            // features are built, so the core and thread turns are created without it present.
            if (nominal != null)
            {
                ModelConfigurationBuilder.SuppressInActiveConfiguration(model, nominal);
            }
            BuildThreadTurns(build, thread, features);
            return features;
        }

        /// <summary>
        /// Returns the nominal body, or null when neither the cosmetic display nor the helix
        /// display is requested. The body and its head and point cuts are shared by both displays,
        /// while the cosmetic thread and the helix curves each belong only to their own
        /// configuration.
        /// </summary>
        private static Feature BuildNominalDisplays(ScrewBuild build,
            ScrewThreadDefinition thread, List<ScrewThreadDisplay> displays,
            List<ConfiguredFeature> features)
        {
            List<string> users = GetConfigurationUsers(displays,
                ScrewThreadDisplay.Cosmetic, ScrewThreadDisplay.HelixCurve);
            if (users.Count == 0)
            {
                return null;
            }

            Feature body = PlasterboardScrewBodyBuilder.CreateBody(build.Application,
                build.Model, build.Geometry, PlasterboardScrewBodyKind.Nominal, build.Axis);
            features.Add(new ConfiguredFeature(body, users));
            // An empty suffix keeps the nominal cut names plain, unlike the suffixed cuts of the
            // full-thread core.
            AddFeatures(features, CutHeadAndPoint(build, ""), users);

            if (displays.Contains(ScrewThreadDisplay.Cosmetic))
            {
                AddFeatures(features,
                    new[] { ScrewThreadBuilder.AddCosmeticThread(build.Model, thread) },
                    GetConfigurationUsers(displays, ScrewThreadDisplay.Cosmetic));
            }
            if (displays.Contains(ScrewThreadDisplay.HelixCurve))
            {
                AddFeatures(features,
                    ScrewThreadBuilder.AddHelixCurves(build.Application, build.Model, thread),
                    GetConfigurationUsers(displays, ScrewThreadDisplay.HelixCurve));
            }
            return body;
        }

        /// <summary>
        /// Every feature here belongs only to the full-thread configuration. The order is core
        /// body, thread turns, sharp-point cut for sharp points, then recess and flutes.
        /// </summary>
        private static void BuildThreadTurns(ScrewBuild build,
            ScrewThreadDefinition thread, List<ConfiguredFeature> features)
        {
            var users = new List<string>
            {
                ScrewThreadDisplays.GetConfigurationName(ScrewThreadDisplay.FullThread)
            };
            var built = new List<Feature>
            {
                PlasterboardScrewBodyBuilder.CreateBody(build.Application,
                    build.Model, build.Geometry, PlasterboardScrewBodyKind.Core, build.Axis)
            };
            built.AddRange(ScrewThreadBuilder.AddThreadTurns(build.Application, build.Model, thread));
            if (build.Geometry.Point == PlasterboardScrewPoint.Sharp)
            {
                // The core outline runs to the tip with a flat end, so a sharp point is formed by
                // this cut after the thread turns exist.
                built.Add(PlasterboardScrewBodyBuilder.CutSharpPoint(build.Application,
                    build.Model, build.Geometry, build.Axis));
            }
            built.AddRange(CutHeadAndPoint(build, CoreCutSuffix));
            AddFeatures(features, built, users);
        }

        /// <summary>
        /// The cross recess is always cut; flutes are added only for drill points.
        /// </summary>
        private static List<Feature> CutHeadAndPoint(ScrewBuild build, string nameSuffix)
        {
            List<Feature> cuts = PlasterboardScrewBodyBuilder.CutRecess(build.Application,
                build.Model, build.Geometry, nameSuffix);
            if (build.Geometry.Point == PlasterboardScrewPoint.Drill)
            {
                cuts.AddRange(PlasterboardScrewBodyBuilder.CutFlutes(build.Application,
                    build.Model, build.Geometry, build.Axis, nameSuffix));
            }
            return cuts;
        }

        private static void AddFeatures(List<ConfiguredFeature> features,
            IEnumerable<Feature> built, List<string> users)
        {
            foreach (Feature feature in built)
            {
                features.Add(new ConfiguredFeature(feature, users));
            }
        }

        /// <summary>
        /// Returns configuration names in the order of the candidates, skipping any display that
        /// was not requested; an empty list means no configuration uses the feature.
        /// </summary>
        private static List<string> GetConfigurationUsers(List<ScrewThreadDisplay> displays,
            params ScrewThreadDisplay[] candidates)
        {
            var names = new List<string>();
            foreach (ScrewThreadDisplay candidate in candidates)
            {
                if (displays.Contains(candidate))
                {
                    names.Add(ScrewThreadDisplays.GetConfigurationName(candidate));
                }
            }
            return names;
        }

        /// <summary>
        /// Immutable holder that groups the four references passed to every build step.
        /// </summary>
        private sealed class ScrewBuild
        {
            public ScrewBuild(SldWorks application, ModelDoc2 model,
                PlasterboardScrewGeometry geometry, Feature axis)
            {
                Application = application;
                Model = model;
                Geometry = geometry;
                Axis = axis;
            }

            public SldWorks Application { get; private set; }
            public ModelDoc2 Model { get; private set; }
            public PlasterboardScrewGeometry Geometry { get; private set; }
            public Feature Axis { get; private set; }
        }
    }
}
