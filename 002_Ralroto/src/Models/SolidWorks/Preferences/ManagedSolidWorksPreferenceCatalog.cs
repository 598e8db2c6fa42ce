/*
 * Holds the data model for reading and writing SolidWorks preferences. Each definition describes
 * one preference with its key, group, value kind, unit, bounds and named options. It also records
 * the document kinds it applies to and the earliest release year it exists in. A filter carries a
 * document kind and a release year and asks each definition whether it applies and is available,
 * where None and 0 mean unknown and let every definition through. Catalog views and read and write
 * results are built only through static factories, which copy the caller's items into lists of
 * their own; null string inputs are stored as empty strings.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.SolidWorks.Preferences
{
    internal sealed class SolidWorksPreferenceOption
    {
        public SolidWorksPreferenceOption(string name, int value)
        {
            Name = name ?? "";
            Value = value;
        }

        public string Name { get; private set; }

        public int Value { get; private set; }
    }

    internal sealed class SolidWorksPreferenceDefinition
    {
        /// <summary>
        /// Default MinimumReleaseYear, so a definition without its own year counts as available
        /// from 2012 on.
        /// </summary>
        public const int BaselineReleaseYear = 2012;

        /// <summary>
        /// Named values of the preference; empty when the definition has none, which HasOptions
        /// reports.
        /// </summary>
        private readonly List<SolidWorksPreferenceOption> options = new List<SolidWorksPreferenceOption>();

        /// <summary>
        /// A fresh definition applies to all document kinds, has no unit and is available from
        /// BaselineReleaseYear on; ValueKind, PreferenceId, DetailingOption and the bounds keep
        /// their type defaults.
        /// </summary>
        public SolidWorksPreferenceDefinition()
        {
            Key = "";
            Group = "";
            Title = "";
            DocumentKinds = SolidWorksDocumentKinds.All;
            Unit = SolidWorksPreferenceUnit.None;
            MinimumReleaseYear = BaselineReleaseYear;
        }

        public string Key { get; set; }

        public string Group { get; set; }

        public string Title { get; set; }

        public SolidWorksPreferenceValueKind ValueKind { get; set; }

        public int PreferenceId { get; set; }

        public int DetailingOption { get; set; }

        public SolidWorksPreferenceUnit Unit { get; set; }

        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        public SolidWorksDocumentKinds DocumentKinds { get; set; }

        public int MinimumReleaseYear { get; set; }

        /// <summary>
        /// Returns the internal list itself, so adding through it changes the definition directly.
        /// </summary>
        public IList<SolidWorksPreferenceOption> Options
        {
            get { return options; }
        }

        public bool HasOptions
        {
            get { return options.Count > 0; }
        }

        /// <summary>
        /// Replaces all options; null clears them and leaves the list empty.
        /// </summary>
        public void SetOptions(IEnumerable<SolidWorksPreferenceOption> items)
        {
            options.Clear();
            if (items == null)
            {
                return;
            }
            options.AddRange(items);
        }

        /// <summary>
        /// DocumentKinds is used as bit flags: every bit of the asked kind must also be set here,
        /// so a combined kind passes only if each of its parts is included. None stands for an
        /// unknown document and always passes.
        /// </summary>
        public bool IsApplicableTo(SolidWorksDocumentKinds documentKind)
        {
            if (documentKind == SolidWorksDocumentKinds.None)
            {
                return true;
            }
            return (DocumentKinds & documentKind) == documentKind;
        }

        /// <summary>
        /// Year 0 stands for an unknown release and passes. Otherwise the year must reach
        /// MinimumReleaseYear, so a definition starting in 2015 is unavailable in 2014 and
        /// available in 2015.
        /// </summary>
        public bool IsAvailableIn(int releaseYear)
        {
            if (releaseYear == 0)
            {
                return true;
            }
            return releaseYear >= MinimumReleaseYear;
        }

        /// <summary>
        /// Linear search that returns the name of the first option with this value, or an empty
        /// string when none matches.
        /// </summary>
        public string GetOptionName(int value)
        {
            foreach (SolidWorksPreferenceOption option in options)
            {
                if (option.Value == value)
                {
                    return option.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// Names match without regard to case, and on duplicates the first wins. The value is 0
        /// when the name is not found, so callers must rely on the return value, since 0 can also
        /// be a real option value.
        /// </summary>
        public bool TryGetOptionValue(string name, out int value)
        {
            value = 0;
            foreach (SolidWorksPreferenceOption option in options)
            {
                if (String.Equals(option.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = option.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the option names with commas in list order; empty text when there are no options.
        /// </summary>
        public string GetOptionNameList()
        {
            List<string> names = new List<string>();
            foreach (SolidWorksPreferenceOption option in options)
            {
                names.Add(option.Name);
            }
            return String.Join(", ", names.ToArray());
        }
    }

    internal sealed class SolidWorksPreferenceFilter
    {
        public SolidWorksPreferenceFilter(SolidWorksDocumentKinds documentKind, int releaseYear)
        {
            DocumentKind = documentKind;
            ReleaseYear = releaseYear;
        }

        public SolidWorksDocumentKinds DocumentKind { get; private set; }

        public int ReleaseYear { get; private set; }

        /// <summary>
        /// Kind None and year 0 make both checks below pass for every definition.
        /// </summary>
        public static SolidWorksPreferenceFilter Unknown()
        {
            return new SolidWorksPreferenceFilter(SolidWorksDocumentKinds.None, 0);
        }

        public bool IsApplicable(SolidWorksPreferenceDefinition definition)
        {
            return definition.IsApplicableTo(DocumentKind);
        }

        public bool IsAvailable(SolidWorksPreferenceDefinition definition)
        {
            return definition.IsAvailableIn(ReleaseYear);
        }
    }

    internal sealed class SolidWorksPreferenceCatalogView
    {
        /// <summary>
        /// Both lists start empty, and each factory fills only one, so a groups view has no
        /// definitions and a definitions view has no groups.
        /// </summary>
        private SolidWorksPreferenceCatalogView(int releaseYear)
        {
            ReleaseYear = releaseYear;
            Groups = new List<SolidWorksPreferenceGroup>();
            Definitions = new List<SolidWorksPreferenceDefinition>();
        }

        public int ReleaseYear { get; private set; }

        public List<SolidWorksPreferenceGroup> Groups { get; private set; }

        public List<SolidWorksPreferenceDefinition> Definitions { get; private set; }

        /// <summary>
        /// Copies the groups into the view's own list; null gives an empty list.
        /// </summary>
        public static SolidWorksPreferenceCatalogView CreateGroups(int releaseYear, List<SolidWorksPreferenceGroup> groups)
        {
            SolidWorksPreferenceCatalogView view = new SolidWorksPreferenceCatalogView(releaseYear);
            if (groups != null)
            {
                view.Groups.AddRange(groups);
            }
            return view;
        }

        public static SolidWorksPreferenceCatalogView CreateDefinitions(int releaseYear, List<SolidWorksPreferenceDefinition> definitions)
        {
            SolidWorksPreferenceCatalogView view = new SolidWorksPreferenceCatalogView(releaseYear);
            if (definitions != null)
            {
                view.Definitions.AddRange(definitions);
            }
            return view;
        }
    }

    internal sealed class SolidWorksPreferenceUpdate
    {
        public SolidWorksPreferenceUpdate(string key, object value)
        {
            Key = key ?? "";
            Value = value;
        }

        public string Key { get; private set; }

        public object Value { get; private set; }
    }

    internal sealed class SolidWorksPreferenceValue
    {
        public SolidWorksPreferenceValue(SolidWorksPreferenceDefinition definition, object value, string optionName)
        {
            Definition = definition;
            Value = value;
            OptionName = optionName ?? "";
        }

        public SolidWorksPreferenceDefinition Definition { get; private set; }

        public object Value { get; private set; }

        public string OptionName { get; private set; }
    }

    internal sealed class SolidWorksPreferenceUnavailable
    {
        public SolidWorksPreferenceUnavailable(SolidWorksPreferenceDefinition definition, string reason, bool requiresNewerVersion)
        {
            Definition = definition;
            Reason = reason ?? "";
            RequiresNewerVersion = requiresNewerVersion;
        }

        public SolidWorksPreferenceDefinition Definition { get; private set; }

        public string Reason { get; private set; }

        public bool RequiresNewerVersion { get; private set; }
    }

    internal sealed class SolidWorksPreferenceChange
    {
        /// <summary>
        /// Private, so a change is created only through CreateApplied or CreateSkipped.
        /// </summary>
        private SolidWorksPreferenceChange(string key, bool isApplied, string reason)
        {
            Key = key ?? "";
            IsApplied = isApplied;
            Reason = reason ?? "";
        }

        public string Key { get; private set; }

        public bool IsApplied { get; private set; }

        public object PreviousValue { get; private set; }

        public object Value { get; private set; }

        public string OptionName { get; private set; }

        public string Reason { get; private set; }

        /// <summary>
        /// An applied change carries the previous and new values and an empty reason.
        /// </summary>
        public static SolidWorksPreferenceChange CreateApplied(string key, object previousValue, object value, string optionName)
        {
            return new SolidWorksPreferenceChange(key, true, "")
            {
                PreviousValue = previousValue,
                Value = value,
                OptionName = optionName ?? ""
            };
        }

        /// <summary>
        /// A skipped change keeps only its key and reason; PreviousValue, Value and OptionName are
        /// left unset.
        /// </summary>
        public static SolidWorksPreferenceChange CreateSkipped(string key, string reason)
        {
            return new SolidWorksPreferenceChange(key, false, reason);
        }
    }

    internal sealed class SolidWorksPreferenceGroup
    {
        public SolidWorksPreferenceGroup(string name, int count)
        {
            Name = name ?? "";
            Count = count;
        }

        public string Name { get; private set; }

        public int Count { get; private set; }
    }

    internal sealed class SolidWorksPreferenceTargetInfo
    {
        public SolidWorksPreferenceTargetInfo(string documentName, string documentPath, string documentType)
        {
            DocumentName = documentName ?? "";
            DocumentPath = documentPath ?? "";
            DocumentType = documentType ?? "";
        }

        public string DocumentName { get; private set; }

        public string DocumentPath { get; private set; }

        public string DocumentType { get; private set; }
    }

    internal sealed class SolidWorksPreferenceReadResult
    {
        /// <summary>
        /// All lists are created here, so results never expose null lists, not even failed ones.
        /// </summary>
        private SolidWorksPreferenceReadResult(bool isSuccessful, string errorMessage)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage ?? "";
            Values = new List<SolidWorksPreferenceValue>();
            UnknownKeys = new List<string>();
            Unavailable = new List<SolidWorksPreferenceUnavailable>();
        }

        public bool IsSuccessful { get; private set; }

        public string ErrorMessage { get; private set; }

        public SolidWorksPreferenceTargetInfo Target { get; private set; }

        public int ReleaseYear { get; private set; }

        public List<SolidWorksPreferenceValue> Values { get; private set; }

        public List<string> UnknownKeys { get; private set; }

        public List<SolidWorksPreferenceUnavailable> Unavailable { get; private set; }

        /// <summary>
        /// A failed result has no Target, ReleaseYear 0 and empty lists.
        /// </summary>
        public static SolidWorksPreferenceReadResult CreateFailed(string errorMessage)
        {
            return new SolidWorksPreferenceReadResult(false, errorMessage);
        }

        /// <summary>
        /// Null inputs leave the matching lists empty; otherwise the items are copied, so later
        /// edits to the caller's lists don't reach the result.
        /// </summary>
        public static SolidWorksPreferenceReadResult CreateSuccessful(SolidWorksPreferenceTargetInfo target, int releaseYear, List<SolidWorksPreferenceValue> values, List<string> unknownKeys, List<SolidWorksPreferenceUnavailable> unavailable)
        {
            SolidWorksPreferenceReadResult result = new SolidWorksPreferenceReadResult(true, "")
            {
                Target = target,
                ReleaseYear = releaseYear
            };
            if (values != null)
            {
                result.Values.AddRange(values);
            }
            if (unknownKeys != null)
            {
                result.UnknownKeys.AddRange(unknownKeys);
            }
            if (unavailable != null)
            {
                result.Unavailable.AddRange(unavailable);
            }
            return result;
        }
    }

    internal sealed class SolidWorksPreferenceWriteResult
    {
        private SolidWorksPreferenceWriteResult(bool isSuccessful, string errorMessage)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage ?? "";
            Changes = new List<SolidWorksPreferenceChange>();
        }

        public bool IsSuccessful { get; private set; }

        public string ErrorMessage { get; private set; }

        public SolidWorksPreferenceTargetInfo Target { get; private set; }

        public int ReleaseYear { get; private set; }

        public List<SolidWorksPreferenceChange> Changes { get; private set; }

        /// <summary>
        /// As with reads, a failed write result has no Target, ReleaseYear 0 and no changes.
        /// </summary>
        public static SolidWorksPreferenceWriteResult CreateFailed(string errorMessage)
        {
            return new SolidWorksPreferenceWriteResult(false, errorMessage);
        }

        /// <summary>
        /// The changes are copied into the result's own list; null gives an empty list.
        /// </summary>
        public static SolidWorksPreferenceWriteResult CreateSuccessful(SolidWorksPreferenceTargetInfo target, int releaseYear, List<SolidWorksPreferenceChange> changes)
        {
            SolidWorksPreferenceWriteResult result = new SolidWorksPreferenceWriteResult(true, "")
            {
                Target = target,
                ReleaseYear = releaseYear
            };
            if (changes != null)
            {
                result.Changes.AddRange(changes);
            }
            return result;
        }
    }
}
