/*
 * Fills a part-validity report by appending to its lists and setting its flags, never clearing
 * anything already there. Read optionally forces a rebuild, then collects capped fault codes for
 * each body, walks the feature tree with subfeatures for features that carry an error code, and
 * copies the What's Wrong list. Validity is decided only after all three lists are filled. A
 * warning is added when the rebuild call returned false yet nothing in those lists marks the part
 * invalid.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>
    /// Reports whether a part is valid: the geometry faults of every body, the feature tree's errors and the What's Wrong list,
    /// optionally after a forced rebuild.
    /// </summary>
    internal static class PartGeometryCheckReader
    {
        private const int MaximumFaultsPerBody = 50;   // A broken blend can report thousands of faults; the count says how many.

        public static void Read(ModelingPartSession session, bool rebuild, PartGeometryInspectionReport report)
        {
            // Starts true, so when no rebuild is requested the unexplained-rebuild warning at the
            // end cannot fire.
            bool rebuildCompleted = true;
            if (rebuild)
                rebuildCompleted = session.Document.ForceRebuild3(false);
            // IsRebuilt records that a rebuild was requested, not that it succeeded; the call's
            // result only feeds the final warning.
            report.IsRebuilt = rebuild;

            List<Body2> bodies = ModelingTopologyLocator.GetBodies(session.Part);
            // With no bodies there are no body faults, so the part can still come out valid; the
            // warning is the only sign of the empty part.
            if (bodies.Count == 0)
                report.Warnings.Add("[PARTCHECK-002] The part has no visible solid or surface bodies.");
            foreach (Body2 body in bodies)
                report.BodyFaults.Add(ReadFaults(body));

            AddFeatureErrors(session.Document, report.FeatureErrors);
            AddWhatsWrong(session.Document, report);
            // Must run after the body, feature and What's Wrong lists are filled, because it reads
            // all three.
            report.IsValid = IsValid(report);
            // When the part is already invalid the listed faults explain the failed rebuild, so
            // the extra warning is only needed when nothing else does.
            if (!rebuildCompleted && report.IsValid)
                AddUnexplainedRebuildWarning(report);
        }

        private static void AddUnexplainedRebuildWarning(PartGeometryInspectionReport report)
        {
            report.Warnings.Add("[PARTCHECK-001] SolidWorks reported that the forced rebuild failed, but no body or feature " +
                "reports an error. Check the part in SolidWorks.");
        }

        /// <summary>
        /// Any body fault makes the part invalid, but entries in the feature and What's Wrong lists
        /// count only when ModelingFeatureTools.HasRebuildError accepts them, so an entry can be
        /// listed without affecting validity.
        /// </summary>
        private static bool IsValid(PartGeometryInspectionReport report)
        {
            foreach (PartBodyFaultInfo fault in report.BodyFaults)
                if (fault.FaultCount > 0)
                    return false;
            foreach (ModelingFeatureInfo error in report.FeatureErrors)
                if (ModelingFeatureTools.HasRebuildError(error))
                    return false;
            foreach (ModelingFeatureInfo candidate in report.WhatsWrong)
                if (ModelingFeatureTools.HasRebuildError(candidate))
                    return false;
            return true;
        }

        private static PartBodyFaultInfo ReadFaults(Body2 body)
        {
            PartBodyFaultInfo info = new PartBodyFaultInfo { BodyName = body.Name ?? "" };
            // A check result that is not a FaultEntity, including null, is taken as zero faults.
            FaultEntity faults = body.Check3 as FaultEntity;
            info.FaultCount = faults == null ? 0 : faults.Count;
            // FaultCount keeps the full number while Faults holds at most the first 50; for 1200
            // faults the list has 50 entries and FaultCount stays 1200.
            for (int index = 0; index < info.FaultCount && index < MaximumFaultsPerBody; index++)
            {
                int code = faults.get_ErrorCode(index);
                info.Faults.Add(new PartFaultInfo
                {
                    Code = code,
                    Name = Enum.GetName(typeof(swFaultEntityErrorCode_e), code) ?? "fault " + code
                });
            }
            return info;
        }

        private static void AddFeatureErrors(ModelDoc2 document, List<ModelingFeatureInfo> errors)
        {
            // Keyed by feature name with exact, case-sensitive matching, so a name reached twice
            // in the walk is reported only once.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            // Only top-level features are walked here; subfeatures are reached by the recursion in
            // AddFeatureError.
            for (Feature feature = document.FirstFeature() as Feature; feature != null; feature = feature.GetNextFeature() as Feature)
                AddFeatureError(feature, seen, errors);
        }

        private static void AddFeatureError(Feature feature, HashSet<string> reported, List<ModelingFeatureInfo> errors)
        {
            bool isWarning;
            // The warning flag is discarded: any code other than none, warning or error, puts the
            // feature forward for the list.
            if (feature.GetErrorCode2(out isWarning) != (int)swFeatureError_e.swFeatureErrorNone)
                AddReportedError(feature, reported, errors);

            // Subfeatures are checked whether or not their parent had an error, to any depth of
            // nesting.
            for (Feature sub = feature.GetFirstSubFeature() as Feature; sub != null; sub = sub.GetNextSubFeature() as Feature)
                AddFeatureError(sub, reported, errors);
        }

        private static void AddReportedError(Feature feature, HashSet<string> reported, List<ModelingFeatureInfo> errors)
        {
            ModelingFeatureInfo error = ModelingFeatureTools.GetInfo(feature);
            // A feature GetInfo cannot describe is skipped, and its name is not marked as seen.
            if (error == null || reported.Contains(error.Name))
                return;
            reported.Add(error.Name);
            errors.Add(error);
        }

        private static void AddWhatsWrong(ModelDoc2 document, PartGeometryInspectionReport report)
        {
            // The count is checked first so the arrays are only fetched when there is something to
            // list.
            if (document.Extension.GetWhatsWrongCount() <= 0)
                return;

            object entities;
            object codes;
            object warnings;
            if (!document.Extension.GetWhatsWrong(out entities, out codes, out warnings))
                return;

            object[] items = entities as object[];
            int[] errorCodes = codes as int[];
            bool[] warningFlags = warnings as bool[];
            // Entities and codes are required; the warning flags are optional and a missing flag
            // is read as false.
            if (items == null || errorCodes == null)
                return;
            // The shorter of the two arrays bounds the loop, so unmatched trailing entries are
            // dropped.
            for (int index = 0; index < items.Length && index < errorCodes.Length; index++)
            {
                bool isWarning = warningFlags != null && index < warningFlags.Length && warningFlags[index];
                // An entity that is not a Feature still yields an entry, with empty name and type.
                report.WhatsWrong.Add(CreateWhatsWrongItem(items[index] as Feature, errorCodes[index], isWarning));
            }
        }

        private static ModelingFeatureInfo CreateWhatsWrongItem(Feature feature, int code, bool isWarning)
        {
            return new ModelingFeatureInfo
            {
                Name = feature == null ? "" : (feature.Name ?? ""),
                TypeName = feature == null ? "" : (feature.GetTypeName2() ?? ""),
                ErrorCode = code,
                ErrorName = ModelingFeatureTools.GetErrorName(code),
                IsWarning = code != (int)swFeatureError_e.swFeatureErrorNone && isWarning,
                IsSuppressed = feature != null && feature.IsSuppressed()
            };
        }
    }
}
