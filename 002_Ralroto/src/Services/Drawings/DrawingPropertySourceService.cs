/*
 * Reads the path, custom property names and title block links of the document active in a running
 * SolidWorks instance. Empty sources are returned when no instance is running, the connection
 * fails, or the active document cannot be read. GetActiveDocumentSources first gets the active
 * document, then reads its path and passes the same document to the custom property service for
 * names and links. COM failures in the private helpers are logged as coded trace warnings and
 * turned into null or empty values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;
using ralroto.Models.SolidWorks;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Drawings
{
    /// <summary>
    /// Безопасно читает свойства активного чертежа и компактно описывает связки штампа.
    /// </summary>
    internal sealed class DrawingPropertySourceService
    {
        private readonly DrawingCustomPropertyService _propertyService = new DrawingCustomPropertyService();

        /// <summary>
        /// Возвращает источники свойств чертежа; ошибки SolidWorks превращаются в пустые значения
        /// без ожидания и без появления каких-либо окон.
        /// </summary>
        public DrawingPropertySources GetActiveDocumentSources()
        {
            ModelDoc2 document = GetActiveDocument();
            if (document == null) return CreateEmptySources();

            return new DrawingPropertySources(
                GetDocumentPath(document),
                _propertyService.GetPropertyNames(document),
                _propertyService.GetTitleBlockLinks(document));
        }

        /// <summary>
        /// Returns null without attempting a connection when the application is not running. It
        /// also returns null when the connection fails or the active document is not a ModelDoc2.
        /// </summary>
        private static ModelDoc2 GetActiveDocument()
        {
            if (!SolidWorksConnectionService.IsApplicationRunning()) return null;
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            if (!connection.IsSuccessful) return null;

            try
            {
                return connection.Application.ActiveDoc as ModelDoc2;
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[DRAWPROPSRC-001] Could not read the active SolidWorks document: " + exception.Message);
                return null;
            }
        }

        private static string GetDocumentPath(ModelDoc2 document)
        {
            try
            {
                string path = Convert.ToString(document.GetPathName()) ?? "";
                // When GetPathName returns an empty string the document title is used instead, so
                // the result is empty only if both are empty.
                return path.Length > 0 ? path : Convert.ToString(document.GetTitle()) ?? "";
            }
            catch (COMException exception)
            {
                Trace.TraceWarning("[DRAWPROPSRC-002] Could not read the active document name: " + exception.Message);
                return "";
            }
        }

        private static DrawingPropertySources CreateEmptySources()
        {
            return new DrawingPropertySources(
                "",
                new List<string>(),
                new List<DrawingTitleBlockLink>());
        }
    }
}
