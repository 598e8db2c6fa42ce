/*
 * Fills in surface finish symbols that appear on a drawing's first view after a baseline was
 * taken. Each symbol is keyed by its view name and annotation name. SetBaseline records every key
 * already present, and UpdateNewSymbols skips known keys, so it touches only symbols added since.
 * A sheet seen for the first time is recorded but not written to. New symbols get the grade's Ra
 * text, the type for the chosen kind and the chosen options; partial failures are logged, and the
 * drawing is redrawn only when something was written.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal sealed class SurfaceFinishSymbolWriter
    {
        /// <summary>
        /// Slot index passed to SetText for the Ra text built by GetSymbolText.
        /// </summary>
        private const int RoughnessTextSlot = 5;

        /// <summary>
        /// A symbol named S1 in view V1 has the key V1/S1.
        /// </summary>
        private readonly HashSet<string> _knownSymbols = new HashSet<string>();
        /// <summary>
        /// Sheet names already seen. A name that is not yet in the set marks a sheet met for the
        /// first time.
        /// </summary>
        private readonly HashSet<string> _knownSheets = new HashSet<string>();

        public void SetBaseline(ModelDoc2 drawing)
        {
            _knownSymbols.Clear();
            _knownSheets.Clear();
            // A null grade records every current symbol and the sheet without writing anything.
            // Null options are never read because SetSymbolValues is not reached.
            UpdateNewSymbols(drawing, null, SurfaceFinishSymbolKind.AnyProcess, null);
        }

        public int UpdateNewSymbols(ModelDoc2 drawing, SurfaceFinishGrade grade,
            SurfaceFinishSymbolKind kind, SurfaceFinishSymbolOptions options)
        {
            // The drawing must be a drawing document for this cast.
            View firstSheet = (View)((DrawingDoc)drawing).GetFirstView();
            // With no first view, nothing is recorded and 0 is returned.
            if (firstSheet == null) { return 0; }
            // A sheet that arrives after the baseline was taken is treated as
            // a template sheet, so its preset symbols are kept as they are.
            bool baselineIsOnSheet = !_knownSheets.Add(firstSheet.GetName2());

            int updatedCount = 0;
            // Trace: a baseline on sheet A records A and its symbols, and a later call on A finds
            // a new key, adds it and writes it. A first call on sheet B adds B's name, then
            // records B's symbols without writing any of them.
            foreach (KeyValuePair<string, SFSymbol> item in GetSymbols(firstSheet))
            {
                // Each key is added on first sight, so every symbol is considered at most once,
                // even when writing is skipped.
                if (!_knownSymbols.Add(item.Key))
                {
                    continue;
                }
                if (!baselineIsOnSheet || grade == null) { continue; }
                SetSymbolValues(item.Value, grade, kind, options);
                updatedCount++;
            }

            // Redraws only when at least one symbol was written.
            if (updatedCount > 0)
            {
                drawing.GraphicsRedraw2();
            }
            return updatedCount;
        }

        private static void SetSymbolValues(SFSymbol symbol, SurfaceFinishGrade grade,
            SurfaceFinishSymbolKind kind, SurfaceFinishSymbolOptions options)
        {
            // All three steps run even if an earlier one fails, so the log reports each result.
            bool ok = symbol.SetText(
                RoughnessTextSlot,
                GetSymbolText(grade));
            bool switched = SetSymbolType(symbol, kind);
            bool optionsOk = SetSymbolOptions(symbol, options);

            if (ok && switched && optionsOk)
            {
                AddInDiagnosticsLog.WriteInfo(
                    "Surface finish " + grade.Key + " set on a new symbol.");
            }
            else
            {
                AddInDiagnosticsLog.WriteWarning(
                    "SFWRITE-004",
                    "A new surface finish symbol was not fully updated: text="
                        + ok + ", type=" + switched + ", options=" + optionsOk + ".");
            }
        }

        private static bool SetSymbolType(SFSymbol symbol, SurfaceFinishSymbolKind kind)
        {
            // AnyProcess keeps the symbol's existing type and counts as success.
            if (kind == SurfaceFinishSymbolKind.AnyProcess)
            {
                return true;
            }
            return symbol.SetSymbolType(GetSymbolType(kind));
        }

        private static bool SetSymbolOptions(SFSymbol symbol,
            SurfaceFinishSymbolOptions options)
        {
            // Each option is applied on its own, and the result is true only if none of them
            // failed.
            bool allAround = SetAllAround(symbol, options.IsAllAround);
            bool lay = SetDirectionOfLay(symbol, options.LayCode);
            bool method = SetChosenText(symbol,
                swSurfaceFinishSymbolText_e.swSFSymbolProductionMethod,
                options.ProductionMethod);
            bool allowance = SetChosenText(symbol,
                swSurfaceFinishSymbolText_e.swSFSymbolMaterialRemovalAllowance,
                options.MachiningAllowance);
            return allAround && lay && method && allowance;
        }

        private static bool SetAllAround(SFSymbol symbol, bool isAllAround)
        {
            // False leaves the all-around state as it is rather than clearing it.
            if (!isAllAround)
            {
                return true;
            }
            // The current symbol type and surface texture are passed back
            // unchanged.
            return symbol.SetSymbol(symbol.GetSymbol(),
                (int)symbol.GetSymbolSurfaceTexture(), true);
        }

        private static bool SetDirectionOfLay(SFSymbol symbol, int layCode)
        {
            // Zero means no lay direction is written.
            if (layCode == 0)
            {
                return true;
            }
            return symbol.SetDirectionOfLay(layCode);
        }

        private static bool SetChosenText(SFSymbol symbol,
            swSurfaceFinishSymbolText_e slot, string text)
        {
            // A null or empty text leaves the slot untouched.
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            return symbol.SetText((int)slot, text);
        }

        private static List<KeyValuePair<string, SFSymbol>> GetSymbols(View sheet)
        {
            List<KeyValuePair<string, SFSymbol>> symbols =
                new List<KeyValuePair<string, SFSymbol>>();
            View view = sheet;
            // Starts at the given view and follows GetNextView until null, collecting the
            // annotations of each view.
            while (view != null)
            {
                Annotation annotation = (Annotation)view.GetFirstAnnotation3();
                while (annotation != null)
                {
                    // Keeps only annotations of the surface finish type. Other annotations, and
                    // specific annotations that are not SFSymbol, give null.
                    SFSymbol surfaceFinish = (annotation.GetType() ==
                        (int)swAnnotationType_e.swSFSymbol)
                        ? annotation.GetSpecificAnnotation() as SFSymbol
                        : null;
                    if (surfaceFinish != null)
                    {
                        symbols.Add(new KeyValuePair<string, SFSymbol>(
                            view.GetName2() + "/" + annotation.GetName(),
                            surfaceFinish));
                    }
                    annotation = (Annotation)annotation.GetNext3();
                }
                view = (View)view.GetNextView();
            }
            return symbols;
        }

        public static string GetSymbolText(SurfaceFinishGrade grade)
        {
            // For example, a grade whose GetRaText returns 3.2 gives "Ra 3.2".
            return "Ra " + grade.GetRaText();
        }

        private static int GetSymbolType(SurfaceFinishSymbolKind kind)
        {
            switch (kind)
            {
                case SurfaceFinishSymbolKind.MaterialRemovalRequired:
                    return (int)swSFSymType_e.swSFMachining_Req;
                case SurfaceFinishSymbolKind.MaterialRemovalProhibited:
                    return (int)swSFSymType_e.swSFDont_Machine;
                // Any kind not listed above maps to the basic type. SetSymbolType never calls this
                // for AnyProcess.
                default:
                    return (int)swSFSymType_e.swSFBasic;
            }
        }
    }
}
