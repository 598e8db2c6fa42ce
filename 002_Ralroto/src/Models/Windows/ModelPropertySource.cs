using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;

namespace ralroto.Models.Windows
{
    /// <summary>
    /// Where property names for the main table settings come from: a model's custom properties, or
    /// the property links of a drawing title block or sheet format.
    /// </summary>
    internal sealed class ModelPropertySource
    {
        public ModelPropertySource(string filePath, string documentTitle, IEnumerable<string> propertyNames)
            : this(ModelPropertySourceKind.Model, filePath, documentTitle, propertyNames, new DrawingTitleBlockLink[0])
        {
        }

        private ModelPropertySource(ModelPropertySourceKind kind, string filePath, string documentTitle,
            IEnumerable<string> propertyNames, IEnumerable<DrawingTitleBlockLink> links)
        {
            Kind = kind;
            FilePath = filePath ?? "";
            DocumentTitle = documentTitle ?? "";
            PropertyNames = (propertyNames ?? new string[0]).ToList();
            TitleBlockLinks = (links ?? new DrawingTitleBlockLink[0]).Where(link => link != null).ToList();
        }

        public static ModelPropertySource CreateFromTitleBlockLinks(ModelPropertySourceKind kind, string filePath,
            string documentTitle, IEnumerable<DrawingTitleBlockLink> links)
        {
            List<DrawingTitleBlockLink> items = (links ?? new DrawingTitleBlockLink[0]).Where(link => link != null).ToList();
            return new ModelPropertySource(kind, filePath, documentTitle, items.Select(link => link.Name), items);
        }

        public ModelPropertySourceKind Kind { get; }
        public string FilePath { get; }
        public string DocumentTitle { get; }
        public IReadOnlyList<string> PropertyNames { get; }
        public IReadOnlyList<DrawingTitleBlockLink> TitleBlockLinks { get; }

        public bool IsTitleBlock
        {
            get { return Kind != ModelPropertySourceKind.Model; }
        }

        // Names the title block takes from the drawing document itself ($PRP links).
        public IEnumerable<string> DrawingPropertyNames
        {
            get { return TitleBlockLinks.Where(link => link.IsDrawingProperty).Select(link => link.Name).Distinct(System.StringComparer.OrdinalIgnoreCase); }
        }
    }
}
