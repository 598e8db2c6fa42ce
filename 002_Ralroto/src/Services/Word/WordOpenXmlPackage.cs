/*
 * Gives dictionary-based access to the parts of an open Word package: it walks the part graph,
 * resolves parts by URI, describes, reads and rewrites part content, creates parts by SDK type
 * name, and runs schema validation. GetParts is the one traversal that GetPart, GetParent and
 * AddPart build on. ReadXml and WritePart share the reader settings from GetReaderSettings. A
 * write replaces a part's whole stream, so an XML edit goes ReadXml, change the XDocument, then
 * WriteXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using ralroto.Models.Word;
using ralroto.Services.Office;
using static System.Convert;

namespace ralroto.Services.Word
{
    internal static class WordOpenXmlPackage
    {
        /// <summary>
        /// Depth-first walk over every part reachable from the package through relationships,
        /// yielding each part once even when several parents reference it. It is lazy, so a caller
        /// that stops early, such as FirstOrDefault in GetPart, skips the rest.
        /// </summary>
        public static IEnumerable<OpenXmlPart> GetParts(WordprocessingDocument package, CancellationToken cancellationToken)
        {
            Stack<OpenXmlPart> pending = new Stack<OpenXmlPart>(package.Parts.Select(pair => pair.OpenXmlPart));
            HashSet<string> visited = new HashSet<string>(StringComparer.Ordinal);
            while (pending.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                OpenXmlPart part = pending.Pop();
                string uri = part.Uri.ToString();
                // Parts are keyed by URI with ordinal comparison, so a part reached a second time,
                // including through a cycle, is skipped and the loop ends.
                if (!visited.Add(uri))
                    continue;
                // The check runs after the add, so the 10,001st distinct part throws before it is
                // yielded.
                if (visited.Count > 10000)
                    throw new OfficeComException("The package part limit was exceeded.");
                yield return part;
                foreach (IdPartPair child in part.Parts)
                    pending.Push(child.OpenXmlPart);
            }
        }

        /// <summary>
        /// An empty URI selects the main document part; any other value must equal a part's URI
        /// string exactly, found by walking the graph.
        /// </summary>
        public static OpenXmlPart GetPart(WordprocessingDocument package, string uri, CancellationToken cancellationToken)
        {
            if (uri.Length == 0)
                return package.MainDocumentPart;
            return GetParts(package, cancellationToken).FirstOrDefault(value => value.Uri.ToString() == uri)
                ?? throw new OfficeComException("The requested part is not present in this Word package.");
        }

        /// <summary>
        /// "/" stands for the package itself, so relationships can hang off the package root; an
        /// empty string still means the main document part.
        /// </summary>
        public static OpenXmlPartContainer GetParent(WordprocessingDocument package, string uri, CancellationToken cancellationToken)
        {
            if (uri == "/")
                return package;
            return GetPart(package, uri, cancellationToken);
        }

        public static Dictionary<string, object> DescribePart(OpenXmlPart part)
        {
            using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                return new Dictionary<string, object>
                {
                    { "part", part.Uri.ToString() },
                    { "part_type", part.GetType().Name },
                    { "content_type", part.ContentType },
                    { "relationship_type", part.RelationshipType },
                    { "bytes", stream.Length }
                };
            }
        }

        public static Dictionary<string, object> ReadPart(OpenXmlPart part, string format)
        {
            // With no format given, XML content types are returned as text and all others as
            // base64.
            if (format.Length == 0)
                format = IsXml(part) ? "xml" : "base64";
            if (format != "xml" && format != "base64")
                throw new OfficeComException("Part format must be xml or base64.");
            Dictionary<string, object> result = DescribePart(part);
            if (format == "xml")
            {
                result["xml"] = ReadXml(part).ToString(SaveOptions.DisableFormatting);
            }
            else
            {
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                using (MemoryStream memory = new MemoryStream())
                {
                    // The size is checked before copying; since base64 grows by a third, the
                    // largest accepted part gives about 2,000,000 characters.
                    if (stream.Length > 1500000) throw new OfficeComException("The binary part is too large for a JSON result.");
                    stream.CopyTo(memory);
                    result["base64"] = ToBase64String(memory.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Whitespace is preserved on load, so a later WriteXml keeps the part's own spacing;
        /// non-XML parts throw here instead of failing in the parser.
        /// </summary>
        public static XDocument ReadXml(OpenXmlPart part)
        {
            if (!IsXml(part))
                throw new OfficeComException("This operation requires an XML part.");
            using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
            using (XmlReader reader = XmlReader.Create(stream, GetReaderSettings()))
                return XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// Any DTD makes the reader throw, no external resources are resolved, and input over
        /// 16,777,216 characters is refused.
        /// </summary>
        public static XmlReaderSettings GetReaderSettings()
        {
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersInDocument = 16777216
            };
        }

        private static bool IsXml(OpenXmlPart part)
        {
            // A content type counts as XML when it ends in +xml in any case, or is exactly
            // application/xml or text/xml; image/png, for example, does not.
            return part.ContentType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase)
                || part.ContentType == "application/xml" || part.ContentType == "text/xml";
        }

        public static void WriteXml(OpenXmlPart part, XDocument document)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF-8 without a byte order mark; the writer has its own using, so it is flushed
                // and closed before the stream is rewound.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings
                    { Encoding = new UTF8Encoding(false) }))
                    document.Save(writer);
                stream.Position = 0;
                part.UnloadRootElement();
                part.FeedData(stream);
            }
        }

        public static void WritePart(OpenXmlPart part, Dictionary<string, object> data)
        {
            string[] sources = { "xml", "base64", "source_path" };
            // Zero keys and two or more keys both throw, before any content is read.
            if (sources.Count(data.ContainsKey) != 1)
                throw new OfficeComException("Provide exactly one of xml, base64 or source_path.");
            // source_path is read through WordOpenXmlFiles, base64 is decoded (bad input throws
            // FormatException), and xml is encoded as UTF-8; the buffer is read-only.
            using (MemoryStream stream = new MemoryStream(data.ContainsKey("source_path")
                ? WordOpenXmlFiles.ReadFile(WordOpenXmlJson.GetText(data, "source_path", true))
                : data.ContainsKey("base64")
                    ? Convert.FromBase64String(WordOpenXmlJson.GetText(data, "base64", true))
                    : Encoding.UTF8.GetBytes(WordOpenXmlJson.GetText(data, "xml", true)), false))
            {
                // For XML parts the payload is parsed once only to reject malformed XML or a DTD
                // before the part is changed, then rewound so FeedData gets every byte. Non-XML
                // parts take the bytes as given.
                if (IsXml(part))
                {
                    using (XmlReader reader = XmlReader.Create(stream, GetReaderSettings()))
                        XDocument.Load(reader);
                    stream.Position = 0;
                }
                part.UnloadRootElement();
                part.FeedData(stream);
            }
        }

        public static Dictionary<string, object> AddPart(
            WordprocessingDocument package, Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            string typeName = WordOpenXmlJson.GetText(data, "part_type", true);
            // The name resolves only inside the SDK's Packaging namespace; an unknown name gives
            // null rather than an exception.
            Type type = typeof(WordprocessingDocument).Assembly.GetType(
                "DocumentFormat.OpenXml.Packaging." + typeName, false);
            if (type == null || !type.IsPublic || type.IsAbstract || !typeof(OpenXmlPart).IsAssignableFrom(type) || type == typeof(ExtendedPart))
                throw new OfficeComException("part_type must name a supported Open XML SDK package part.");
            OpenXmlPartContainer parent = GetParent(package, WordOpenXmlJson.GetText(data, "parent_part", true), cancellationToken);
            string contentType = WordOpenXmlJson.GetText(data, "content_type", false);
            string requestId = WordOpenXmlJson.GetText(data, "relationship_id", false);
            // The arguments are the relationship id alone, or the content type then the id; an
            // empty id becomes null so the SDK assigns one. For example, empty content_type and
            // relationship_id give { null }.
            object[] arguments = contentType.Length == 0
                ? new object[] { requestId.Length == 0 ? null : requestId }
                : new object[] { contentType, requestId.Length == 0 ? null : requestId };
            // Picks the generic AddNewPart overload with that many parameters, closes it over the
            // requested type and invokes it on the parent; Single throws unless exactly one
            // overload fits.
            OpenXmlPart created = (OpenXmlPart)typeof(OpenXmlPartContainer)
                .GetMethods()
                .Single(value => value.Name == "AddNewPart" && value.IsGenericMethodDefinition
                    && value.GetParameters().Length == arguments.Length)
                .MakeGenericMethod(type).Invoke(parent, arguments);
            // The new part is filled from the same request, so data must also hold exactly one of
            // xml, base64 or source_path.
            WritePart(created, data);
            Dictionary<string, object> result = DescribePart(created);
            result["relationship_id"] = parent.GetIdOfPart(created);
            return result;
        }

        public static Dictionary<string, object> Validate(
            WordprocessingDocument package, Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            string version = WordOpenXmlJson.GetText(data, "version", false);
            if (version.Length == 0)
                version = "Microsoft365";
            // Accepts any FileFormatVersions name, matched case-sensitively, except None.
            if (!Enum.GetNames(typeof(FileFormatVersions)).Contains(version) || version == "None")
                throw new OfficeComException("Unsupported Open XML validation version.");
            FileFormatVersions format = (FileFormatVersions)Enum.Parse(typeof(FileFormatVersions), version);
            int limit = WordOpenXmlJson.GetInteger(data, "limit", 50, 1000);
            OpenXmlValidator validator = new OpenXmlValidator(format);
            // One error beyond the limit is requested so the result can tell if more exist. For
            // example, with limit 50 and 51 errors back, 50 are returned and has_more is true.
            validator.MaxNumberOfErrors = limit + 1;
            List<object> issues = new List<object>();
            foreach (ValidationErrorInfo error in validator.Validate(package, cancellationToken))
                issues.Add(new Dictionary<string, object>
                {
                    { "id", error.Id },
                    { "error_type", error.ErrorType.ToString() },
                    { "part", error.Part?.Uri.ToString() ?? "" },
                    { "xpath", error.Path?.XPath ?? "" }
                });
            // valid is true only when the validator reported no error at all.
            return new Dictionary<string, object>
            {
                { "valid", issues.Count == 0 },
                { "version", version },
                { "errors", issues.Take(limit).ToArray() },
                { "has_more", issues.Count > limit }
            };
        }
    }
}
