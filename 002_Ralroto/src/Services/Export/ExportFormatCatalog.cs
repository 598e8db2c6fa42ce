/*
 * Builds the fixed list of export format definitions the exporter can offer. Each definition is
 * created from a name, a display label and part, assembly and drawing extensions, in that order;
 * several entries leave one or more extensions empty. Chained setters then add a translator file
 * name, export toggle, required add-in, save-as version or release-year pair. The order of the Add
 * calls sets the order of GetFormats and GetFormatNames. GetFormat and the name list rebuild the
 * whole catalog on every call, so callers never share definition objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Export;

namespace ralroto.Services.Export
{
    internal static class ExportFormatCatalog
    {
        /// <summary>
        /// The catalog entry and IsPdf use the same constant, so the two cannot fall out of step.
        /// </summary>
        public const string PdfFormatName = "pdf";
        /// <summary>
        /// Stored on the XPS definition only, ExportFormatCatalogService then requires
        /// GetAddInObject to return an object for this id.
        /// </summary>
        private const string XpsAddInId = "{898f63ef-5658-48fe-946e-d83ec7dc63b8}";

        /// <summary>
        /// Every call creates new definitions, so a caller that changes one affects no other
        /// caller.
        /// </summary>
        public static List<ExportFormatDefinition> GetFormats()
        {
            var formats = new List<ExportFormatDefinition>();
            AddCommonFormats(formats);
            AddCadFormats(formats);
            AddVisualizationFormats(formats);
            AddVersionedFormats(formats);
            return formats;
        }

        /// <summary>
        /// The name is trimmed and compared without case, so " PDF " finds "pdf". A null or unknown
        /// name returns null from FirstOrDefault.
        /// </summary>
        public static ExportFormatDefinition GetFormat(string name)
        {
            string wanted = (name ?? "").Trim();
            return GetFormats().FirstOrDefault(format =>
                string.Equals(format.Name, wanted, StringComparison.OrdinalIgnoreCase));
        }

        public static List<string> GetFormatNames()
        {
            return GetFormats().Select(format => format.Name).ToList();
        }

        /// <summary>
        /// The comparison is case-sensitive, which works because catalog names are lowercase; a
        /// definition named "PDF" built elsewhere would not count as PDF.
        /// </summary>
        public static bool IsPdf(ExportFormatDefinition format)
        {
            return format != null && string.Equals(format.Name, PdfFormatName, StringComparison.Ordinal);
        }

        private static void AddCommonFormats(List<ExportFormatDefinition> formats)
        {
            // The translator file name is later checked for existence in the SOLIDWORKS install
            // folder; an entry whose file is absent is treated as not installed.
            formats.Add(Create("ai", "Adobe Illustrator (*.ai)", ".ai", ".ai", ".ai")
                .SetTranslator("sldaiu.dll"));
            formats.Add(Create("psd", "Adobe Photoshop (*.psd)", ".psd", ".psd", ".psd")
                .SetTranslator("sldphotoshopu.dll"));
            formats.Add(Create(PdfFormatName, "PDF / 3D PDF (*.pdf)", ".pdf", ".pdf", ".pdf")
                .SetTranslator("sldpdfu.dll")
                .SetExportToggle(617, false));
            formats.Add(Create("jpg", "JPEG (*.jpg)", ".jpg", ".jpg", ".jpg")
                .SetTranslator("sldjpeg.dll"));
            formats.Add(Create("tif", "TIFF (*.tif)", ".tif", ".tif", ".tif")
                .SetTranslator("sldtiffu.dll"));
            formats.Add(Create("edrawings", "eDrawings (*.eprt; *.easm; *.edrw)", ".eprt", ".easm", ".edrw")
                .SetTranslator("sldemodelu.dll"));
            formats.Add(Create("xps", "Microsoft XPS (*.eprtx; *.easmx; *.edrwx)", ".eprtx", ".easmx", ".edrwx")
                .SetTranslator("sldxps.dll")
                .SetRequiredAddIn(XpsAddInId));
        }

        private static void AddCadFormats(List<ExportFormatDefinition> formats)
        {
            AddDrawingAndGeometryFormats(formats);
            AddExchangeFormats(formats);
        }

        private static void AddDrawingAndGeometryFormats(List<ExportFormatDefinition> formats)
        {
            // DWG and DXF give no assembly extension, only part and drawing ones.
            formats.Add(Create("dwg", "DWG (*.dwg)", ".dwg", "", ".dwg").SetTranslator("slddwgu.dll"));
            formats.Add(Create("dxf", "DXF (*.dxf)", ".dxf", "", ".dxf").SetTranslator("slddxfu.dll"));
            formats.Add(Create("step", "STEP (*.step; *.stp)", ".step", ".step", "")
                .SetTranslator("sldstepu.dll")
                .SetExportToggle(786, false));
            formats.Add(Create("iges", "IGES (*.igs)", ".igs", ".igs", "")
                .SetTranslator("sldigsu.dll")
                .SetExportToggle(109, true));
            // No translator is set here, and ExportFormatCatalogService treats an empty translator
            // as present, so these entries pass the file check. The same applies to IFC, the
            // SOLIDWORKS part entry, XAML and U3D.
            formats.Add(Create("parasolid_text", "Parasolid text (*.x_t)", ".x_t", ".x_t", ""));
            formats.Add(Create("parasolid_binary", "Parasolid binary (*.x_b)", ".x_b", ".x_b", ""));
        }

        private static void AddExchangeFormats(List<ExportFormatDefinition> formats)
        {
            formats.Add(Create("acis", "ACIS (*.sat)", ".sat", ".sat", "").SetTranslator("sldsatu.dll"));
            formats.Add(Create("ifc", "IFC (*.ifc)", ".ifc", ".ifc", ""));
            formats.Add(Create("stl", "STL (*.stl)", ".stl", ".stl", "")
                .SetTranslator("sldstlu.dll")
                .SetExportToggle(72, true));
            formats.Add(Create("vda", "VDAFS (*.vda)", ".vda", "", "").SetTranslator("sldvdafsu.dll"));
            // Only an assembly extension is given, so this entry is tied to assemblies alone.
            formats.Add(Create("solidworks_part", "SOLIDWORKS part (*.sldprt)", "", ".sldprt", ""));
        }

        private static void AddVisualizationFormats(List<ExportFormatDefinition> formats)
        {
            AddGraphicsFormats(formats);
            AddProductFormats(formats);
        }

        private static void AddGraphicsFormats(List<ExportFormatDefinition> formats)
        {
            formats.Add(Create("3dxml", "3D XML (*.3dxml)", ".3dxml", ".3dxml", "").SetTranslator("sld3dxmlu.dll"));
            formats.Add(Create("cgr", "CATIA Graphics (*.cgr)", ".cgr", ".cgr", "").SetTranslator("sldCgr.dll"));
            formats.Add(Create("hcg", "Highly Compressed Graphics (*.hcg)", ".hcg", ".hcg", "").SetTranslator("sldHcg.dll"));
            formats.Add(Create("hsf", "HOOPS HSF (*.hsf)", ".hsf", ".hsf", "").SetTranslator("sldhsf.dll"));
            formats.Add(Create("xaml", "Microsoft XAML (*.xaml)", ".xaml", ".xaml", ""));
        }

        private static void AddProductFormats(List<ExportFormatDefinition> formats)
        {
            formats.Add(Create("creo", "ProE / Creo (*.prt; *.asm)", ".prt", ".asm", "")
                .SetTranslator("sldproe.dll")
                .SetSaveAsVersion(2));
            formats.Add(Create("composer", "SOLIDWORKS Composer (*.smg)", ".smg", ".smg", "").SetTranslator("sldSMUu.dll"));
            formats.Add(Create("vrml", "VRML (*.wrl)", ".wrl", ".wrl", "")
                .SetTranslator("sldvrmlu.dll")
                .SetExportToggle(246, true));
            // Only U3D sets a closed year pair. The versioned formats below set only a first year
            // and leave 0 as the second.
            formats.Add(Create("u3d", "Universal 3D (*.u3d)", ".u3d", ".u3d", "").SetReleaseYears(2012, 2014));
        }

        private static void AddVersionedFormats(List<ExportFormatDefinition> formats)
        {
            // PNG reuses the TIFF translator, and AMF, 3MF and PLY reuse the STL one. A single
            // missing file therefore hides every format that shares it.
            formats.Add(Create("png", "PNG (*.png)", ".png", ".png", ".png")
                .SetReleaseYears(2015, 0)
                .SetTranslator("sldtiffu.dll"));
            formats.Add(Create("amf", "Additive Manufacturing Format (*.amf)", ".amf", ".amf", "")
                .SetReleaseYears(2015, 0)
                .SetTranslator("sldstlu.dll"));
            formats.Add(Create("3mf", "3D Manufacturing Format (*.3mf)", ".3mf", ".3mf", "")
                .SetReleaseYears(2017, 0)
                .SetTranslator("sldstlu.dll"));
            formats.Add(Create("ply", "Polygon File Format (*.ply)", ".ply", ".ply", "")
                .SetReleaseYears(2019, 0)
                .SetTranslator("sldstlu.dll"));
            // glTF and GLB share one translator, so they pass or fail the installation check
            // together.
            formats.Add(Create("gltf", "Extended Reality (*.gltf)", ".gltf", ".gltf", "")
                .SetReleaseYears(2019, 0)
                .SetTranslator("SWXRExporter.dll"));
            formats.Add(Create("glb", "Extended Reality binary (*.glb)", ".glb", ".glb", "")
                .SetReleaseYears(2019, 0)
                .SetTranslator("SWXRExporter.dll"));
        }

        /// <summary>
        /// Extensions are passed in part, assembly, drawing order. The setters return the
        /// definition, which lets each Add call chain them.
        /// </summary>
        private static ExportFormatDefinition Create(
            string name,
            string displayName,
            string partExtension,
            string assemblyExtension,
            string drawingExtension)
        {
            return new ExportFormatDefinition(name, displayName)
                .SetExtensions(partExtension, assemblyExtension, drawingExtension);
        }
    }
}
