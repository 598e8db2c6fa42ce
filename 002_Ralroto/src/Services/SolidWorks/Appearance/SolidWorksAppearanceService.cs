/*
 * Reads a document's appearance and, when the request carries a color, applies that color and
 * checks the result. A write first records the physical materials, the transparency currently
 * shown and the faces whose appearance outranks the report scope. It then applies one single-color
 * render material to the target in the context's display state and optionally recolors those
 * override faces. Finally it reads again and checks color, transparency and materials. After each
 * call the context is disposed, face entities are cleared from the report, and a garbage
 * collection runs.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks;
using ralroto.Services.Colors;

namespace ralroto.Services.SolidWorks.Appearance
{
    internal sealed class SolidWorksAppearanceService
    {
        /// <summary>
        /// With 0.5 requested, a re-read of 0.5004 passes and 0.5006 fails.
        /// </summary>
        private const double TransparencyTolerance = 0.0005;

        public AppearanceReport Execute(SldWorks application, AppearanceRequest request)
        {
            try
            {
                return ExecuteWithoutComObjects(() => AppearanceContext.Open(application, request));
            }
            finally
            {
                // This runs after the worker's frame is gone, even when the work threw, so
                // finalizers can release COM wrappers that the context and report held.
                ReleaseComObjects();
            }
        }

        public AppearanceReport Execute(SldWorks application, ModelDoc2 document, AppearanceRequest request)
        {
            try
            {
                return ExecuteWithoutComObjects(() => AppearanceContext.Open(application, document, request));
            }
            finally
            {
                ReleaseComObjects();
            }
        }

        /// <summary>
        /// NoInlining keeps the context and report locals in a separate frame, so they are out of
        /// scope when the caller's finally block forces a collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppearanceReport ExecuteWithoutComObjects(Func<AppearanceContext> openContext)
        {
            using (var context = openContext())
            {
                var report = Execute(context);
                foreach (var face in report.Faces)
                {
                    // Face entities are COM objects; clearing them keeps the returned report from
                    // holding them alive.
                    face.Entity = null;
                }

                return report;
            }
        }

        private static void ReleaseComObjects()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private AppearanceReport Execute(AppearanceContext context)
        {
            var report = new AppearanceReader(context).Read();
            return context.Request.Color.HasValue ? SetAppearance(context, report) : report;
        }

        private AppearanceReport SetAppearance(AppearanceContext context, AppearanceReport before)
        {
            // Snapshots come before any change. The material map is compared after the write, and
            // the transparency is reapplied so the color change keeps it. The override faces'
            // entities are the targets for a later recolor.
            var partMaterials = GetPhysicalMaterials(context);
            var color = context.Request.Color.Value;
            var transparency = GetShownTransparency(context, before);
            var overrides = before.Faces.Where(face => IsOverride(face, before)).ToList();

            try
            {
                ApplyColor(context, new object[] { context.Target }, color, transparency);

                if (context.Request.OverridePolicy == "recolor")
                {
                    RecolorOverrides(context, overrides, color);
                }

                context.Document.SetSaveFlag();
                context.Document.GraphicsRedraw2();
                var result = new AppearanceReader(context).Read();
                // An assigned-color mismatch throws, but override faces left unrecolored only make
                // Verified false.
                VerifyAssignedColor(result, color);
                if (transparency.HasValue)
                {
                    VerifyTransparency(GetTargetTransparency(context, result), transparency.Value);
                }

                VerifyPhysicalMaterials(context, partMaterials, result);
                result.Verified = IsColorMatching(result, color);
                result.RecoloredOverrides = context.Request.OverridePolicy == "recolor" ? overrides.Count : 0;
                return result;
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is COMException)
            {
                // These failures may follow partial changes, so the message tells callers to
                // re-read first; other exception types pass through unwrapped.
                throw CreateUpdateFailure(exception);
            }
        }

        private static InvalidOperationException CreateUpdateFailure(Exception exception) =>
            new InvalidOperationException(
                "Appearance update failed; partial unsaved changes may remain. Read the appearance before retrying. " +
                    exception.Message,
                exception);

        private static void ApplyColor(
            AppearanceContext context,
            object[] entities,
            Color color,
            double? transparency)
        {
            var appearance = CreateColorAppearance(context, color);
            if (transparency.HasValue)
            {
                appearance.Transparency = transparency.Value;
            }

            AddToDisplayState(context, appearance, entities);
        }

        private static void RecolorOverrides(
            AppearanceContext context,
            List<AppearanceFace> overrides,
            Color color)
        {
            // The appearance API also assigns transparency. Keep every override
            // group's original transparency instead of making a recolor clear it.
            foreach (var group in overrides.GroupBy(face => face.Appearance.Transparency))
            {
                // Faces at 0.2, 0.2 and 0.7 yield two render materials, one per value; faces with
                // null transparency share a null-keyed group.
                ApplyColor(
                    context,
                    group.Select(face => face.Entity).ToArray(),
                    color,
                    group.Key);
            }
        }

        private static double? GetShownTransparency(
            AppearanceContext context,
            AppearanceReport before)
        {
            // When the chosen source gives null, the document's material property values supply
            // the transparency.
            if (context.Target is ModelDoc2)
            {
                return before.PartTransparency;
            }

            var shown = context.Target is Face2
                ? before.Faces.FirstOrDefault()?.Appearance?.Transparency
                : before.Assigned?.Transparency;

            return shown ?? AppearanceReader.GetTransparency(context.Document.MaterialPropertyValues);
        }

        private static double? GetTargetTransparency(AppearanceContext context, AppearanceReport result) =>
            context.Target is ModelDoc2 ? result.PartTransparency : result.Assigned?.Transparency;

        private static RenderMaterial CreateColorAppearance(AppearanceContext context, Color color)
        {
            var appearance = context.Document.Extension.CreateRenderMaterial(string.Empty);
            if (appearance == null)
            {
                throw new InvalidOperationException("Could not create a color appearance.");
            }

            // ToWin32 packs blue-green-red and drops alpha, so (255, 0, 0) becomes 0x0000FF; all
            // three color slots get the same value.
            var value = ColorTranslator.ToWin32(color);
            appearance.PrimaryColor = value;
            appearance.SecondaryColor = value;
            appearance.TertiaryColor = value;
            return appearance;
        }

        private static void AddToDisplayState(
            AppearanceContext context,
            RenderMaterial appearance,
            object[] entities)
        {
            foreach (var entity in entities)
            {
                // Entities added before a rejection stay on this material, which is not yet
                // applied to the display state.
                if (!appearance.AddEntity(entity))
                {
                    throw new InvalidOperationException("SolidWorks rejected an appearance target.");
                }
            }

            if (!context.Document.Extension.AddDisplayStateSpecificRenderMaterial(
                    appearance,
                    (int)swDisplayStateOpts_e.swSpecifyDisplayState,
                    new[] { context.DisplayState },
                    out _,
                    out _))
            {
                throw new InvalidOperationException("SolidWorks did not apply the appearance to the requested display state.");
            }
        }

        private static bool IsOverride(AppearanceFace face, AppearanceReport report)
        {
            // With scope body (2), a face-level (4) or feature-level (3) appearance is an
            // override, and a body-level one is not.
            return face.Appearance != null && GetPriority(face.Appearance.Level) > GetPriority(report.Scope);
        }

        private static int GetPriority(string level)
        {
            // Unlisted levels, null included, rank 1, so an unrecognised scope makes every body-,
            // feature- or face-level appearance an override.
            switch (level)
            {
                case "face":
                    return 4;
                case "feature":
                    return 3;
                case "body":
                    return 2;
                default:
                    return 1;
            }
        }

        private static void VerifyAssignedColor(AppearanceReport result, Color expected)
        {
            if (!IsColorMatching(result.Assigned, expected))
            {
                throw new InvalidOperationException("The assigned color could not be verified.");
            }
        }

        /// <summary>
        /// An empty face list matches on the assignment alone.
        /// </summary>
        internal static bool IsColorMatching(AppearanceReport report, Color expected) =>
            IsColorMatching(report.Assigned, expected) &&
            report.Faces.All(face => IsColorMatching(face.Appearance, expected));

        /// <summary>
        /// Packed ARGB comparison makes Color.Red equal Color.FromArgb(255, 0, 0), unlike
        /// Color.Equals.
        /// </summary>
        private static bool IsColorMatching(AppearanceAssignment assignment, Color expected) =>
            assignment != null &&
            !assignment.HasTexture &&
            assignment.Color.HasValue &&
            assignment.Color.Value.ToArgb() == expected.ToArgb();

        // Any physical material change is a failed color-only operation.
        private static Dictionary<string, string> GetPhysicalMaterials(AppearanceContext context)
        {
            // One "part" entry plus one per body reference, each holding the material name and
            // database separated by a newline; a repeated body reference makes Add throw
            // ArgumentException.
            var part = (PartDoc)context.Document;
            var database = part.GetMaterialPropertyName2(context.Configuration.Name, out var material);
            var values = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["part"] = material + "\n" + database
            };
            var configuration = ((Array)context.Document.GetConfigurationNames()).Length == 1 ? "" : context.Configuration.Name;
            foreach (var value in AppearanceReader.GetItems(part.GetBodies2((int)swBodyType_e.swAllBodies, false)))
            {
                var body = (Body2)value;
                database = body.GetMaterialPropertyName(configuration, out material);
                values.Add(context.GetReference(body), material + "\n" + database);
            }

            return values;
        }

        private static void VerifyPhysicalMaterials(
            AppearanceContext context,
            Dictionary<string, string> before,
            AppearanceReport result)
        {
            // The failure is recorded on the report, then thrown and wrapped as an update failure.
            result.PhysicalMaterialUnchanged = AreMaterialsEqual(before, GetPhysicalMaterials(context));
            if (result.PhysicalMaterialUnchanged != true)
            {
                throw new InvalidOperationException("Physical material verification failed.");
            }
        }

        /// <summary>
        /// A body added, removed or given another material or database makes the maps unequal.
        /// </summary>
        private static bool AreMaterialsEqual(Dictionary<string, string> before, Dictionary<string, string> after) =>
            before.Count == after.Count && before.All(pair => after.TryGetValue(pair.Key, out var value) && value == pair.Value);

        private static void VerifyTransparency(double? actual, double expected)
        {
            if (!actual.HasValue || Math.Abs(actual.Value - expected) > TransparencyTolerance)
            {
                throw new InvalidOperationException("[APPEARSVC-005] The assigned transparency could not be verified.");
            }
        }
    }
}
