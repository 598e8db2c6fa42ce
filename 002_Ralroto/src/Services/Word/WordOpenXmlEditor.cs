/*
 * Runs XPath queries and guarded edits against the XML of one Open XML part. Query and Update both
 * load the part through WordOpenXmlPackage.ReadXml and build a namespace manager from a fixed
 * prefix table, the root's own declarations and caller-supplied mappings. They then select
 * elements with the caller's XPath. Query pages through the matches and reports each one with a
 * positional path from GetPath, which can be passed back as an XPath. Update checks the match
 * count against expected_count and the all flag, rejects overlapping targets, and parses any XML
 * fragment once. It applies one operation to every target and writes the part back only after all
 * targets succeed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using DocumentFormat.OpenXml.Packaging;
using ralroto.Models.Office;
using ralroto.Models.Word;
using ralroto.Services.Office;

namespace ralroto.Services.Word
{
    /// <summary>Applies bounded read-and-check-and-write XML edits.</summary>
    internal static class WordOpenXmlEditor
    {
        /// <summary>
        /// These prefixes are bound for every query, even when the part never declares them, so
        /// callers can write w:p or a:blip without supplying mappings; "w" may also be bound later
        /// to the root's own WordprocessingML namespace.
        /// </summary>
        private static readonly Dictionary<string, string> StandardNamespaces =
            new Dictionary<string, string>
            {
                { "w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main" },
                { "r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships" },
                { "a", "http://schemas.openxmlformats.org/drawingml/2006/main" },
                { "wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing" },
                { "pic", "http://schemas.openxmlformats.org/drawingml/2006/picture" },
                { "c", "http://schemas.openxmlformats.org/drawingml/2006/chart" },
                { "m", "http://schemas.openxmlformats.org/officeDocument/2006/math" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "w14", "http://schemas.microsoft.com/office/word/2010/wordml" },
                { "w15", "http://schemas.microsoft.com/office/word/2012/wordml" },
                { "v", "urn:schemas-microsoft-com:vml" },
                { "o", "urn:schemas-microsoft-com:office:office" }
            };
        /// <summary>Returns addressed elements without modifying the XML part.</summary>
        public static Dictionary<string, object> Query(OpenXmlPart part, Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            XDocument xml = WordOpenXmlPackage.ReadXml(part);
            XmlNamespaceManager namespaces = GetNamespaces(xml, data);
            IEnumerable<XElement> elements = xml.XPathSelectElements(WordOpenXmlJson.GetText(data, "xpath", true), namespaces);
            // Taking one element beyond limit shows whether more matches exist without counting
            // them all. Example with limit 2 and three matches past offset: the first two passes
            // add items, the third pass finds Count equal to limit, sets has_more and stops. With
            // exactly two matches the loop ends and has_more stays false.
            int offset = WordOpenXmlJson.GetInteger(data, "offset", 0, 100000), limit = WordOpenXmlJson.GetInteger(data, "limit", 50, 1000);
            List<object> items = new List<object>();
            bool hasMore = false;
            foreach (XElement element in elements.Skip(offset).Take(limit + 1))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (items.Count == limit)
                {
                    hasMore = true;
                    break;
                }
                // Each item carries the positional path, the name in {uri}local form, the
                // concatenated descendant text and the unindented element markup.
                items.Add(new Dictionary<string, object> { { "xpath", GetPath(element) }, { "name", element.Name.ToString() }, { "text", element.Value }, { "xml", element.ToString(SaveOptions.DisableFormatting) } });
            }
            // offset echoes the value used, so a caller can request the next page at offset plus
            // the number of items returned.
            return new Dictionary<string, object> { { "items", items.ToArray() }, { "offset", offset }, { "has_more", hasMore } };
        }
        /// <summary>Returns an unambiguous absolute XPath for an element.</summary>
        public static string GetPath(XElement element)
        {
            return string.Concat(element.AncestorsAndSelf().Reverse().Select(node => "/*[" + (node.ElementsBeforeSelf().Count() + 1).ToString(CultureInfo.InvariantCulture) + "]"));
        }
        private static XmlNamespaceManager GetNamespaces(XDocument xml, Dictionary<string, object> data)
        {
            XmlNamespaceManager namespaces = new XmlNamespaceManager(new NameTable());
            foreach (KeyValuePair<string, string> item in StandardNamespaces)
                namespaces.AddNamespace(item.Key, item.Value);
            if (xml.Root != null)
            {
                // The default declaration (xmlns="...") is skipped because an unprefixed XPath 1.0
                // name never matches a namespaced element; only prefixed declarations on the root
                // are copied.
                foreach (XAttribute attribute in xml.Root.Attributes().Where(attribute => attribute.IsNamespaceDeclaration))
                    if (attribute.Name.LocalName != "xmlns")
                        namespaces.AddNamespace(attribute.Name.LocalName, attribute.Value);
                // Binding "w" to the root's namespace whenever that namespace contains
                // "wordprocessingml" lets w: paths match a document whose main namespace differs
                // from the standard table entry.
                if (xml.Root.Name.NamespaceName.Contains("wordprocessingml"))
                    namespaces.AddNamespace("w", xml.Root.Name.NamespaceName);
            }
            object value;
            // Caller mappings are added last. A prefix that is not a valid NCName makes
            // VerifyNCName throw, and a missing, non-string or empty URI is rejected.
            if (data.TryGetValue("namespaces", out value))
                foreach (KeyValuePair<string, object> mapping in OfficeComJson.GetObject(value))
                {
                    XmlConvert.VerifyNCName(mapping.Key);
                    string uri = mapping.Value as string;
                    if (uri == null || uri.Length == 0) throw new OfficeComException("Namespace URIs must be nonempty strings.");
                    namespaces.AddNamespace(mapping.Key, uri);
                }
            return namespaces;
        }
        /// <summary>Applies a validated XML mutation and returns the changed element count.</summary>
        public static Dictionary<string, object> Update(OpenXmlPart part, WordOpenXmlRequest request, CancellationToken cancellationToken)
        {
            XDocument xml = WordOpenXmlPackage.ReadXml(part);
            Dictionary<string, object> data = request.Data;
            XmlNamespaceManager namespaces = GetNamespaces(xml, data);
            // At most 100001 matches are taken, one more than the highest count this code accepts,
            // so an oversized match set can never equal expected_count.
            XElement[] targets = xml.XPathSelectElements(WordOpenXmlJson.GetText(data, "xpath", true), namespaces).Take(100001).ToArray();
            // All checks run before fragment parsing and before any change, so a failed check
            // leaves the part unchanged and unwritten.
            ValidateTargets(targets, data);
            // Fragments are parsed once, with the same namespace manager as the XPath; each
            // operation copies them per target.
            XElement[] fragments = data.ContainsKey("xml") ? ParseFragments(WordOpenXmlJson.GetText(data, "xml", true), namespaces) : new XElement[0];
            foreach (XElement target in targets)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Apply(target, request.Operation, data, fragments, namespaces);
            }
            // The part is written once, after every target has been changed; an exception midway,
            // including cancellation, skips the write.
            WordOpenXmlPackage.WriteXml(part, xml);
            return new Dictionary<string, object> { { "changed_elements", targets.Length } };
        }
        private static void ValidateTargets(XElement[] targets, Dictionary<string, object> data)
        {
            // If the XPath matches a different number of elements than expected_count, the edit
            // fails, so a document that changed since it was queried cannot be edited blindly.
            int expected = WordOpenXmlJson.GetInteger(data, "expected_count", 1, 100000);
            if (targets.Length != expected || targets.Length > 100000)
                throw new OfficeComException("The XPath match count differs from expected_count. Query the document before retrying.");
            // More than one target also needs all=true, which gives two separate confirmations
            // before a multi-element edit.
            if (targets.Length > 1 && !WordOpenXmlJson.GetBoolean(data, "all"))
                throw new OfficeComException("Changing multiple elements requires all=true and the exact expected_count.");
            // If an element and one of its descendants were both selected, deleting or replacing
            // the ancestor first would leave the later edit on a detached node that is never
            // written.
            HashSet<XElement> selected = new HashSet<XElement>(targets);
            if (targets.Any(target => target.Ancestors().Any(selected.Contains)))
                throw new OfficeComException("A mutation cannot select both an element and its descendants.");
        }
        private static XElement[] ParseFragments(string text, XmlNamespaceManager namespaces)
        {
            // The fragment text is wrapped in a temporary element that declares every prefix in
            // scope, so prefixes such as w: inside the caller's XML resolve without their own
            // xmlns attributes.
            XElement root = new XElement("fragment");
            foreach (KeyValuePair<string, string> namespace_ in namespaces.GetNamespacesInScope(XmlNamespaceScope.All))
                if (namespace_.Key != "xml" && namespace_.Key.Length > 0)
                    root.SetAttributeValue(XNamespace.Xmlns + namespace_.Key, namespace_.Value);
            // The wrapper serializes as a self-closing tag. Cutting at the last "/>" turns
            // <fragment xmlns:w="..."/> into an opening tag, and the caller's text plus
            // </fragment> is appended to it.
            string opening = root.ToString(SaveOptions.DisableFormatting);
            using (StringReader stringReader = new StringReader(opening.Substring(0, opening.LastIndexOf("/>", StringComparison.Ordinal)) + ">" + text + "</fragment>"))
            using (XmlReader reader = XmlReader.Create(stringReader, WordOpenXmlPackage.GetReaderSettings()))
            {
                XElement wrapped = XElement.Load(reader, LoadOptions.PreserveWhitespace);
                // Whitespace-only text between elements is allowed. Any other top-level text,
                // comment or processing instruction is rejected.
                if (wrapped.Nodes().Any(node => !(node is XElement) && (!(node is XText) || !string.IsNullOrWhiteSpace(((XText)node).Value))))
                    throw new OfficeComException("XML fragments must contain elements, not standalone text or declarations.");
                XElement[] fragments = wrapped.Elements().ToArray();
                if (fragments.Length == 0) throw new OfficeComException("An XML fragment requires at least one element.");
                return fragments;
            }
        }
        private static void Apply(XElement target, string operation, Dictionary<string, object> data, XElement[] fragments, XmlNamespaceManager namespaces)
        {
            switch (operation)
            {
                // set_text works only on leaf elements; see SetLeafText.
                case "set_text": SetLeafText(target, WordOpenXmlJson.GetText(data, "text", true)); break;
                case "set_attribute": target.SetAttributeValue(GetAttributeName(data, namespaces), WordOpenXmlJson.GetText(data, "text", true)); break;
                // Setting an attribute value to null removes the attribute; if the attribute is
                // absent, nothing happens and no error is raised.
                case "remove_attribute": target.SetAttributeValue(GetAttributeName(data, namespaces), null); break;
                // Deleting the root is refused, and so is replacing it in the next case, because
                // the part must keep a root element.
                case "delete_element": if (target.Parent == null) throw new OfficeComException("The XML part root cannot be deleted."); target.Remove(); break;
                // Fragments are cloned for each target, so one parsed fragment can replace many
                // targets without nodes moving between them.
                case "replace_xml": if (target.Parent == null) throw new OfficeComException("Use write_part to replace an entire XML part."); target.ReplaceWith(fragments.Select(element => new XElement(element))); break;
                case "insert_xml": Insert(target, data, fragments); break;
                default: throw new OfficeComException("Unsupported XML mutation.");
            }
        }
        private static void Insert(XElement target, Dictionary<string, object> data, XElement[] fragments)
        {
            // An empty position means append.
            string position = WordOpenXmlJson.GetText(data, "position");
            // Fresh copies for each call keep the shared fragment array unattached, so every
            // target gets its own elements.
            XElement[] copy = fragments.Select(element => new XElement(element)).ToArray();
            switch (position)
            {
                case "": case "append": target.Add(copy); break;
                case "prepend": target.AddFirst(copy); break;
                case "before": case "after":
                    // before and after add siblings, which the root cannot have.
                    if (target.Parent == null) throw new OfficeComException("Cannot insert siblings of the XML part root.");
                    if (position == "before") target.AddBeforeSelf(copy); else target.AddAfterSelf(copy);
                    break;
                default: throw new OfficeComException("XML insertion position must be append, prepend, before or after.");
            }
        }
        private static XName GetAttributeName(Dictionary<string, object> data, XmlNamespaceManager namespaces)
        {
            // Three forms are accepted: Clark notation "{uri}local", a plain NCName with no
            // namespace, and "prefix:local" resolved through the same manager as the XPath. A name
            // with two or more colons is rejected.
            string name = WordOpenXmlJson.GetText(data, "attribute", true);
            if (name.StartsWith("{", StringComparison.Ordinal)) return ValidateAttributeName(XName.Get(name));
            string[] parts = name.Split(':');
            if (parts.Length == 1) return ValidateAttributeName(XName.Get(XmlConvert.VerifyNCName(name)));
            if (parts.Length != 2) throw new OfficeComException("Invalid XML attribute name.");
            string namespaceUri = namespaces.LookupNamespace(parts[0]);
            if (namespaceUri == null) throw new OfficeComException("The attribute prefix has no namespace mapping.");
            return ValidateAttributeName(XName.Get(XmlConvert.VerifyNCName(parts[1]), namespaceUri));
        }
        private static XName ValidateAttributeName(XName name)
        {
            // Namespace declarations are blocked because they would change how prefixes in the
            // part resolve; they have to arrive inside fragment XML or a whole-part write.
            if (name.Namespace == XNamespace.Xmlns || name.LocalName == "xmlns")
                throw new OfficeComException("Namespace declarations must be supplied in XML fragments or write_part.");
            return name;
        }
        /// <summary>Replaces the text of an element that contains no child elements.</summary>
        public static void SetLeafText(XElement target, string text)
        {
            // Assigning Value replaces all child nodes with one text node, so elements that
            // contain child elements are refused to keep nested runs or properties from being
            // discarded.
            if (target.HasElements) throw new OfficeComException("set_text requires a leaf element to preserve document structure.");
            target.Value = text;
            // Word drops leading and trailing spaces from w:t text unless xml:space="preserve" is
            // set, so the attribute is added whenever a WordprocessingML t element is written.
            if (target.Name.LocalName == "t" && target.Name.NamespaceName.Contains("wordprocessingml"))
                target.SetAttributeValue(XNamespace.Xml + "space", "preserve");
        }
    }
}
