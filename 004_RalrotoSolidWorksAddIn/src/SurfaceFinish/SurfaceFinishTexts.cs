/*
 * Localized texts for the surface finish window, the catalog columns and the lay entries, each
 * looked up in AddInText under one of three prefixes. Window texts fall back to their bare name,
 * while catalog and lay texts fall back to their unprefixed key. A missing translation therefore
 * shows that key rather than nothing. Nothing is cached, so each property reads its text anew.
 */
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal sealed class SurfaceFinishTexts
    {
        private const string WindowPrefix = "SurfaceFinishReferenceWindow.";
        private const string CatalogPrefix = "SurfaceFinishCatalog.";
        private const string LayPrefix = "SurfaceFinishLay.";
        private const char ChoiceSeparator = '|';

        public string WindowTitle { get { return Get("WindowTitle"); } }
        public string Heading { get { return Get("Heading"); } }
        public string Subtitle { get { return Get("Subtitle"); } }
        public string SymbolTypeLabel { get { return Get("SymbolTypeLabel"); } }
        public string SymbolAnyProcess { get { return Get("SymbolAnyProcess"); } }
        public string SymbolRemovalRequired { get { return Get("SymbolRemovalRequired"); } }
        public string SymbolRemovalProhibited { get { return Get("SymbolRemovalProhibited"); } }
        public string RaColumn { get { return Get("RaColumn"); } }
        public string MethodsColumn { get { return Get("MethodsColumn"); } }
        public string ApplicationsColumn { get { return Get("ApplicationsColumn"); } }
        public string PictureColumn { get { return Get("PictureColumn"); } }
        public string PlaceButton { get { return Get("PlaceButton"); } }
        public string ReadyHint { get { return Get("ReadyHint"); } }
        public string PlacingHintFormat { get { return Get("PlacingHintFormat"); } }
        public string NoDrawingHint { get { return Get("NoDrawingHint"); } }
        public string OptionsColumn { get { return Get("OptionsColumn"); } }
        public string AllAround { get { return Get("AllAround"); } }
        public string AllAroundHint { get { return Get("AllAroundHint"); } }
        public string LayLabel { get { return Get("LayLabel"); } }
        public string ProductionMethodLabel { get { return Get("ProductionMethodLabel"); } }
        public string ProductionMethodHint { get { return Get("ProductionMethodHint"); } }
        public string MachiningAllowanceLabel { get { return Get("MachiningAllowanceLabel"); } }
        public string MachiningAllowanceHint { get { return Get("MachiningAllowanceHint"); } }
        public string InvalidAllowanceHintFormat { get { return Get("InvalidAllowanceHintFormat"); } }

        public string[] GetProductionMethodChoices()
        {
            // The stored text is split on '|', so "A|B|C" gives three choices. The fallback has no
            // separator and gives a single choice, the name itself.
            return Get("ProductionMethodChoices").Split(ChoiceSeparator);
        }

        public string GetMethods(SurfaceFinishGrade grade)
        {
            return GetCatalogText(grade, "Methods");
        }

        public string GetApplications(SurfaceFinishGrade grade)
        {
            return GetCatalogText(grade, "Applications");
        }

        public string GetLayName(SurfaceFinishLay lay)
        {
            return GetLayText(lay, "Name");
        }

        public string GetLayDescription(SurfaceFinishLay lay)
        {
            return GetLayText(lay, "Description");
        }

        private static string GetLayText(SurfaceFinishLay lay, string field)
        {
            // For lay key X, the Name field is looked up as SurfaceFinishLay.X.Name and falls back
            // to X.Name.
            string key = lay.Key + "." + field;
            return AddInText.Get(LayPrefix + key, key);
        }

        private static string GetCatalogText(SurfaceFinishGrade grade, string column)
        {
            // A grade with key G looks up SurfaceFinishCatalog.G.Methods, falling back to
            // G.Methods.
            string key = grade.Key + "." + column;
            return AddInText.Get(CatalogPrefix + key, key);
        }

        private static string Get(string name)
        {
            // For example, Heading is looked up as SurfaceFinishReferenceWindow.Heading and falls
            // back to Heading.
            return AddInText.Get(WindowPrefix + name, name);
        }
    }
}
