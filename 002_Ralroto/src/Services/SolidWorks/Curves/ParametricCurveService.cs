/*
 * Runs one parametric-curve request against the active SolidWorks part or assembly and builds a
 * report of the outcome. Execute guards against null input and turns COM or cast failures into
 * coded error text. ExecuteRequest then checks the document and fills the report header before
 * SetActionResult dispatches on the action. Create goes straight to ParametricCurveEditor, while
 * List, Edit and Delete first gather curves with ParametricCurveFinder, and Edit and Delete need
 * exactly one curve at the requested index. Each failure returns null or false with a message in
 * error that starts with a bracketed code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.Curves
{
    internal sealed class ParametricCurveService
    {
        /// <summary>
        /// On success error is "" and a report is returned; on failure the report is null. Only
        /// COMException and InvalidCastException are converted, and other exceptions propagate.
        /// </summary>
        public ParametricCurveReport Execute(SldWorks application, ParametricCurveRequest request, out string error)
        {
            error = "";

            if (application == null)
            {
                error = "[PARAMCURVE-001] Unable to connect to SolidWorks.";
                return null;
            }

            if (request == null)
            {
                error = "[PARAMCURVE-002] Parametric curve request is required.";
                return null;
            }

            try
            {
                return ExecuteRequest(application, request, out error);
            }
            catch (COMException exception)
            {
                error = "[PARAMCURVE-003] SolidWorks could not complete the parametric curve request. " + exception.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARAMCURVE-004] Unable to read the active SolidWorks document.";
                return null;
            }
        }

        private static ParametricCurveReport ExecuteRequest(SldWorks application, ParametricCurveRequest request, out string error)
        {
            // The "as" cast turns a non-ModelDoc2 active document into null, giving error 005
            // instead of an exception.
            ModelDoc2 document = application.ActiveDoc as ModelDoc2;

            if (document == null)
            {
                error = "[PARAMCURVE-005] SolidWorks has no active document.";
                return null;
            }

            // Only the names "part" and "assembly" from FeatureTreeReadService pass; any other
            // document type is rejected.
            string documentType = FeatureTreeReadService.GetDocumentTypeName(document.GetType());

            if (!IsModelDocument(documentType))
            {
                error = "[PARAMCURVE-006] The active SolidWorks document is not a part or an assembly.";
                return null;
            }

            // The header (title, path, type, unit) is filled before the action, so every
            // successful action reports it the same way.
            ParametricCurveReport report = CreateReport(document, documentType, request);

            if (!SetActionResult(document, request, report, out error))
            {
                return null;
            }

            return report;
        }

        private static bool IsModelDocument(string documentType)
        {
            return
                string.Equals(documentType, "part", StringComparison.Ordinal) ||
                string.Equals(documentType, "assembly", StringComparison.Ordinal);
        }

        private static bool SetActionResult(
            ModelDoc2 document,
            ParametricCurveRequest request,
            ParametricCurveReport report,
            out string error)
        {
            // Create needs no existing curve, so it skips the search.
            if (request.Action == ParametricCurveAction.Create)
            {
                return SetCreateResult(document, request, report, out error);
            }

            List<ParametricCurveMatch> matches = ParametricCurveFinder.Find(document, request.Name);

            if (request.Action == ParametricCurveAction.List)
            {
                SetListResult(matches, request, report);
                error = "";
                return true;
            }

            // Edit and Delete stop here with the lookup error when zero curves, or more than one,
            // carry the requested index.
            ParametricCurveMatch match = GetSingleMatch(matches, request, out error);

            if (match == null)
            {
                return false;
            }

            if (request.Action == ParametricCurveAction.Edit)
            {
                return SetEditResult(document, match, request, report, out error);
            }

            // Any action other than Create, List and Edit reaches the delete path.
            return SetDeleteResult(document, match, report, out error);
        }

        private static void SetListResult(
            List<ParametricCurveMatch> matches,
            ParametricCurveRequest request,
            ParametricCurveReport report)
        {
            // Example: Limit 5 with 7 matches gives MatchedCount 7, IsTruncated true and the first
            // 5 infos in finder order. A Limit of 0 or less adds none.
            report.MatchedCount = matches.Count;
            report.IsTruncated = matches.Count > request.Limit;

            for (int i = 0; i < matches.Count && i < request.Limit; i++)
            {
                report.Curves.Add(matches[i].Info);
            }
        }

        private static bool SetCreateResult(
            ModelDoc2 document,
            ParametricCurveRequest request,
            ParametricCurveReport report,
            out string error)
        {
            ParametricCurveMatch match = ParametricCurveEditor.Create(document, request, out error);

            if (match == null)
            {
                return false;
            }

            // A create yields exactly one curve, and the report carries the info the editor
            // returned.
            report.ChangedCount = 1;
            report.MatchedCount = 1;
            report.Curves.Add(match.Info);
            return true;
        }

        private static bool SetEditResult(
            ModelDoc2 document,
            ParametricCurveMatch match,
            ParametricCurveRequest request,
            ParametricCurveReport report,
            out string error)
        {
            if (!ParametricCurveEditor.Update(document, match, request, out error))
            {
                return false;
            }

            report.ChangedCount = 1;
            report.MatchedCount = 1;
            // Reads the curve again after the update, so the report shows the stored result rather
            // than the pre-edit info held in match.
            AddChangedCurve(document, match, report);
            return true;
        }

        private static void AddChangedCurve(
            ModelDoc2 document,
            ParametricCurveMatch match,
            ParametricCurveReport report)
        {
            // Searches the same sketch for the same CurveIndex. If none is found, no curve is
            // added, even though ChangedCount is already 1.
            List<ParametricCurveMatch> updatedMatches = ParametricCurveFinder.Find(document, match.Info.SketchName);

            foreach (ParametricCurveMatch updatedMatch in updatedMatches)
            {
                if (updatedMatch.Info.CurveIndex == match.Info.CurveIndex)
                {
                    report.Curves.Add(updatedMatch.Info);
                    return;
                }
            }
        }

        private static bool SetDeleteResult(
            ModelDoc2 document,
            ParametricCurveMatch match,
            ParametricCurveReport report,
            out string error)
        {
            bool isSketchDeleted;

            // isSketchDeleted tells whether the whole sketch went away along with the curve.
            if (!ParametricCurveEditor.Delete(document, match, out isSketchDeleted, out error))
            {
                return false;
            }

            report.ChangedCount = 1;
            report.MatchedCount = 1;
            report.IsSketchDeleted = isSketchDeleted;
            // Uses the info captured before deletion, since the curve can no longer be read.
            report.Curves.Add(match.Info);
            return true;
        }

        /// <summary>
        /// CurveIndex restarts at 0 in each sketch, so without a name filter several sketches can
        /// share an index. Example: sketches A and B each hold one equation curve; index 0 gives
        /// two candidates and error 010 listing "A[0], B[0]".
        /// </summary>
        private static ParametricCurveMatch GetSingleMatch(
            List<ParametricCurveMatch> matches,
            ParametricCurveRequest request,
            out string error)
        {
            List<ParametricCurveMatch> curveMatches = new List<ParametricCurveMatch>();

            foreach (ParametricCurveMatch match in matches)
            {
                if (match.Info.CurveIndex == request.CurveIndex)
                {
                    curveMatches.Add(match);
                }
            }

            if (curveMatches.Count == 1)
            {
                error = "";
                return curveMatches[0];
            }

            error = curveMatches.Count == 0
                ? GetMissingCurveError(matches, request)
                : GetAmbiguousCurveError(curveMatches);
            return null;
        }

        /// <summary>
        /// Checks in order: no curves in the named sketch (007), no curves at all when no name is
        /// given (008), otherwise curves exist but none has the index (009). Example: A[0] and A[1]
        /// with index 3 give "No curve has index 3. Available curves: A[0], A[1].".
        /// </summary>
        private static string GetMissingCurveError(
            List<ParametricCurveMatch> matches,
            ParametricCurveRequest request)
        {
            if (matches.Count == 0 && request.Name.Length > 0)
            {
                return "[PARAMCURVE-007] Sketch '" + request.Name + "' has no curve defined by equations.";
            }

            if (matches.Count == 0)
            {
                return "[PARAMCURVE-008] The active document has no curve defined by equations.";
            }

            return
                "[PARAMCURVE-009] No curve has index " +
                request.CurveIndex.ToString(CultureInfo.InvariantCulture) +
                ". Available curves: " + GetCurveList(matches) + ".";
        }

        private static string GetAmbiguousCurveError(List<ParametricCurveMatch> matches)
        {
            return
                "[PARAMCURVE-010] Several curves match the request. Pass 'name' to select one of them: " +
                GetCurveList(matches) + ".";
        }

        /// <summary>
        /// Formats each curve as SketchName[CurveIndex] with invariant-culture digits, joined by
        /// comma and space.
        /// </summary>
        private static string GetCurveList(List<ParametricCurveMatch> matches)
        {
            List<string> names = new List<string>();

            foreach (ParametricCurveMatch match in matches)
            {
                names.Add(match.Info.SketchName + "[" + match.Info.CurveIndex.ToString(CultureInfo.InvariantCulture) + "]");
            }

            return string.Join(", ", names.ToArray());
        }

        private static ParametricCurveReport CreateReport(
            ModelDoc2 document,
            string documentType,
            ParametricCurveRequest request)
        {
            return new ParametricCurveReport
            {
                Action = ParametricCurveRequest.GetActionName(request.Action),
                DocumentName = Convert.ToString(document.GetTitle()) ?? "",
                DocumentPath = Convert.ToString(document.GetPathName()) ?? "",
                DocumentType = documentType,
                LengthUnit = GetLengthUnitName(document)
            };
        }

        /// <summary>
        /// Reads the linear-unit preference; a code missing from the table gives an empty name.
        /// </summary>
        private static string GetLengthUnitName(ModelDoc2 document)
        {
            int unit = document.GetUserPreferenceIntegerValue(
                (int)swUserPreferenceIntegerValue_e.swUnitsLinear);
            string unitName;

            if (!GetLengthUnitNames().TryGetValue(unit, out unitName))
            {
                return "";
            }

            return unitName;
        }

        /// <summary>
        /// The table is rebuilt on every call.
        /// </summary>
        private static Dictionary<int, string> GetLengthUnitNames()
        {
            return new Dictionary<int, string>
            {
                { (int)swLengthUnit_e.swMM, "mm" },
                { (int)swLengthUnit_e.swCM, "cm" },
                { (int)swLengthUnit_e.swMETER, "m" },
                { (int)swLengthUnit_e.swINCHES, "in" },
                { (int)swLengthUnit_e.swFEET, "ft" },
                { (int)swLengthUnit_e.swFEETINCHES, "ft-in" },
                { (int)swLengthUnit_e.swANGSTROM, "angstrom" },
                { (int)swLengthUnit_e.swNANOMETER, "nm" },
                { (int)swLengthUnit_e.swMICRON, "micron" },
                { (int)swLengthUnit_e.swMIL, "mil" },
                { (int)swLengthUnit_e.swUIN, "microinch" }
            };
        }
    }
}
