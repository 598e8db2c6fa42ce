/*
 * Describes one legacy table template by its kind, canonical name, file path and name aliases. It
 * recognises features of this kind by a case-insensitive substring match against the aliases. Null
 * constructor arguments become empty values.
 */
using System;
using System.IO;

#nullable disable
namespace ralroto.Services.SolidWorks
{
internal sealed class DrawingLegacyTableTemplate
{
    private readonly string[] _aliases;
    
    public DrawingLegacyTableKind Kind { get; private set; }
    public string CanonicalName { get; private set; }
    public string TemplatePath { get; private set; }
    
    public DrawingLegacyTableTemplate(DrawingLegacyTableKind kind, string canonicalName, string templatePath, string[] aliases)
    {
      this.Kind = kind;
      this.CanonicalName = canonicalName ?? "";
      this.TemplatePath = templatePath ?? "";
      this._aliases = aliases ?? new string[0];
    }
    
    /// <summary>
    /// Uses the template file's name without its extension and falls back to CanonicalName if Path
    /// rejects the path.
    /// </summary>
    public string GetTemplateName()
    {
      try
      {
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.TemplatePath);
        return fileNameWithoutExtension ?? this.CanonicalName;
      }
      catch (ArgumentException ex)
      {
        return this.CanonicalName;
      }
    }
    
    /// <summary>
    /// Revision tables give 3 and kinds other than revision and weld give 1. Weld tables give 3
    /// only when sheetSize is 7 and 0 otherwise, so a weld table with sheetSize 5 gives 0.
    /// </summary>
    public int GetAddVisibility(int sheetSize) => this.Kind == DrawingLegacyTableKind.Revision ? 3 : (this.Kind == DrawingLegacyTableKind.Weld ? (sheetSize == 7 ? 3 : 0) : 1);
    
    /// <summary>
    /// A null feature name is treated as empty. A template with no aliases matches nothing, while
    /// an empty alias matches any name because IndexOf of an empty string returns 0.
    /// </summary>
    public bool IsMatch(string featureName)
    {
      foreach (string alias in this._aliases)
      {
        if ((featureName ?? "").IndexOf(alias, StringComparison.OrdinalIgnoreCase) >= 0)
          return true;
      }
      return false;
    }
}
}
