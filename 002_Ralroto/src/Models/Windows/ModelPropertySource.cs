using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;

namespace ralroto.Models.Windows;

/// <summary>
/// Where property names were read: a model's custom properties, or the property links in the
/// title block of the active drawing or of a sheet format.
/// </summary>
internal sealed class ModelPropertySource
{
    public ModelPropertySource(string filePath, string documentTitle, IEnumerable<string> propertyNames)
        : this(ModelPropertySourceKind.Model, filePath, documentTitle, propertyNames, new DrawingTitleBlockLink[0])
    {
    }

    private ModelPropertySource(ModelPropertySourceKind kind, string filePath, string documentTitle,
        IEnumerable<string> propertyNames, IReadOnlyList<DrawingTitleBlockLink> titleBlockLinks)
    {
        Kind = kind;
        FilePath = filePath ?? "";
        DocumentTitle = documentTitle ?? "";
        PropertyNames = (propertyNames ?? Enumerable.Empty<string>()).ToList();
        TitleBlockLinks = titleBlockLinks ?? new DrawingTitleBlockLink[0];
    }

    /// <summary>Model properties are the links to the model; drawing properties are the $PRP links.</summary>
    public static ModelPropertySource CreateFromTitleBlockLinks(ModelPropertySourceKind kind, string filePath,
        string documentTitle, IEnumerable<DrawingTitleBlockLink> links)
    {
        List<DrawingTitleBlockLink> items = (links ?? Enumerable.Empty<DrawingTitleBlockLink>()).ToList();
        return new ModelPropertySource(kind, filePath, documentTitle,
            items.Where(link => !link.IsDrawingProperty).Select(link => link.Name), items);
    }

    public ModelPropertySourceKind Kind { get; private set; }

    public string FilePath { get; private set; }

    public string DocumentTitle { get; private set; }

    public List<string> PropertyNames { get; private set; }

    public IReadOnlyList<DrawingTitleBlockLink> TitleBlockLinks { get; private set; }

    public List<string> DrawingPropertyNames
    {
        get { return TitleBlockLinks.Where(link => link.IsDrawingProperty).Select(link => link.Name).ToList(); }
    }

    public bool IsTitleBlock
    {
        get { return Kind != ModelPropertySourceKind.Model; }
    }
}
