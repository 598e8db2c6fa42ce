/*
 * Opens a drawing through DrawingDocumentSession and builds a DrawingContentReport for one
 * requested action: tables, annotations, fonts, or by default the sheet-and-view structure. Sheets
 * and their views are read once through DrawingSheetViewReader. That list is shared by the chosen
 * action and by the warning step. The warning step runs after the action, so it can report views
 * whose annotation listing failed during it. Sizes and positions come from SolidWorks in metres
 * and are converted to millimetres rounded to two decimals. A COM failure on a single property
 * leaves empty text, zero or an unset field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

#nullable disable
namespace ralroto.Services.SolidWorks
{
internal sealed class DrawingContentReadService
{
    private const double MetersToMillimeters = 1000.0;

    /// <summary>
    /// Returns null with error set when the session cannot be opened or the document is not a
    /// drawing. The using block disposes the session on every path.
    /// </summary>
    public DrawingContentReport Read(
      SldWorks application,
      DrawingContentRequest request,
      out string error)
    {
      using (DrawingDocumentSession session = DrawingDocumentSession.Open(application, request.DrawingPath, out error))
      {
        if (session == null)
          return null;
        if (session.Drawing != null)
          return DrawingContentReadService.CreateReport(session, request);
        error = "[DRAWREAD-007] The document is not a SolidWorks drawing.";
        return null;
      }
    }

    private static DrawingContentReport CreateReport(
      DrawingDocumentSession session,
      DrawingContentRequest request)
    {
      List<DrawingSheetViews> sheets = DrawingSheetViewReader.GetSheets(session.Drawing);
      DrawingContentReport report = new DrawingContentReport();
      report.DrawingPath = session.FilePath;
      report.DrawingName = DrawingContentReadService.GetText(() => session.Document.GetTitle());
      report.ActiveSheetName = DrawingContentReadService.GetActiveSheetName(session.Drawing);
      report.WasOpenedByTool = session.WasOpenedByTool;
      // The action must run before the warnings are collected, because annotation listing during
      // the action is what fills IncompleteViewNames.
      DrawingContentReadService.SetActionContent(report, sheets, request, session.Document);
      DrawingContentReadService.SetIncompleteViewWarnings(report, sheets);
      return report;
    }

    /// <summary>
    /// Any action other than Tables, Annotations or Fonts falls through to the structure report.
    /// </summary>
    private static void SetActionContent(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets,
      DrawingContentRequest request,
      ModelDoc2 document)
    {
      if (request.Action == DrawingContentAction.Tables)
      {
        DrawingContentReadService.SetTables(report, sheets, request);
      }
      else
      {
        if (request.Action == DrawingContentAction.Annotations)
        {
          DrawingContentReadService.SetAnnotations(report, sheets, request);
          return;
        }
        if (request.Action == DrawingContentAction.Fonts)
        {
          DrawingContentReadService.SetFonts(report, sheets, request, document);
          return;
        }
        DrawingContentReadService.SetStructure(report, sheets, request);
      }
    }

    private static void SetIncompleteViewWarnings(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets)
    {
      foreach (DrawingSheetViews sheet in sheets)
      {
        // Adds one warning per incomplete view, naming both the view and its sheet.
        foreach (string incompleteViewName in sheet.IncompleteViewNames)
          report.Warnings.Add("[DRAWREAD-008] SolidWorks failed while listing the annotations of view '" + incompleteViewName + "' on sheet '" + sheet.Name + "'; only the annotations read before the failure are included. Open the drawing in SolidWorks and read it again to get the complete view.");
      }
    }

    private static void SetTables(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets,
      DrawingContentRequest request)
    {
      int matchedCount;
      report.Tables.AddRange(DrawingTableContentReader.Read(sheets, request, out matchedCount));
      report.MatchedCount = matchedCount;
      // The report is truncated when more tables matched than were kept; for example, matchedCount
      // 25 with 10 tables kept.
      report.IsTruncated = matchedCount > report.Tables.Count;
    }

    private static void SetAnnotations(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets,
      DrawingContentRequest request)
    {
      int matchedCount;
      report.Annotations.AddRange(DrawingAnnotationContentReader.Read(sheets, request, out matchedCount));
      report.MatchedCount = matchedCount;
      report.IsTruncated = matchedCount > report.Annotations.Count;
    }

    private static void SetFonts(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets,
      DrawingContentRequest request,
      ModelDoc2 document)
    {
      // Keeps only the usage entries that the request's font filter accepts; the aggregate and the
      // item list below both use this filtered list.
      List<DrawingFontUsageEntry> fontUsageEntryList = DrawingFontUsageReader.Read(sheets, request).FindAll(entry => request.IsFontMatched(entry.FontName));
      HashSet<string> installedFonts = DrawingFontUsageReader.GetInstalledFontNames();
      // installedFonts.Contains is passed as a predicate, so the aggregator can check each font
      // name against the installed set.
      report.Fonts.AddRange(DrawingFontUsageAggregator.Aggregate(fontUsageEntryList, installedFonts.Contains));
      report.DocumentFonts.AddRange(DrawingFontUsageReader.ReadDocumentFonts(document));
      // Without a font name only the aggregated summary is filled and MatchedCount is the number
      // of aggregated fonts. With a font name, individual items up to Limit are added as well, and
      // truncation is judged against the full filtered list.
      if (request.FontName.Length == 0)
      {
        report.MatchedCount = report.Fonts.Count;
      }
      else
      {
        report.FontItems.AddRange(DrawingFontUsageAggregator.TakeItems(fontUsageEntryList, request.Limit));
        report.MatchedCount = fontUsageEntryList.Count;
        report.IsTruncated = fontUsageEntryList.Count > report.FontItems.Count;
      }
    }

    private static void SetStructure(
      DrawingContentReport report,
      List<DrawingSheetViews> sheets,
      DrawingContentRequest request)
    {
      foreach (DrawingSheetViews sheet in sheets)
      {
        if (request.IsSheetMatched(sheet.Name))
          report.Sheets.Add(DrawingContentReadService.CreateSheetContent(sheet));
      }
      // The structure report is never marked truncated; MatchedCount is simply the number of
      // sheets that passed the filter.
      report.MatchedCount = report.Sheets.Count;
    }

    private static DrawingSheetContent CreateSheetContent(DrawingSheetViews sheet)
    {
      DrawingSheetContent content = new DrawingSheetContent() { Name = sheet.Name };
      DrawingContentReadService.SetSheetProperties(content, sheet.Sheet);
      foreach (View view in sheet.Views)
        content.Views.Add(DrawingContentReadService.CreateViewContent(sheet, view));
      content.Tables.AddRange(DrawingTableContentReader.GetSummaries(sheet));
      DrawingContentReadService.SetElementCounts(content, sheet);
      return content;
    }

    private static void SetElementCounts(DrawingSheetContent content, DrawingSheetViews sheet)
    {
      foreach (KeyValuePair<string, int> typeCount in DrawingAnnotationContentReader.GetTypeCounts(sheet))
      {
        content.ElementCounts.Add(typeCount.Key, typeCount.Value);
        // AnnotationCount is the sum over all types, so it equals the total number of annotations
        // listed across the sheet's views.
        content.AnnotationCount += typeCount.Value;
      }
    }

    private static void SetSheetProperties(DrawingSheetContent content, Sheet sheet)
    {
      // These fields start empty so they are non-null even when the sheet is null or its property
      // reads fail.
      content.PaperSize = "";
      content.Scale = "";
      content.ProjectionAngle = "";
      content.SheetFormatName = "";
      content.TemplateName = "";
      if (sheet == null)
        return;
      content.SheetFormatName = DrawingContentReadService.GetText(() => sheet.GetSheetFormatName());
      content.TemplateName = DrawingContentReadService.GetText(() => sheet.GetTemplateName());
      double[] properties = DrawingContentReadService.GetSheetProperties(sheet);
      // GetProperties2 must give at least seven entries: 0 is the paper size, 2 and 3 are the
      // scale, 4 is the projection flag, and 5 and 6 are the width and height in metres. With a
      // shorter array, only the width and height are filled, from GetSize.
      if (properties == null || properties.Length < 7)
      {
        DrawingContentReadService.SetSheetSize(content, sheet);
        return;
      }
      content.PaperSize = DrawingElementTypeNames.GetPaperSizeName((int) properties[0]);
      content.Scale = DrawingContentReadService.FormatScale(properties[2], properties[3]);
      // A non-zero flag is reported as first-angle projection and zero as third-angle.
      content.ProjectionAngle = properties[4] != 0.0 ? "first" : "third";
      content.WidthMm = DrawingContentReadService.GetMillimeters(properties[5]);
      content.HeightMm = DrawingContentReadService.GetMillimeters(properties[6]);
    }

    private static double[] GetSheetProperties(Sheet sheet)
    {
      return DrawingContentReadService.GetDoubleArray(() => sheet.GetProperties2());
    }

    private static void SetSheetSize(DrawingSheetContent content, Sheet sheet)
    {
      try
      {
        double Width = 0.0;
        double Height = 0.0;
        // If GetSize throws, the width and height stay unset.
        sheet.GetSize(ref Width, ref Height);
        content.WidthMm = DrawingContentReadService.GetMillimeters(Width);
        content.HeightMm = DrawingContentReadService.GetMillimeters(Height);
      }
      catch (COMException ex)
      {
      }
    }

    private static DrawingViewContent CreateViewContent(
      DrawingSheetViews sheet,
      View view)
    {
      DrawingViewContent content = new DrawingViewContent() { Name = DrawingSheetViewReader.GetViewName(view), Type = DrawingElementTypeNames.GetViewTypeName(DrawingContentReadService.GetInt(() => view.Type)) };
      content.ModelPath = DrawingContentReadService.GetText(() => view.GetReferencedModelName());
      content.Configuration = DrawingContentReadService.GetText(() => view.ReferencedConfiguration);
      content.Scale = DrawingContentReadService.GetViewScale(view);
      content.AnnotationCount = DrawingAnnotationContentReader.GetAnnotationCount(sheet, view);
      content.TableCount = DrawingContentReadService.GetInt(() => view.GetTableAnnotationCount());
      // A view whose type name is "sheet" is flagged, so it can be told apart from real drawing
      // views.
      content.IsSheet = content.Type == "sheet";
      DrawingContentReadService.SetViewPosition(content, view);
      return content;
    }

    private static void SetViewPosition(DrawingViewContent content, View view)
    {
      double[] doubleArray = DrawingContentReadService.GetDoubleArray(() => view.Position);
      if (doubleArray == null || doubleArray.Length < 2)
        return;
      content.PositionXMm = DrawingContentReadService.GetMillimeters(doubleArray[0]);
      content.PositionYMm = DrawingContentReadService.GetMillimeters(doubleArray[1]);
    }

    private static string GetViewScale(View view)
    {
      double[] doubleArray = DrawingContentReadService.GetDoubleArray(() => view.ScaleRatio);
      // ScaleRatio needs two entries; [1, 2] gives "1:2", and anything shorter gives an empty
      // string.
      return doubleArray != null && doubleArray.Length >= 2 ? DrawingContentReadService.FormatScale(doubleArray[0], doubleArray[1]) : "";
    }

    private static string GetActiveSheetName(DrawingDoc drawing)
    {
      try
      {
        return drawing.GetCurrentSheet() is Sheet currentSheet ? DrawingContentReadService.GetText(() => currentSheet.GetName()) : "";
      }
      catch (COMException ex)
      {
        return "";
      }
    }

    private static string FormatScale(double numerator, double denominator)
    {
      // A zero denominator gives an empty string instead of a ratio like "1:0".
      return denominator == 0.0 ? "" : DrawingContentReadService.FormatNumber(numerator) + ":" + DrawingContentReadService.FormatNumber(denominator);
    }

    /// <summary>
    /// Uses up to four decimals and invariant culture, so 2.0 gives "2" and 0.33333 gives "0.3333",
    /// always with a dot.
    /// </summary>
    private static string FormatNumber(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>
    /// For example, 0.297 m gives 297 mm.
    /// </summary>
    private static double GetMillimeters(double meters) => Math.Round(meters * MetersToMillimeters, 2);

    private static double[] GetDoubleArray(Func<object> read)
    {
      try
      {
        return read() as double[];
      }
      catch (COMException ex)
      {
        return null;
      }
    }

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
}
}
