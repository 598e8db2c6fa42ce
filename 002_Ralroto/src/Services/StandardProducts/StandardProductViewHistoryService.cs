/*
 * Keeps a per-user XML file of opened standard products as two lists. The recent list is newest
 * first and capped at ten. The frequent list holds up to 100 entries, ranked by opening count and
 * then by latest opening. Each public call takes the instance lock, reloads the whole file and
 * changes the lists in memory; writes are saved through a temporary file that then replaces the
 * original. I/O, access, security and XML errors reach callers only as an empty result or false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts;

internal sealed class StandardProductViewHistoryService
{
    /// <summary>
    /// Sets both how many entries either getter returns and how long the stored recent list may
    /// grow.
    /// </summary>
    internal const int DisplayedEntryCount = 10;
    /// <summary>
    /// After each opening only the 100 best-ranked frequent entries are kept. If 100 entries have
    /// all been opened at least twice, a newly opened standard at count 1 is dropped at once.
    /// </summary>
    private const int MaximumCountedStandards = 100;
    private const string RootElementName = "standardProductHistory";
    private const string RecentElementName = "recent";
    private const string FrequentElementName = "frequent";
    private const string EntryElementName = "standard";
    private readonly string _filePath;
    /// <summary>
    /// The lock belongs to the instance, so it orders only calls made through the same object.
    /// </summary>
    private readonly object _syncRoot = new();

    internal StandardProductViewHistoryService(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("History file path must not be empty.", nameof(filePath));
        }

        // Resolved once, so a relative path is fixed against the working directory at
        // construction.
        _filePath = Path.GetFullPath(filePath);
    }

    internal static StandardProductViewHistoryService Default =>
        DefaultInstance.Value;

    internal List<StandardProductHistoryEntry> GetRecentStandards()
    {
        lock (_syncRoot)
        {
            // The stored recent list is newest first, so the first ten entries are the latest
            // openings.
            return LoadHistory().Recent.Take(DisplayedEntryCount).ToList();
        }
    }

    internal List<StandardProductHistoryEntry> GetFrequentStandards()
    {
        lock (_syncRoot)
        {
            // Sorted again on read because the entries come straight from the file, in whatever
            // order it holds them.
            return OrderByFrequency(LoadHistory().Frequent)
                .Take(DisplayedEntryCount)
                .ToList();
        }
    }

    internal bool RecordStandardOpening(
        StandardProductHistoryEntry openedStandard,
        DateTime openedUtc)
    {
        // Invalid input is rejected before the file is touched.
        if (!IsValidEntry(openedStandard))
        {
            return false;
        }

        lock (_syncRoot)
        {
            var history = LoadHistory();
            SetRecentStandard(history.Recent, openedStandard, openedUtc);
            UpdateFrequentStandard(history.Frequent, openedStandard, openedUtc);
            return TrySave(history);
        }
    }

    internal bool ClearRecentStandards()
    {
        lock (_syncRoot)
        {
            var history = LoadHistory();
            history.Recent.Clear();
            return TrySave(history);
        }
    }

    internal bool ClearFrequentStandards()
    {
        lock (_syncRoot)
        {
            var history = LoadHistory();
            history.Frequent.Clear();
            return TrySave(history);
        }
    }

    private static void SetRecentStandard(
        List<StandardProductHistoryEntry> recent,
        StandardProductHistoryEntry openedStandard,
        DateTime openedUtc)
    {
        // Removing by ID first moves a reopened standard to the front instead of duplicating it.
        // Recent snapshots carry count 0, so no count attribute is written for them.
        recent.RemoveAll(entry => entry.StandardId == openedStandard.StandardId);
        recent.Insert(0, CreateSnapshot(openedStandard, openedUtc, 0));

        if (recent.Count > DisplayedEntryCount)
        {
            recent.RemoveRange(
                DisplayedEntryCount,
                recent.Count - DisplayedEntryCount);
        }
    }

    private static void UpdateFrequentStandard(
        List<StandardProductHistoryEntry> frequent,
        StandardProductHistoryEntry openedStandard,
        DateTime openedUtc)
    {
        var previousEntry = frequent.FirstOrDefault(
            entry => entry.StandardId == openedStandard.StandardId);
        // A first opening starts at 1 and a repeat adds one to the stored count, so 5 becomes 6.
        var openingCount = previousEntry == null
            ? 1
            : GetIncrementedCount(previousEntry.OpeningCount);

        if (previousEntry != null)
        {
            frequent.Remove(previousEntry);
        }

        frequent.Add(CreateSnapshot(openedStandard, openedUtc, openingCount));

        // Re-ranking places the new snapshot by count and then by time, and the list is refilled
        // with the top 100 in ranked order.
        var retainedEntries = OrderByFrequency(frequent)
            .Take(MaximumCountedStandards)
            .ToList();
        frequent.Clear();
        frequent.AddRange(retainedEntries);
    }

    private static int GetIncrementedCount(int openingCount)
    {
        // Stops at int.MaxValue instead of wrapping round to a negative count.
        return openingCount >= int.MaxValue ? openingCount : openingCount + 1;
    }

    private static bool IsValidEntry(StandardProductHistoryEntry entry)
    {
        return entry != null
            && entry.StandardId > 0
            && !string.IsNullOrWhiteSpace(entry.StandardNumber);
    }

    private static StandardProductHistoryEntry CreateSnapshot(
        StandardProductHistoryEntry source,
        DateTime openedUtc,
        int openingCount)
    {
        // Builds a fresh object, so the history never shares an instance with the caller, and
        // cleans each text field. Local times become UTC, while Utc and Unspecified times are kept
        // as given.
        return new StandardProductHistoryEntry
        {
            StandardId = source.StandardId,
            StandardNumber = GetXmlSafeText(source.StandardNumber),
            FullName = GetXmlSafeText(source.FullName),
            ImageUrl = GetSafeImageUrl(source.ImageUrl),
            LastOpenedUtc = openedUtc.Kind == DateTimeKind.Local
                ? openedUtc.ToUniversalTime()
                : openedUtc,
            OpeningCount = openingCount
        };
    }

    private static IEnumerable<StandardProductHistoryEntry> OrderByFrequency(
        IEnumerable<StandardProductHistoryEntry> entries)
    {
        return entries
            .OrderByDescending(entry => entry.OpeningCount)
            .ThenByDescending(entry => entry.LastOpenedUtc);
    }

    private static string GetSafeImageUrl(string imageUrl)
    {
        var trimmedImageUrl = (imageUrl ?? "").Trim();
        // Only absolute http or https URLs are kept; anything else, relative paths included,
        // becomes an empty string.
        var isSafeHttpUrl = Uri.TryCreate(trimmedImageUrl, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        return isSafeHttpUrl ? trimmedImageUrl : "";
    }

    private static string GetXmlSafeText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        var builder = new StringBuilder(text.Length);

        for (var index = 0; index < text.Length; index++)
        {
            var character = text[index];

            if (XmlConvert.IsXmlChar(character))
            {
                builder.Append(character);
                continue;
            }

            // A character that is not valid XML on its own is kept only as the high half of a
            // valid surrogate pair with the next character. In that case both halves are appended
            // and the low one is skipped; lone surrogates and other invalid characters are
            // dropped.
            var hasLowSurrogate = index + 1 < text.Length
                && XmlConvert.IsXmlSurrogatePair(text[index + 1], character);

            if (!hasLowSurrogate)
            {
                continue;
            }

            builder.Append(character).Append(text[index + 1]);
            index++;
        }

        // Trimming after filtering means text made only of whitespace and invalid characters ends
        // up empty.
        return builder.ToString().Trim();
    }

    private HistoryData LoadHistory()
    {
        var history = new HistoryData();

        if (!File.Exists(_filePath))
        {
            return history;
        }

        try
        {
            using (var reader = CreateSecureReader())
            {
                var root = XDocument.Load(reader).Root;
                ReadEntries(root, RecentElementName, history.Recent);
                ReadEntries(root, FrequentElementName, history.Frequent);
            }

            return history;
        }
        catch (Exception exception) when (IsHistoryFileException(exception))
        {
            // Only the exception type is logged. An unreadable file is treated as empty, and the
            // next successful save overwrites it.
            Trace.TraceWarning(
                "[SPHISTORY-001] Standard product history could not be " +
                $"loaded: {exception.GetType().Name}.");
            return new HistoryData();
        }
    }

    private XmlReader CreateSecureReader()
    {
        // A file containing a DTD throws XmlException here, which LoadHistory turns into empty
        // history.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null
        };

        return XmlReader.Create(_filePath, settings);
    }

    private static void ReadEntries(
        XElement root,
        string listName,
        List<StandardProductHistoryEntry> target)
    {
        var listElement = root?.Element(listName);

        if (listElement == null)
        {
            return;
        }

        foreach (var entryElement in listElement.Elements(EntryElementName))
        {
            var entry = ReadEntry(entryElement);

            // Where IDs repeat, only the first occurrence in file order is kept.
            if (entry != null
                && !target.Any(item => item.StandardId == entry.StandardId))
            {
                target.Add(entry);
            }
        }
    }

    private static StandardProductHistoryEntry ReadEntry(XElement element)
    {
        // NumberStyles.None accepts digits only. A failed parse leaves 0, so a bad id makes the
        // entry invalid and a bad count reads as 0.
        int.TryParse(
            (string)element.Attribute("id"),
            NumberStyles.None,
            CultureInfo.InvariantCulture,
            out var standardId);
        int.TryParse(
            (string)element.Attribute("count"),
            NumberStyles.None,
            CultureInfo.InvariantCulture,
            out var openingCount);
        // A time without a zone is read as UTC, and any other time is converted to UTC. If parsing
        // fails, the value stays DateTime.MinValue.
        DateTime.TryParse(
            (string)element.Attribute("opened"),
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
            out var openedUtc);
        var entry = new StandardProductHistoryEntry
        {
            StandardId = standardId,
            StandardNumber = (string)element.Attribute("number"),
            FullName = (string)element.Attribute("name"),
            ImageUrl = (string)element.Attribute("image")
        };

        // Entries read from the file go through CreateSnapshot as well, so their text and image
        // values are cleaned just like new openings.
        return IsValidEntry(entry) ? CreateSnapshot(entry, openedUtc, openingCount) : null;
    }

    private bool TrySave(HistoryData history)
    {
        // The temporary file sits beside the target under a GUID-based name.
        var temporaryPath = _filePath + "." + Guid.NewGuid().ToString("N") + ".tmp";

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            var document = CreateDocument(history);
            document.Save(temporaryPath, SaveOptions.DisableFormatting);
            ReplaceHistoryFile(temporaryPath);
            return true;
        }
        catch (Exception exception) when (IsHistoryFileException(exception))
        {
            Trace.TraceWarning(
                "[SPHISTORY-002] Standard product history could not be " +
                $"saved: {exception.GetType().Name}.");
            // On failure the temporary file is removed if it exists.
            DeleteTemporaryFile(temporaryPath);
            return false;
        }
    }

    private static XDocument CreateDocument(HistoryData history)
    {
        // The recent list is written in stored order and the frequent list in ranked order.
        return new XDocument(
            new XElement(
                RootElementName,
                new XElement(
                    RecentElementName,
                    history.Recent.Select(CreateEntryElement)),
                new XElement(
                    FrequentElementName,
                    OrderByFrequency(history.Frequent).Select(CreateEntryElement))));
    }

    private static XElement CreateEntryElement(StandardProductHistoryEntry entry)
    {
        // XElement ignores null content, so no count attribute is written when the count is 0 or
        // less; the DateTime attribute is written in XML dateTime form.
        return new XElement(
            EntryElementName,
            new XAttribute("id", entry.StandardId),
            new XAttribute("number", entry.StandardNumber ?? ""),
            new XAttribute("name", entry.FullName ?? ""),
            new XAttribute("image", entry.ImageUrl ?? ""),
            new XAttribute("opened", entry.LastOpenedUtc),
            entry.OpeningCount > 0 ? new XAttribute("count", entry.OpeningCount) : null);
    }

    private void ReplaceHistoryFile(string temporaryPath)
    {
        // File.Replace is used when a history file exists, keeping no backup; on the first save
        // the temporary file is moved into place instead.
        if (File.Exists(_filePath))
        {
            File.Replace(temporaryPath, _filePath, null);
            return;
        }

        File.Move(temporaryPath, _filePath);
    }

    private static void DeleteTemporaryFile(string temporaryPath)
    {
        // Cleanup errors of the handled kinds are only logged, so the save still returns false.
        try
        {
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
        catch (Exception exception) when (IsHistoryFileException(exception))
        {
            Trace.TraceWarning(
                "[SPHISTORY-003] Temporary history file could not be removed: " +
                $"{exception.GetType().Name}.");
        }
    }

    private static bool IsHistoryFileException(Exception exception)
    {
        // Only these exception types count as history problems; any other exception propagates to
        // the caller.
        return exception is IOException
            || exception is UnauthorizedAccessException
            || exception is SecurityException
            || exception is XmlException;
    }

    private static StandardProductViewHistoryService CreateDefault()
    {
        // The default file lives in a RALROTO folder under local application data, which TrySave
        // creates if it is missing.
        var directoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RALROTO");

        return new StandardProductViewHistoryService(
            Path.Combine(directoryPath, "StandardProductHistory.xml"));
    }

    private sealed class HistoryData
    {
        internal readonly List<StandardProductHistoryEntry> Recent =
            new List<StandardProductHistoryEntry>();
        internal readonly List<StandardProductHistoryEntry> Frequent =
            new List<StandardProductHistoryEntry>();
    }

    private static readonly Lazy<StandardProductViewHistoryService> DefaultInstance =
        new Lazy<StandardProductViewHistoryService>(CreateDefault);
}
