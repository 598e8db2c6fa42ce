/*
 * Holds the three responsible-person names, turning nulls into empty strings. GetMissingFields
 * lists the keys of the empty names, and IsConfigured is derived from that list.
 */
using System.Collections.Generic;

namespace ralroto.Models
{
    public sealed class ResponsiblePersonsSettings
    {
        public ResponsiblePersonsSettings(string author, string checker, string approver)
        {
            Author = author ?? "";
            Checker = checker ?? "";
            Approver = approver ?? "";
        }

        public string Author { get; }
        public string Checker { get; }
        public string Approver { get; }

        public bool IsConfigured
        {
            // Configured means at least one of the three names is filled. For example, with only
            // an author set there are two missing fields, and the settings still count as
            // configured.
            get { return GetMissingFields().Count < 3; }
        }

        public List<string> GetMissingFields()
        {
            List<string> missing = new List<string>();
            if (Author.Length == 0) missing.Add("author");
            if (Checker.Length == 0) missing.Add("checked_by");
            if (Approver.Length == 0) missing.Add("approved_by");
            return missing;
        }
    }
}
