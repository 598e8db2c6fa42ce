/*
 * Opens a temporary table workbook in Excel or LibreOffice Calc, or prints it to PDF with one of
 * them. Export picks the application: the Excel and Calc formats open the workbook for the user,
 * while PDF prefers Excel when it is registered and falls back to Calc. Both paths load the file
 * as a template, so the application holds a new untitled document and the caller can delete the
 * temporary file afterwards. After a PDF export each path closes the document or application
 * itself, but it leaves them open for interactive use. COM references are released in finally
 * blocks.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using ralroto.Models.Export;
using ralroto.Models.LibreOffice;
using ralroto.Services.LibreOffice;

namespace ralroto.Services.Export
{
    internal static class TableOfficeExportService
    {
        internal static void Export(
            string workbookPath,
            TableExportFormat format,
            string pdfPath)
        {
            if (format == TableExportFormat.Excel)
                ExportWithExcel(workbookPath, null);
            else if (format == TableExportFormat.LibreOfficeCalc)
                ExportWithCalc(workbookPath, null);
            else if (Type.GetTypeFromProgID("Excel.Application", false) != null)
            {
                // A registered ProgID does not prove that Excel starts. A COMException falls back
                // to Calc, but only if a LibreOffice program directory is found; otherwise the
                // original error is rethrown.
                try { ExportWithExcel(workbookPath, pdfPath); }
                catch (COMException)
                {
                    if (new LibreOfficeInstallationService().GetProgramDirectory().Length == 0)
                        throw;
                    ExportWithCalc(workbookPath, pdfPath);
                }
            }
            else
                ExportWithCalc(workbookPath, pdfPath);
        }

        private static void ExportWithExcel(string path, string pdfPath)
        {
            Application application = null;
            Workbooks workbooks = null;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            var keepOpen = false;
            try
            {
                // The instance is created from a CLSID and cast to the Excel Application
                // interface.
                application = (Application)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                // Alerts stay off while loading and exporting so that no dialog blocks the
                // automated run.
                application.DisplayAlerts = false;
                workbooks = application.Workbooks;
                // Workbooks.Add with a file path creates a new workbook based on that file rather
                // than opening the file itself.
                workbook = workbooks.Add(path);
                if (pdfPath != null)
                {
                    workbook.ExportAsFixedFormat(
                        XlFixedFormatType.xlTypePDF,
                        pdfPath,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
                else
                {
                    // Marking the workbook unsaved and handing control to the user makes Excel ask
                    // to save on close. keepOpen stops the finally block from quitting Excel.
                    workbook.Saved = false;
                    application.DisplayAlerts = true;
                    application.Visible = true;
                    application.UserControl = true;
                    keepOpen = true;
                }
            }
            finally
            {
                if (!keepOpen) CloseExcel(application, workbook);
                // References are released whether or not Excel was closed, and releasing them does
                // not close a visible instance left for the user.
                ReleaseComObject(workbook);
                ReleaseComObject(workbooks);
                ReleaseComObject(application);
            }
        }

        private static void CloseExcel(Application application, Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // Close(false) discards changes. Each step catches its own COM error, so Quit still
            // runs when closing the workbook fails.
            try { if (workbook != null) workbook.Close(false, Type.Missing, Type.Missing); }
            catch (COMException exception)
            {
                Trace.TraceWarning(
                    "[TABLEOFFICE-001] Could not close the export workbook: " + exception.Message);
            }
            try { if (application != null) application.Quit(); }
            catch (COMException exception)
            {
                Trace.TraceWarning(
                    "[TABLEOFFICE-002] Could not close the export Excel instance: " + exception.Message);
            }
        }

        private static void ExportWithCalc(string path, string pdfPath)
        {
            var invoker = new UnoLateBoundInvoker();
            using (ILibreOfficeUnoSession session =
                new LibreOfficeUnoSessionFactory(invoker).Create())
            {
                object document = null;
                var keepOpen = false;
                try
                {
                    var desktop = session.GetRoot("desktop", LibreOfficeApplicationKind.Calc);
                    object[] arguments =
                    {
                        CreateProperty(session, invoker, "AsTemplate", true),
                        CreateProperty(session, invoker, "Hidden", pdfPath != null)
                    };
                    document = invoker.Invoke(
                        desktop,
                        "loadComponentFromURL",
                        new Uri(path).AbsoluteUri,
                        "_blank",
                        0,
                        arguments);
                    if (document == null) throw new InvalidOperationException(
                        "Calc could not open the export workbook.");
                    // Print titles are set in both cases, so the PDF and any later printout repeat
                    // the header row.
                    SetCalcPrintHeaders(invoker, document);
                    if (pdfPath != null) SaveCalcPdf(session, invoker, document, pdfPath);
                    else
                    {
                        // Marking the document modified makes Calc treat it as unsaved, since it
                        // has no file of its own.
                        invoker.Invoke(document, "setModified", true);
                        keepOpen = true;
                    }
                }
                finally
                {
                    if (!keepOpen) CloseCalc(invoker, document);
                    ReleaseComObject(document);
                }
            }
        }

        private static void SaveCalcPdf(
            ILibreOfficeUnoSession session,
            UnoLateBoundInvoker invoker,
            object document,
            string path)
        {
            object[] arguments =
            {
                CreateProperty(session, invoker, "FilterName", "calc_pdf_Export"),
                CreateProperty(session, invoker, "Overwrite", true)
            };
            invoker.Invoke(document, "storeToURL", new Uri(path).AbsoluteUri, arguments);
        }

        private static void SetCalcPrintHeaders(
            UnoLateBoundInvoker invoker,
            object document)
        {
            object sheets = null, sheet = null, cellRange = null, sheetRange = null;
            try
            {
                sheets = invoker.Invoke(document, "getSheets");
                // Only the first sheet is used, which matches the single sheet that
                // TableWorkbookWriter creates.
                sheet = invoker.GetIndex(sheets, 0);
                cellRange = invoker.Invoke(sheet, "getCellRangeByName", "A1");
                sheetRange = invoker.Invoke(cellRange, "getRangeAddress");
                // The range address of A1 marks row 1 as the title row that repeats on each
                // printed page.
                invoker.Invoke(sheet, "setTitleRows", sheetRange);
                invoker.Invoke(sheet, "setPrintTitleRows", true);
            }
            finally
            {
                ReleaseComObject(sheetRange);
                ReleaseComObject(cellRange);
                ReleaseComObject(sheet);
                ReleaseComObject(sheets);
            }
        }

        private static object CreateProperty(
            ILibreOfficeUnoSession session,
            UnoLateBoundInvoker invoker,
            string name,
            object value)
        {
            var property = session.CreateStruct("com.sun.star.beans.PropertyValue");
            invoker.SetProperty(property, "Name", name);
            invoker.SetProperty(property, "Value", value);
            return property;
        }

        private static void CloseCalc(UnoLateBoundInvoker invoker, object document)
        {
            if (document == null) return;
            try
            {
                invoker.Invoke(document, "setModified", false);
                invoker.Invoke(document, "close", true);
            }
            catch (LibreOfficeUnoException exception)
            {
                // Close failures are only traced so they cannot replace an export error.
                Trace.TraceWarning(
                    "[TABLEOFFICE-003] Could not close the export Calc document: " + exception.Message);
            }
        }

        private static void ReleaseComObject(object value)
        {
            // Values that are not COM wrappers are skipped, and an already released wrapper is
            // ignored.
            if (value == null || !Marshal.IsComObject(value)) return;
            try { Marshal.ReleaseComObject(value); }
            catch (InvalidComObjectException) { }
        }
    }
}
