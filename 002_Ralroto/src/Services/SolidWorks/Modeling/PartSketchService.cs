/*
 * Serves sketch requests against the active part. Execute checks the request, opens a
 * ModelingPartSession and dispatches on the action to list, read, create, edit, frame or delete.
 * Create and frame open a new sketch on a planar reference and edit reopens an existing one; all
 * three close the sketch again in a finally block. Create deletes its temporary sketch when the
 * changes fail, while frame always deletes it. Changes run through TryApplyChanges in a fixed
 * order: deletions, then new entities, then relations and dimensions. Failures return a null
 * report with a coded error, and lesser problems become report warnings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    // Reads, creates, edits and deletes 2D sketches in the active part.
    internal sealed class PartSketchService
    {
        /// <summary>
        /// Caps the names quoted in a not-found error; longer lists end with '...'.
        /// </summary>
        const int MaximumListedNames = 30;

        public PartSketchReport Execute(SldWorks application, PartSketchRequest request, out string error)
        {
            // Checked before a session is opened, so a null request never reaches SolidWorks.
            if (request == null)
            {
                error = "[PARTSKETCH-001] Sketch request is required.";
                return null;
            }

            // When TryOpen fails it has already filled error, which is returned unchanged.
            ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
            if (session == null)
            {
                return null;
            }

            // Only these three exception types become coded errors; any other exception
            // propagates. InvalidOperationException includes the SKETCHBUILD-001 failure thrown by
            // the entity builder.
            try
            {
                return ExecuteRequest(session, request, out error);
            }
            catch (COMException exception)
            {
                error = "[PARTSKETCH-002] SolidWorks could not complete the sketch request. " + exception.Message;
                return null;
            }
            catch (InvalidOperationException exception)
            {
                error = "[PARTSKETCH-003] The sketch request failed. " + exception.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTSKETCH-004] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        static PartSketchReport ExecuteRequest(ModelingPartSession session, PartSketchRequest request, out string error)
        {
            // The report is built before dispatch so every action shares the action name and
            // document details; it is dropped when the action fails.
            PartSketchReport report = CreateReport(session, request);
            bool is_successful;
            switch (request.Action)
            {
                case PartSketchAction.List:
                    is_successful = SetListResult(session, request, report, out error); break;
                case PartSketchAction.Read:
                    is_successful = SetReadResult(session, request, report, out error); break;
                case PartSketchAction.Create:
                    is_successful = SetCreateResult(session, request, report, out error); break;
                case PartSketchAction.Edit:
                    is_successful = SetEditResult(session, request, report, out error); break;
                case PartSketchAction.Frame:
                    is_successful = SetFrameResult(session, request, report, out error); break;
                // Any action not matched above is handled as a delete.
                default:
                    is_successful = SetDeleteResult(session, request, report, out error); break;
            }

            return is_successful ? report : null;
        }

        static PartSketchReport CreateReport(ModelingPartSession session, PartSketchRequest request)
        {
            return new PartSketchReport
            {
                FeatureReport =
                {
                    Action = PartSketchRequest.GetActionName(request.Action),
                    DocumentName = session.DocumentName,
                    DocumentPath = session.DocumentPath,
                },
            };
        }

        static bool SetListResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            error = "";
            List<Feature> sketches = PartSketchReader.GetSketchFeatures(session.Document);
            // With Limit 10 and 12 sketches, 10 are listed and IsTruncated is true; a Limit of 0
            // lists none and flags truncation whenever a sketch exists.
            report.IsTruncated = sketches.Count > request.Limit;
            for (int index = 0; index < sketches.Count && index < request.Limit; index++)
            {
                report.Sketches.Add(PartSketchReader.ReadListItem(sketches[index]));
            }

            return true;
        }

        static bool SetReadResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            Feature sketch = FindSketch(session, request.Name, out error);
            if (sketch == null)
            {
                return false;
            }

            // No id map is passed here, unlike create and edit, which pass
            // registry.GetIdsByName().
            report.Sketch = PartSketchReader.Read(session.Application, sketch, null);
            return true;
        }

        static Feature FindSketch(ModelingPartSession session, string name, out string error)
        {
            error = "";
            // Sketches in the tree are tried first. Other features are looked up only to explain
            // why the name is not a usable sketch.
            Feature treeSketch = FindTreeSketch(session.Document, name);
            if (treeSketch != null)
            {
                return treeSketch;
            }

            Feature feature = ModelingSelection.FindFeature(session.Document, name);
            string featureType = (feature == null ? null : feature.GetTypeName2()) ?? "";
            // A 3D sketch gets its own message instead of being reported as an ordinary non-sketch
            // feature type.
            if (string.Equals(featureType, "3DProfileFeature", StringComparison.Ordinal))
            {
                error = "[PARTSKETCH-005] '" + name + "' is a 3D sketch. This tool works with 2D sketches only.";
                return null;
            }

            error = feature != null
                ? "[PARTSKETCH-006] '" + name + "' is a " + featureType + " feature, not a sketch."
                : "[PARTSKETCH-007] The part has no sketch '" + name + "'. Sketches: " + GetSketchNameList(session) + ".";
            return null;
        }

        static Feature FindTreeSketch(ModelDoc2 document, string name)
        {
            List<Feature> sketches = PartSketchReader.GetSketchFeatures(document);
            // An exact, case-sensitive match is preferred and a case-insensitive one is the
            // fallback, so Sketch1 wins over sketch1 when both exist.
            Feature sketch = sketches.Find(candidate => string.Equals(candidate.Name, name, StringComparison.Ordinal));
            return sketch ?? sketches.Find(candidate => string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        static string GetSketchNameList(ModelingPartSession session)
        {
            List<string> names = new List<string>();
            foreach (Feature feature in PartSketchReader.GetSketchFeatures(session.Document))
            {
                // The check runs before adding a name, so 30 sketches list all 30, while 31 or
                // more list the first 30 followed by '...'.
                if (names.Count == MaximumListedNames)
                {
                    names.Add("...");
                    break;
                }
                names.Add(feature.Name ?? "");
            }
            // A part without sketches gives 'none' instead of an empty list in the message.
            return names.Count == 0 ? "none" : string.Join(", ", names.ToArray());
        }

        static bool SetCreateResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            // Readiness is checked before any sketch is opened, so a refusal changes nothing in
            // the part.
            if (!session.IsReadyForFeature(out error))
            {
                return false;
            }

            string description;
            Sketch sketch = OpenNewSketch(session, request.Reference, out description, out error);
            if (sketch == null)
            {
                return false;
            }

            Feature sketchFeature = GetSketchFeature(session.Document, sketch);
            // The generated name is captured now: DeleteLeftoverSketch finds the sketch by it on
            // failure, and on success the sketch is renamed.
            string temporary_name = sketchFeature.Name ?? "";
            PartSketchEntityRegistry registry = new PartSketchEntityRegistry();
            bool is_successful = false;
            try
            {
                // If TryApplyChanges throws, is_successful stays false, so the finally block still
                // closes and removes the sketch before the exception reaches Execute.
                is_successful = TryApplyChanges(session, sketch, request, registry, report, out error);
            }
            finally
            {
                // Closing comes before deletion and renaming, so both act on a closed sketch
                // feature.
                CloseSketch(session.Document);
                if (!is_successful)
                {
                    DeleteLeftoverSketch(session.Document, temporary_name, report);
                }
            }

            if (!is_successful)
            {
                return false;
            }

            // Renaming runs before SetChangedResult, so the report reads the final name.
            SetSketchName(session.Document, sketchFeature, request.Name, report);
            SetChangedResult(session, sketchFeature, registry, report);
            // Set after SetChangedResult because that call replaces report.Sketch.
            report.Sketch.Reference = description;
            return true;
        }

        static Sketch OpenNewSketch(ModelingPartSession session, PlanarReference reference, out string description, out string error)
        {
            // Clearing first makes the planar reference the only selection when InsertSketch runs.
            session.Document.ClearSelection2(true);
            if (!ModelingSelection.SelectPlanarReference(session, reference, false, 0, out description, out error))
            {
                return null;
            }

            // InsertSketch opens a new sketch on the selected plane; the selection is then cleared
            // so later selections in the sketch start empty.
            session.Document.SketchManager.InsertSketch(true);
            session.Document.ClearSelection2(true);
            // A null ActiveSketch means no sketch was opened, which is reported with the reference
            // description.
            Sketch sketch = session.Document.SketchManager.ActiveSketch;
            if (sketch != null)
            {
                return sketch;
            }

            error = "[PARTSKETCH-008] SolidWorks could not open a new sketch on " + description + ".";
            return null;
        }

        static Feature GetSketchFeature(ModelDoc2 document, Sketch sketch)
        {
            Feature feature = sketch as Feature;
            // When the Sketch object does not cast to Feature, the most recently added feature is
            // taken as the new sketch.
            return feature ?? document.Extension.GetLastFeatureAdded();
        }

        static void DeleteLeftoverSketch(ModelDoc2 document, string name, PartSketchReport report)
        {
            // Uses the same exact-then-case-insensitive match as FindSketch; when nothing is found
            // there is nothing to clean up.
            Feature sketch = FindTreeSketch(document, name);
            if (sketch == null)
            {
                return;
            }

            string delete_error;
            // A failed cleanup only adds a warning, so the request's own error stays the one
            // reported.
            if (!ModelingFeatureTools.Delete(document, sketch, false, out delete_error))
            {
                report.Warnings.Add("[PARTSKETCH-009] The temporary sketch '" + name + "' was not deleted. " + delete_error);
            }
        }

        static void SetSketchName(ModelDoc2 document, Feature feature, string name, PartSketchReport report)
        {
            string result = ModelingFeatureTools.SetName(document, feature, name);
            // With an empty requested name no warning is added, whatever SetName returns.
            if (name.Length > 0 && !string.Equals(result, name, StringComparison.Ordinal))
            {
                report.Warnings.Add("[PARTSKETCH-010] The part already has a feature named '" + name
                    + "', so the sketch is named '" + result + "'.");
            }
        }

        static bool SetFrameResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            if (!session.IsReadyForFeature(out error))
            {
                return false;
            }

            string description;
            Sketch sketch = OpenNewSketch(session, request.Reference, out description, out error);
            if (sketch == null)
            {
                return false;
            }

            // The sketch exists only so its frame can be read; the finally block deletes it
            // whether reading succeeds or throws.
            string temporary_name = GetSketchFeature(session.Document, sketch).Name ?? "";
            try
            {
                report.Sketch = new PartSketchInfo
                {
                    Reference = description,
                    Frame = PartSketchTransform.Create(session.Application, sketch).GetFrame(),
                };
            }
            finally
            {
                CloseSketch(session.Document);
                DeleteLeftoverSketch(session.Document, temporary_name, report);
            }

            // A failed cleanup shows only as a warning, so frame succeeds once the frame has been
            // read.
            return true;
        }

        static bool SetEditResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            // The name is resolved before readiness is checked, so an unknown sketch is reported
            // first.
            Feature feature = FindSketch(session, request.Name, out error);
            if (feature == null)
            {
                return false;
            }
            if (!session.IsReadyForFeature(out error))
            {
                return false;
            }

            Sketch sketch = OpenExistingSketch(session.Document, feature, out error);
            if (sketch == null)
            {
                return false;
            }

            PartSketchEntityRegistry registry = new PartSketchEntityRegistry();
            bool is_successful;
            try
            {
                is_successful = TryApplyChanges(session, sketch, request, registry, report, out error);
            }
            finally
            {
                // Unlike create, nothing is deleted on failure; the existing sketch is only
                // closed.
                CloseSketch(session.Document);
            }

            if (!is_successful)
            {
                return false;
            }

            SetChangedResult(session, feature, registry, report);
            // Runs after the sketch is closed, so dependent features are checked in their state
            // after the edit.
            AddDependentFeatureWarnings(session.Document, feature, report);
            return true;
        }

        static Sketch OpenExistingSketch(ModelDoc2 document, Feature feature, out string error)
        {
            error = "";
            document.ClearSelection2(true);
            // EditSketch runs only when the feature was selected; either way the outcome is
            // checked by name below.
            bool is_selected = feature.Select2(false, 0);
            if (is_selected)
            {
                document.EditSketch();
            }
            document.ClearSelection2(true);

            Sketch sketch = document.SketchManager.ActiveSketch;
            Feature active_sketch = sketch as Feature;
            // The active sketch must be the requested one by name; any other sketch, or none,
            // counts as a failure.
            if (active_sketch != null && string.Equals(active_sketch.Name, feature.Name, StringComparison.Ordinal))
            {
                return sketch;
            }

            // Closes whatever sketch did open, so a failure does not leave the part in sketch
            // editing.
            CloseSketch(document);
            error = "[PARTSKETCH-011] SolidWorks could not open sketch '" + feature.Name + "' for editing.";
            return null;
        }

        static void AddDependentFeatureWarnings(ModelDoc2 document, Feature feature, PartSketchReport report)
        {
            foreach (string name in ModelingFeatureTools.GetDependentNames(feature))
            {
                // Each dependent is found again by name and warned about only when it reports a
                // rebuild error.
                ModelingFeatureInfo info = ModelingFeatureTools.GetInfo(ModelingSelection.FindFeature(document, name));
                if (ModelingFeatureTools.HasRebuildError(info))
                {
                    report.Warnings.Add("[PARTSKETCH-012] Feature '" + name
                        + "' built from this sketch has a rebuild error after the change: " + info.ErrorName + ".");
                }
            }
        }

        static bool TryApplyChanges(
            ModelingPartSession session,
            Sketch sketch,
            PartSketchRequest request,
            PartSketchEntityRegistry registry,
            PartSketchReport report,
            out string error)
        {
            PartSketchReferenceResolver resolver = new PartSketchReferenceResolver(session.Document, sketch, registry);
            PartSketchConstraintWriter writer = new PartSketchConstraintWriter(session, sketch, resolver, report.Warnings);
            // Existing references are checked before any deletion or creation runs.
            if (!writer.IsValidExistingReferences(request, out error))
            {
                return false;
            }

            // Deletions come first and entities are created next, so relations and dimensions can
            // refer to new entities through the registry the resolver holds.
            int changed_count = writer.DeleteRelations(request.DeleteRelations);
            changed_count += writer.DeleteEntities(request.DeleteEntities);
            PartSketchEntityBuilder.Create(session.Document, request.Entities, registry);
            // Each created entity counts once, a rectangle included. For example, 2 deleted
            // relations, 3 new entities and 4 added relations give a ChangedCount of 9.
            changed_count += registry.Count;
            changed_count += writer.AddRelations(request.Relations);
            changed_count += writer.AddDimensions(request.Dimensions);
            changed_count += writer.SetDimensionValues(request.DimensionValues);
            report.ChangedCount = changed_count;
            return true;
        }

        static void CloseSketch(ModelDoc2 document)
        {
            document.ClearSelection2(true);
            // With no open sketch there is nothing to close.
            if (document.SketchManager.ActiveSketch == null)
            {
                return;
            }

            // Called while a sketch is open, InsertSketch(true) exits it; if a sketch is still
            // active afterwards, a rebuild is forced.
            document.SketchManager.InsertSketch(true);
            if (document.SketchManager.ActiveSketch != null)
            {
                document.EditRebuild3();
            }
            document.GraphicsRedraw2();
        }

        static void SetChangedResult(
            ModelingPartSession session,
            Feature feature,
            PartSketchEntityRegistry registry,
            PartSketchReport report)
        {
            // The id map lets the report show spec ids next to the names SolidWorks generated.
            report.Sketch = PartSketchReader.Read(session.Application, feature, registry.GetIdsByName());
            report.FeatureReport.Feature = ModelingFeatureTools.GetInfo(feature);
            // Geometry is read after the sketch is closed, so the summary reflects the change.
            report.FeatureReport.Geometry = PartGeometrySummaryReader.Read(session.Part);
            AddStatusWarning(report);
        }

        static void AddStatusWarning(PartSketchReport report)
        {
            string constrained_status = report.Sketch.ConstrainedStatus;
            // Only these three solver statuses add a warning; any other status adds nothing.
            if (constrained_status != "over_defined" && constrained_status != "no_solution"
                && constrained_status != "invalid_solution")
            {
                return;
            }

            report.Warnings.Add("[PARTSKETCH-013] Sketch '" + report.Sketch.Name + "' is " + constrained_status
                + ". Delete the conflicting relations (delete_relations) or dimensions (delete_entities) with action 'edit'.");
        }

        static bool SetDeleteResult(ModelingPartSession session, PartSketchRequest request, PartSketchReport report, out string error)
        {
            Feature feature = FindSketch(session, request.Name, out error);
            if (feature == null)
            {
                return false;
            }
            if (!session.IsReadyForFeature(out error))
            {
                return false;
            }

            // Info is taken before deletion because the feature no longer exists afterwards.
            ModelingFeatureInfo info = ModelingFeatureTools.GetInfo(feature);
            if (!ModelingFeatureTools.Delete(session.Document, feature, false, out error))
            {
                return false;
            }

            // A successful delete reports one change, the sketch itself.
            report.ChangedCount = 1;
            report.FeatureReport.Feature = info;
            report.FeatureReport.Geometry = PartGeometrySummaryReader.Read(session.Part);
            return true;
        }
    }
}
