/*
 * Turns a SOLIDWORKS surface-finish annotation into saved data on a candidate, and can draw that
 * data back onto a sheet. Read casts the annotation to an SFSymbol, copies its symbol, texture,
 * all-around, lay, angle and text fields, and marks whether it is attached. Insert creates a bare
 * symbol with empty texts, then writes the saved type, symbol, lay, texts and angle, and sets the
 * position last. ReadTexts and WriteTexts share one list layout: slot 0 is a placeholder and slots
 * 1 to 10 hold text fields 1 to 10.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>SOLIDWORKS access for surface-finish symbols.</summary>
    internal static class RegularSurfaceFinishAccess
    {
        /// <summary>
        /// Highest text field number that is read and written; fields run from 1 up to and
        /// including this value.
        /// </summary>
        private const int LastTextField = 10;

        public static RegularElementCandidate Read(global::SolidWorks.Interop.sldworks.Annotation annotation,
            RegularElementReadContext context)
        {
            global::SolidWorks.Interop.sldworks.SFSymbol symbol =
                annotation.GetSpecificAnnotation() as global::SolidWorks.Interop.sldworks.SFSymbol;
            // Returns null when the specific annotation is not an SFSymbol, and then no candidate
            // is created.
            if (symbol == null)
            {
                return null;
            }

            RegularElementCandidate candidate = RegularElementReader.CreateCandidate(
                RegularElementKind.SurfaceFinish, annotation, context);
            candidate.Element.SurfaceFinish = new RegularSurfaceFinishData
            {
                SymbolType = symbol.GetSymbol(),
                SurfaceTexture = symbol.GetSymbolSurfaceTexture(),
                AllAround = symbol.GetSymbolAllAround(),
                LayDirection = symbol.GetDirectionOfLay(),
                AngleRadians = symbol.GetAngle(),
                Texts = ReadTexts(symbol)
            };
            // Counts as attached if the symbol reports it, or if the annotation has one or more
            // attached entities.
            candidate.IsAttached = symbol.IsAttached() || annotation.GetAttachedEntityCount3() > 0;
            return candidate;
        }

        private static List<string> ReadTexts(global::SolidWorks.Interop.sldworks.SFSymbol symbol)
        {
            // The empty first entry makes texts[field] match the field number, so the list always
            // holds 11 strings: indexes 0 to 10.
            List<string> texts = new List<string> { "" };
            for (int field = 1; field <= LastTextField; field++)
            {
                texts.Add(ReadText(symbol, field));
            }
            return texts;
        }

        private static string ReadText(global::SolidWorks.Interop.sldworks.SFSymbol symbol, int field)
        {
            try
            {
                // A null text becomes "", and a COMException on one field gives "" for that field
                // only, so the remaining fields are still read.
                return Convert.ToString(symbol.GetText(field)) ?? "";
            }
            catch (COMException)
            {
                return "";
            }
        }

        /// <summary>Draws a saved surface-finish symbol at the given sheet position.</summary>
        public static global::SolidWorks.Interop.sldworks.Annotation Insert(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            RegularSurfaceFinishData data, double x, double y)
        {
            // The symbol is created with all text arguments empty; the saved texts are written
            // field by field once the symbol exists.
            global::SolidWorks.Interop.sldworks.SFSymbol symbol = document.Extension.InsertSurfaceFinishSymbol3(
                data.SymbolType, 0,
                x, y, 0, data.LayDirection, 1,
                "", "", "", "", "", "", "");
            global::SolidWorks.Interop.sldworks.Annotation annotation = symbol == null
                ? null
                : symbol.GetAnnotation() as global::SolidWorks.Interop.sldworks.Annotation;
            if (annotation == null)
            {
                return null;
            }

            symbol.SetSymbolType(data.SymbolType);
            symbol.SetSymbol(data.SymbolType, data.SurfaceTexture, data.AllAround);
            symbol.SetDirectionOfLay(data.LayDirection);
            WriteTexts(symbol, data.Texts);
            // An angle of exactly 0 skips SetAngle, so the symbol keeps the angle it was inserted
            // with.
            if (data.AngleRadians != 0)
            {
                symbol.SetAngle(data.AngleRadians);
            }
            // The position is set after all property changes, so x, y is the final placement.
            annotation.SetPosition2(x, y, 0);
            return annotation;
        }

        private static void WriteTexts(global::SolidWorks.Interop.sldworks.SFSymbol symbol, List<string> texts)
        {
            if (texts == null)
            {
                return;
            }
            // Starts at 1 to skip the placeholder and stops at whichever is smaller, the list
            // length or field 10, so a short list writes fewer fields and extra entries are
            // ignored; empty entries leave their field as inserted.
            for (int field = 1; field < texts.Count && field <= LastTextField; field++)
            {
                if (!string.IsNullOrEmpty(texts[field]))
                {
                    symbol.SetText(field, texts[field]);
                }
            }
        }
    }
}
