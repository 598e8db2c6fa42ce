/*
 * Lists, adds and deletes relationships on the package or one of its parts, finding the parent
 * through WordOpenXmlPackage.GetParent, where "/" means the package root. Each result has the
 * four-key shape built by Describe. Internal relationships point at an existing part found by URI,
 * and external ones at an absolute http, https or mailto URI. Hyperlinks go through the SDK's
 * hyperlink API, and other external types through its external relationship API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using ralroto.Models.Word;
using ralroto.Services.Office;

namespace ralroto.Services.Word
{
    internal static class WordOpenXmlRelationships
    {
        /// <summary>
        /// Labels hyperlink relationships in listings and is the default type for external
        /// relationships.
        /// </summary>
        private const string HyperlinkType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        /// <summary>
        /// Yields part relationships, then external relationships, hyperlinks and data part
        /// references, in that order; only hyperlinks carry their own external flag.
        /// </summary>
        public static IEnumerable<object> GetRelationships(OpenXmlPartContainer parent)
        {
            foreach (IdPartPair pair in parent.Parts)
                yield return Describe(pair.RelationshipId, pair.OpenXmlPart.RelationshipType,
                    pair.OpenXmlPart.Uri.ToString(), false);
            foreach (ExternalRelationship relation in parent.ExternalRelationships)
                yield return Describe(relation.Id, relation.RelationshipType, relation.Uri.OriginalString, true);
            foreach (HyperlinkRelationship relation in parent.HyperlinkRelationships)
                yield return Describe(relation.Id, HyperlinkType, relation.Uri.OriginalString, relation.IsExternal);
            foreach (DataPartReferenceRelationship relation in parent.DataPartReferenceRelationships)
                yield return Describe(relation.Id, relation.RelationshipType, relation.DataPart.Uri.ToString(), false);
        }

        public static Dictionary<string, object> Add(
            WordprocessingDocument package, Dictionary<string, object> data, System.Threading.CancellationToken cancellationToken)
        {
            OpenXmlPartContainer parent = WordOpenXmlPackage.GetParent(package,
                WordOpenXmlJson.GetText(data, "parent_part", true), cancellationToken);
            string id = WordOpenXmlJson.GetText(data, "relationship_id", false);
            // A supplied id must be an XML NCName, or XmlConvert throws XmlException, for example
            // for an id that starts with a digit. An empty id lets the SDK choose one.
            if (id.Length > 0)
                XmlConvert.VerifyNCName(id);
            if (WordOpenXmlJson.GetBoolean(data, "external"))
                return AddExternal(parent, data, id);
            // An internal relationship takes its type from the target part, so a type or URI in
            // the request is rejected rather than ignored.
            if (data.ContainsKey("target_uri") || data.ContainsKey("relationship_type"))
                throw new OfficeComException("Internal relationships require target_part, without target_uri or relationship_type.");
            OpenXmlPart target = WordOpenXmlPackage.GetPart(package,
                WordOpenXmlJson.GetText(data, "target_part", true), cancellationToken);
            // Compared by reference; the package root can never match, because the target is
            // always a part.
            if (ReferenceEquals(parent, target))
                throw new OfficeComException("A part cannot reference itself.");
            // AddPart links the existing target to this parent, so one part can be referenced from
            // several parents; the id is read back to report the one the SDK assigned.
            OpenXmlPart relationAnchor = id.Length == 0 ? parent.AddPart(target) : parent.AddPart(target, id);
            return Describe(parent.GetIdOfPart(relationAnchor), relationAnchor.RelationshipType,
                relationAnchor.Uri.ToString(), false);
        }

        private static Dictionary<string, object> AddExternal(
            OpenXmlPartContainer parent, Dictionary<string, object> data, string id)
        {
            if (data.ContainsKey("target_part"))
                throw new OfficeComException("External relationships cannot specify target_part.");
            string target = WordOpenXmlJson.GetText(data, "target_uri", true);
            // Schemes are compared exactly, but System.Uri lowercases them, so "HTTPS:" still
            // passes; relative URIs and other schemes are refused.
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri absolute)
                || (absolute.Scheme != "https" && absolute.Scheme != "http" && absolute.Scheme != "mailto"))
                throw new OfficeComException("External links must use https, http or mailto.");
            string relationType = WordOpenXmlJson.GetText(data, "relationship_type", false);
            if (relationType.Length == 0)
                relationType = HyperlinkType;
            // Only absoluteness is checked; any absolute URI is accepted as a type.
            if (!Uri.TryCreate(relationType, UriKind.Absolute, out _))
                throw new OfficeComException("relationship_type must be an absolute URI.");
            string result;
            if (relationType == HyperlinkType)
            {
                // The hyperlink type always goes through the hyperlink API as external, so a later
                // listing shows it under hyperlinks.
                result = (id.Length == 0 ? parent.AddHyperlinkRelationship(absolute, true)
                    : parent.AddHyperlinkRelationship(absolute, true, id)).Id;
            }
            else
            {
                result = (id.Length == 0 ? parent.AddExternalRelationship(relationType, absolute)
                    : parent.AddExternalRelationship(relationType, absolute, id)).Id;
            }
            // Reports the target string exactly as supplied, not the parsed Uri.
            return Describe(result, relationType, target, true);
        }

        /// <summary>
        /// Tries the part relationship first; with requirePart true, only a part relationship
        /// qualifies and anything else reports not found.
        /// </summary>
        public static void Delete(WordprocessingDocument package, Dictionary<string, object> data,
            bool requirePart, System.Threading.CancellationToken cancellationToken)
        {
            OpenXmlPartContainer parent = WordOpenXmlPackage.GetParent(package,
                WordOpenXmlJson.GetText(data, "parent_part", true), cancellationToken);
            string id = WordOpenXmlJson.GetText(data, "relationship_id", true);
            // IdPartPair is a struct, so when nothing matches the result is a default pair whose
            // OpenXmlPart is null, which the next test relies on.
            IdPartPair internalRelation = parent.Parts.FirstOrDefault(pair => pair.RelationshipId == id);
            if (internalRelation.OpenXmlPart != null)
            {
                // The main document part is protected by identity, whichever parent holds the
                // relationship.
                if (ReferenceEquals(internalRelation.OpenXmlPart, package.MainDocumentPart))
                    throw new OfficeComException("The main Word document part cannot be deleted.");
                parent.DeletePart(id);
            }
            else if (!requirePart && parent.ExternalRelationships.Any(relation => relation.Id == id))
            {
                parent.DeleteExternalRelationship(id);
            }
            else if (!requirePart && (parent.HyperlinkRelationships.Any(relation => relation.Id == id)
                || parent.DataPartReferenceRelationships.Any(relation => relation.Id == id)))
            {
                // Hyperlinks and data part references are both removed by the same
                // reference-relationship delete.
                parent.DeleteReferenceRelationship(id);
            }
            else
                throw new OfficeComException("The requested relationship was not found.");
        }

        private static Dictionary<string, object> Describe(string id, string type, string target, bool external)
        {
            return new Dictionary<string, object>
            {
                { "relationship_id", id },
                { "relationship_type", type },
                { "target", target },
                { "external", external }
            };
        }
    }
}
