/*
 * Builds the lists of property and dimension names that a view label can reference, grouped by
 * link kind. It also turns a chosen name into the reference text that goes into a label template.
 * Read gathers names from the part sources, from the drawing, and from each view's referenced
 * model and display dimensions. Every list then passes through GetSortedNames, which drops invalid
 * names, removes case-insensitive duplicates and sorts. GetReference checks a name and wraps it in
 * the prefix for its kind, and InsertReference splices the result into the template in place of a
 * selected range.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal static class PartViewLabelCatalog
    {
        /// <summary>
        /// Built-in property names offered for every model, so the lists are never empty even when
        /// a model has no custom properties.
        /// </summary>
        private static readonly string[] DocumentProperties = new[]
        {
            "SW-Author", "SW-Comments", "SW-Configuration Name", "SW-Created Date", "SW-File Name",
            "SW-Folder Name", "SW-Keywords", "SW-Last Saved By", "SW-Last Saved Date", "SW-Long Date",
            "SW-Short Date", "SW-Subject", "SW-Title"
        };
        /// <summary>
        /// Extra built-in names offered only when GetPropertyNames is called with isDrawing set.
        /// </summary>
        private static readonly string[] DrawingProperties = new[]
        {
            "SW-Current Sheet", "SW-Sheet Format Size", "SW-Sheet Name", "SW-Sheet Scale",
            "SW-Template Size", "SW-Total Sheets", "SW-View Name", "SW-View Scale"
        };

        /// <summary>
        /// Returns six sources in a fixed order, and the NativeExpression entry always has an empty
        /// name list. The drawing is cast to DrawingDoc, so a document of another type fails the
        /// cast.
        /// </summary>
        public static PartViewLabelSource[] Read(ModelDoc2 drawing, IReadOnlyList<PartViewSource> parts)
        {
            var models = PartViewSourceReader.GetPropertyNames(parts);
            var drawingNames = GetPropertyNames(drawing, "", true);
            // Sheet-model names start from the part names and grow with each view's referenced
            // model; ignoring case makes "Material" and "MATERIAL" count once.
            var sheetNames = new HashSet<string>(models, StringComparer.OrdinalIgnoreCase);
            var dimensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var value = ((DrawingDoc)drawing).GetFirstView() as View; value != null; value = value.GetNextView() as View)
            {
                var referenced = value.ReferencedDocument;
                if (referenced != null)
                {
                    // Uses the configuration the view references, so properties specific to that
                    // configuration are included. A view with no referenced document adds only its
                    // dimensions.
                    sheetNames.UnionWith(GetPropertyNames(referenced, value.ReferencedConfiguration, false));
                }

                AddDimensions(value, dimensions);
            }
            return new[]
            {
                CreateSource(PartViewLinkKind.ViewModel, models),
                CreateSource(PartViewLinkKind.Drawing, drawingNames),
                CreateSource(PartViewLinkKind.SheetModel, sheetNames),
                CreateSource(PartViewLinkKind.AttachedComponent, models),
                CreateSource(PartViewLinkKind.Dimension, dimensions),
                CreateSource(PartViewLinkKind.NativeExpression, Array.Empty<string>())
            };
        }

        /// <summary>
        /// A null model gives only the built-in names. Otherwise the document-level custom
        /// properties are added, plus those of the configuration when one is named.
        /// </summary>
        public static List<string> GetPropertyNames(ModelDoc2 model, string configuration, bool isDrawing = false)
        {
            var names = new HashSet<string>(DocumentProperties, StringComparer.OrdinalIgnoreCase);
            if (isDrawing)
            {
                names.UnionWith(DrawingProperties);
            }

            if (model != null)
            {
                AddPropertyNames(model.Extension.CustomPropertyManager[""], names);
                if (!string.IsNullOrEmpty(configuration))
                {
                    AddPropertyNames(model.Extension.CustomPropertyManager[configuration], names);
                }
            }

            return GetSortedNames(names);
        }

        private static void AddPropertyNames(CustomPropertyManager manager, HashSet<string> names)
        {
            // A null manager or a non-array result adds nothing; null entries become empty
            // strings, which GetSortedNames later filters out.
            if (manager?.GetNames() is Array values)
            {
                names.UnionWith(values.Cast<object>().Select(Convert.ToString));
            }
        }

        private static void AddDimensions(View view, HashSet<string> names)
        {
            if (!(view.GetAnnotations() is Array values)) return;

            foreach (var annotation in values.OfType<Annotation>())
            {
                // Each annotation is read on its own, so a COM failure logs one warning and the
                // loop moves on. Annotations that are not display dimensions give null and are
                // skipped.
                try
                {
                    Dimension dimension = (annotation.GetSpecificAnnotation() as DisplayDimension)?.GetDimension();
                    if (dimension != null)
                    {
                        names.Add(dimension.FullName);
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    AddInDiagnosticsLog.WriteWarning("PARTLABEL-001", "A drawing dimension could not be read for the label catalog. " + e.GetType().Name);
                }
            }
        }

        private static PartViewLabelSource CreateSource(PartViewLinkKind kind, IEnumerable<string> names)
        {
            return new PartViewLabelSource { Kind = kind, Names = GetSortedNames(names) };
        }

        /// <summary>
        /// Filtering runs before Distinct, and Distinct keeps the first spelling it meets: [" ",
        /// "b", "A", "a"] gives ["A", "b"].
        /// </summary>
        private static List<string> GetSortedNames(IEnumerable<string> names)
        {
            return names.Where(IsPropertyNameValid).Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Blank names and names containing a double quote, CR, LF or NUL are rejected, since
        /// GetReference wraps the name in double quotes.
        /// </summary>
        public static bool IsPropertyNameValid(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(new[] { '"', '\r', '\n', '\0' }) < 0;
        }

        /// <summary>
        /// A native expression is returned unchanged and may contain quotes; only blank text or NUL
        /// is refused. Every other kind is validated, quoted and prefixed, e.g. ViewModel with
        /// SW-File Name gives $PRPVIEW:"SW-File Name". Dimension names get quotes only.
        /// </summary>
        public static string GetReference(PartViewLinkKind kind, string name)
        {
            if (kind == PartViewLinkKind.NativeExpression)
            {
                if (string.IsNullOrWhiteSpace(name) || name.IndexOf('\0') >= 0)
                    throw new ArgumentException("[PARTLABEL-002] Enter a SolidWorks expression.");
                return name;
            }
            if (!IsPropertyNameValid(name))
                throw new ArgumentException("[PARTLABEL-003] Enter a valid property or dimension name.");
            switch (kind)
            {
                case PartViewLinkKind.ViewModel: return "$PRPVIEW:\"" + name + "\"";
                case PartViewLinkKind.Drawing: return "$PRP:\"" + name + "\"";
                case PartViewLinkKind.SheetModel: return "$PRPSHEET:\"" + name + "\"";
                case PartViewLinkKind.AttachedComponent: return "$PRPMODEL:\"" + name + "\"";
                case PartViewLinkKind.Dimension: return "\"" + name + "\"";
                default: throw new ArgumentOutOfRangeException("kind");
            }
        }

        public static string InsertReference(string template, int start, int length, string reference)
        {
            if (template == null) throw new ArgumentNullException("template");
            if (reference == null) throw new ArgumentNullException("reference");
            // Written as start > Length - length so that start + length cannot overflow int. A
            // length of zero is a pure insert.
            if (start < 0 || length < 0 || start > template.Length - length)
                throw new ArgumentOutOfRangeException("start");
            // Example: "Part: X" with start 6, length 1 and reference $PRP:"Title" gives Part:
            // $PRP:"Title".
            return template.Remove(start, length).Insert(start, reference);
        }
    }
}
