/*
 * Reads annotations from drawing views through the SolidWorks COM API and turns each one into a
 * DrawingAnnotationContent record. Each record holds the annotation's name, its position in
 * millimetres and text that depends on its type. Read walks the sheets and views the request
 * selects and counts every annotation whose type matches, but stores records only up to
 * request.Limit. GetTypeCounts tallies a sheet's annotations by type name without any filtering.
 * COM calls are wrapped so that a COMException gives an empty string, zero, null or a fallback
 * path instead of stopping the read. When both ways of listing a view's annotations fail, the
 * view's name is added to the sheet's IncompleteViewNames.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

#nullable disable
namespace ralroto.Services.SolidWorks
{
internal static class DrawingAnnotationContentReader
{
    /// <summary>
    /// SolidWorks reports positions in metres, so values are multiplied by this; for example 0.1234
    /// m becomes 123.4 mm.
    /// </summary>
    private const double MetersToMillimeters = 1000.0;

    /// <summary>
    /// matchedCount counts every type-matched annotation in the matched sheets and views, including
    /// those past Limit, so a caller can compare it with the returned list's Count to detect
    /// truncation.
    /// </summary>
    public static List<DrawingAnnotationContent> Read(
      IEnumerable<DrawingSheetViews> sheets,
      DrawingContentRequest request,
      out int matchedCount)
    {
      List<DrawingAnnotationContent> annotationContentList = new List<DrawingAnnotationContent>();
      matchedCount = 0;
      foreach (DrawingSheetViews sheet in sheets)
      {
        // Only the sheet filter is applied here; the view and type filters are applied per view in
        // AddViewAnnotations.
        if (request.IsSheetMatched(sheet.Name))
        {
          foreach (View view in sheet.Views)
            DrawingAnnotationContentReader.AddViewAnnotations(sheet, view, request, annotationContentList, ref matchedCount);
        }
      }
      return annotationContentList;
    }

    /// <summary>
    /// Counts annotations on every view of the sheet, keyed by the name from GetTypeName; the
    /// ordinal comparer keeps keys that differ only in case apart.
    /// </summary>
    public static Dictionary<string, int> GetTypeCounts(DrawingSheetViews sheet)
    {
      Dictionary<string, int> typeCounts = new Dictionary<string, int>(StringComparer.Ordinal);
      foreach (View view in sheet.Views)
      {
        foreach (Annotation annotation in DrawingAnnotationContentReader.GetAnnotations(sheet, view))
        {
          string key = DrawingAnnotationContentReader.GetTypeName(annotation);
          int num;
          // The first sighting of a type stores 1 and later ones add 1, so three notes give "note"
          // = 3.
          typeCounts[key] = typeCounts.TryGetValue(key, out num) ? num + 1 : 1;
        }
      }
      return typeCounts;
    }

    /// <summary>
    /// Prefers the count the view reports itself; only if that call throws does it list the
    /// annotations, and that listing may record the view as incomplete.
    /// </summary>
    public static int GetAnnotationCount(DrawingSheetViews sheet, View view)
    {
      try
      {
        return view.GetAnnotationCount();
      }
      catch (COMException ex)
      {
        return DrawingAnnotationContentReader.GetAnnotations(sheet, view).Count;
      }
    }

    /// <summary>
    /// Tries the bulk array first and, if that call throws, walks the view's annotation chain one
    /// by one. If the walk also fails, the partial list is still returned and the view is recorded
    /// in sheet.IncompleteViewNames, which the read service turns into warnings.
    /// </summary>
    public static List<Annotation> GetAnnotations(DrawingSheetViews sheet, View view)
    {
      List<Annotation> annotations = new List<Annotation>();
      try
      {
        DrawingAnnotationContentReader.AddAnnotations(annotations, view.GetAnnotations() as object[]);
        // Returning inside the try means the one-by-one walk runs only when the bulk call throws.
        return annotations;
      }
      catch (COMException ex)
      {
      }
      if (!DrawingAnnotationContentReader.TryAddAnnotationsOneByOne(view, annotations))
        sheet.IncompleteViewNames.Add(DrawingSheetViewReader.GetViewName(view));
      return annotations;
    }

    /// <summary>
    /// An annotation whose type cannot be read becomes "unknown". No SetTypedContent case matches
    /// that name, so its record carries only the name and position.
    /// </summary>
    public static string GetTypeName(Annotation annotation)
    {
      try
      {
        return DrawingElementTypeNames.GetAnnotationTypeName(((IAnnotation) annotation).GetType());
      }
      catch (COMException ex)
      {
        return "unknown";
      }
    }

    /// <summary>
    /// Text, LinkedText and DimensionName start empty, so a record's strings are non-null even when
    /// the type is unhandled or typed reading fails. Position and Value stay unset when their reads
    /// fail.
    /// </summary>
    public static DrawingAnnotationContent CreateContent(
      Annotation annotation,
      string sheetName,
      string viewName,
      string type)
    {
      DrawingAnnotationContent content = new DrawingAnnotationContent() { SheetName = sheetName, ViewName = viewName, Type = type, Name = DrawingAnnotationContentReader.GetText(() => annotation.GetName()), Text = "", LinkedText = "", DimensionName = "" };
      DrawingAnnotationContentReader.SetPosition(content, annotation);
      DrawingAnnotationContentReader.SetTypedContent(content, type, DrawingAnnotationContentReader.GetSpecificAnnotation(annotation));
      return content;
    }

    private static void AddViewAnnotations(
      DrawingSheetViews sheet,
      View view,
      DrawingContentRequest request,
      List<DrawingAnnotationContent> results,
      ref int matchedCount)
    {
      string viewName = DrawingSheetViewReader.GetViewName(view);
      if (!request.IsViewMatched(viewName))
        return;
      foreach (Annotation annotation in DrawingAnnotationContentReader.GetAnnotations(sheet, view))
      {
        string typeName = DrawingAnnotationContentReader.GetTypeName(annotation);
        if (request.IsTypeMatched(typeName))
        {
          ++matchedCount;
          // The limit caps only the stored records while counting continues; with Limit 10 and 25
          // matches there are 10 records and matchedCount is 25.
          if (results.Count < request.Limit)
            results.Add(DrawingAnnotationContentReader.CreateContent(annotation, sheet.Name, viewName, typeName));
        }
      }
    }

    private static void AddAnnotations(
      List<Annotation> annotations,
      object[] items)
    {
      if (items == null)
        return;
      foreach (object obj in items)
      {
        if (obj is Annotation annotation)
          annotations.Add(annotation);
      }
    }

    private static bool TryAddAnnotationsOneByOne(View view, List<Annotation> annotations)
    {
      try
      {
        // Follows GetNext3 until it returns null; annotations added before a failure remain in the
        // list.
        for (Annotation annotation = view.GetFirstAnnotation3() as Annotation; annotation != null; annotation = annotation.GetNext3() as Annotation)
          annotations.Add(annotation);
        return true;
      }
      catch (COMException ex)
      {
        // false tells GetAnnotations that the list may be partial, so it marks the view as
        // incomplete.
        return false;
      }
    }

    private static void SetPosition(DrawingAnnotationContent content, Annotation annotation)
    {
      double[] position = DrawingAnnotationContentReader.GetPosition(annotation);
      // At least X and Y are needed; otherwise the position fields are left unset.
      if (position == null || position.Length < 2)
        return;
      content.PositionXMm = Math.Round(position[0] * MetersToMillimeters, 2);
      content.PositionYMm = Math.Round(position[1] * MetersToMillimeters, 2);
    }

    private static void SetTypedContent(DrawingAnnotationContent content, string type, object specific)
    {
      if (specific == null)
        return;
      // The type name selects the interface to cast to. Because each cast uses as, an object of
      // another kind becomes null and the setter returns without change.
      switch (type)
      {
        case "note":
          DrawingAnnotationContentReader.SetNote(content, specific as Note);
          break;
        case "dimension":
          DrawingAnnotationContentReader.SetDimension(content, specific as DisplayDimension);
          break;
        case "geometric_tolerance":
          DrawingAnnotationContentReader.SetItemTexts(content, specific as Gtol);
          break;
        case "surface_finish":
          DrawingAnnotationContentReader.SetSurfaceFinish(content, specific as SFSymbol);
          break;
        case "datum_tag":
          DrawingAnnotationContentReader.SetDatumTag(content, specific as DatumTag);
          break;
        case "weld_symbol":
          DrawingAnnotationContentReader.SetWeldSymbol(content, specific as WeldSymbol);
          break;
        case "custom_symbol":
          DrawingAnnotationContentReader.SetCustomSymbol(content, specific as CustomSymbol);
          break;
      }
    }

    private static void SetNote(DrawingAnnotationContent content, Note note)
    {
      if (note == null)
        return;
      content.Text = DrawingAnnotationContentReader.GetText(() => note.GetText());
      // When the note's main text is empty, the text at index 1 is tried instead.
      if (content.Text.Length == 0)
        content.Text = DrawingAnnotationContentReader.GetText(() => note.GetTextAtIndex(1));
      content.LinkedText = DrawingAnnotationContentReader.GetText(() => note.PropertyLinkedText);
    }

    private static void SetDimension(DrawingAnnotationContent content, DisplayDimension displayDimension)
    {
      if (displayDimension == null)
        return;
      // swDimensionTextAll asks for all text parts of the dimension combined into one string.
      content.Text = DrawingAnnotationContentReader.GetText(() => displayDimension.GetText((int) swDimensionTextParts_e.swDimensionTextAll));
      Dimension dimension = DrawingAnnotationContentReader.GetDimension(displayDimension);
      if (dimension == null)
        return;
      content.DimensionName = DrawingAnnotationContentReader.GetText(() => dimension.FullName);
      // GetValue rounds to four decimals and gives null if the read throws.
      content.Value = DrawingAnnotationContentReader.GetValue(() => dimension.Value);
    }

    private static void SetItemTexts(DrawingAnnotationContent content, Gtol gtol)
    {
      if (gtol == null)
        return;
      content.Text = DrawingAnnotationContentReader.JoinTexts(() => gtol.GetTextCount(), index => gtol.GetTextAtIndex(index));
    }

    private static void SetWeldSymbol(DrawingAnnotationContent content, WeldSymbol symbol)
    {
      if (symbol == null)
        return;
      content.Text = DrawingAnnotationContentReader.JoinTexts(() => symbol.GetTextCount(), index => symbol.GetTextAtIndex(index));
    }

    private static void SetCustomSymbol(DrawingAnnotationContent content, CustomSymbol symbol)
    {
      if (symbol == null)
        return;
      content.Text = DrawingAnnotationContentReader.JoinTexts(() => symbol.GetTextCount(), index => symbol.GetTextAtIndex(index));
    }

    private static void SetDatumTag(DrawingAnnotationContent content, DatumTag tag)
    {
      if (tag == null)
        return;
      content.Text = DrawingAnnotationContentReader.GetText(() => tag.GetLabel());
    }

    private static void SetSurfaceFinish(DrawingAnnotationContent content, SFSymbol symbol)
    {
      if (symbol == null)
        return;
      // Non-empty fields are stored as name=text and joined with "; ", for example
      // "roughness_value=1.6; sampling_length=0.8".
      List<string> stringList = new List<string>();
      foreach (KeyValuePair<string, swSurfaceFinishSymbolText_e> surfaceFinishField in DrawingAnnotationContentReader.GetSurfaceFinishFields())
      {
        swSurfaceFinishSymbolText_e part = surfaceFinishField.Value;
        string text = DrawingAnnotationContentReader.GetText(() => symbol.GetText((int) part));
        if (text.Length > 0)
          stringList.Add(surfaceFinishField.Key + "=" + text);
      }
      content.Text = string.Join("; ", stringList.ToArray());
    }

    /// <summary>
    /// The order of this list fixes the order of the fields in the surface finish text.
    /// </summary>
    private static List<KeyValuePair<string, swSurfaceFinishSymbolText_e>> GetSurfaceFinishFields() => new List<KeyValuePair<string, swSurfaceFinishSymbolText_e>>()
    {
      DrawingAnnotationContentReader.Field("production_method", swSurfaceFinishSymbolText_e.swSFSymbolProductionMethod),
      DrawingAnnotationContentReader.Field("material_removal_allowance", swSurfaceFinishSymbolText_e.swSFSymbolMaterialRemovalAllowance),
      DrawingAnnotationContentReader.Field("roughness_value", swSurfaceFinishSymbolText_e.swSFSymbolRoughnessValue1),
      DrawingAnnotationContentReader.Field("roughness_value_2", swSurfaceFinishSymbolText_e.swSFSymbolRoughnessValue2),
      DrawingAnnotationContentReader.Field("roughness_value_3", swSurfaceFinishSymbolText_e.swSFSymbolRoughnessValue3),
      DrawingAnnotationContentReader.Field("maximum_roughness", swSurfaceFinishSymbolText_e.swSFSymbolMaximumRoughness),
      DrawingAnnotationContentReader.Field("minimum_roughness", swSurfaceFinishSymbolText_e.swSFSymbolMinimumRoughness),
      DrawingAnnotationContentReader.Field("other_roughness", swSurfaceFinishSymbolText_e.swSFSymbolOtherRoughnessValue),
      DrawingAnnotationContentReader.Field("roughness_spacing", swSurfaceFinishSymbolText_e.swSFSymbolRoughnessSpacing),
      DrawingAnnotationContentReader.Field("sampling_length", swSurfaceFinishSymbolText_e.swSFSymbolSamplingLength)
    };

    private static KeyValuePair<string, swSurfaceFinishSymbolText_e> Field(
      string name,
      swSurfaceFinishSymbolText_e part)
    {
      return new KeyValuePair<string, swSurfaceFinishSymbolText_e>(name, part);
    }

    /// <summary>
    /// If reading the count throws, the count is 0 and the result is empty. Otherwise indexes from
    /// 0 to count−1 are read, empty or failing entries are dropped, and the rest are joined with "
    /// | "; with count 3 and texts "A", "", "B" the result is "A | B".
    /// </summary>
    private static string JoinTexts(Func<int> getCount, Func<int, string> getText)
    {
      List<string> stringList = new List<string>();
      int num = DrawingAnnotationContentReader.GetInt(getCount);
      for (int index = 0; index < num; ++index)
      {
        int textIndex = index;
        string text = DrawingAnnotationContentReader.GetText(() => getText(textIndex));
        if (text.Length > 0)
          stringList.Add(text);
      }
      return string.Join(" | ", stringList.ToArray());
    }

    private static object GetSpecificAnnotation(Annotation annotation)
    {
      try
      {
        return annotation.GetSpecificAnnotation();
      }
      catch (COMException ex)
      {
        return null;
      }
    }

    private static Dimension GetDimension(DisplayDimension displayDimension)
    {
      try
      {
        return displayDimension.GetDimension();
      }
      catch (COMException ex)
      {
        return null;
      }
    }

    private static double[] GetPosition(Annotation annotation)
    {
      try
      {
        return annotation.GetPosition() as double[];
      }
      catch (COMException ex)
      {
        return null;
      }
    }

    /// <summary>
    /// A null result is turned into an empty string, so callers can test Length without null
    /// checks.
    /// </summary>
    private static string GetText(Func<string> read)
    {
      try
      {
        return read() ?? "";
      }
      catch (COMException ex)
      {
        return "";
      }
    }

    private static int GetInt(Func<int> read)
    {
      try
      {
        return read();
      }
      catch (COMException ex)
      {
        return 0;
      }
    }

    /// <summary>
    /// Rounds to four decimals, for example 0.0254000001 becomes 0.0254; gives no value if the read
    /// throws.
    /// </summary>
    private static double? GetValue(Func<double> read)
    {
      try
      {
        return new double?(Math.Round(read(), 4));
      }
      catch (COMException ex)
      {
        return new double?();
      }
    }
}
}
