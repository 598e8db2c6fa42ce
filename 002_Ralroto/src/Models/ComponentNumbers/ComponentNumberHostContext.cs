/*
 * Wraps two callbacks supplied by the host. One reads the current component-number candidates, and
 * the other takes ralroto ids keyed by file path. A null callback or a null result becomes an
 * empty list or a no-op, so callers never deal with null. Each ComponentNumberCandidate carries
 * one document's path, number, name and ralroto id. Its GetVisibleName picks the label shown for
 * that document.
 */
using System.Collections.Generic;
using System.IO;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberCandidate
    {
        public string FilePath { get; set; }
        /// <summary>A kijelzett dokumentum neve. Null/üres esetén az `FilePath` fájlneve.</summary>
        public string DisplayName { get; set; }
        public bool IsDrawing { get; set; }
        /// <summary>Rajznál a hozzá tartozó modell útvonala — lásd `HasModel`.</summary>
        public string ModelPath { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string RalrotoId { get; set; }

        /// <summary>True, ha egy modell, vagy egy rajz, amelynek a `ModelPath`-ja nem üres.</summary>
        public bool HasModel
        {
            // A model always counts as having a model, but a drawing counts only when ModelPath is
            // set. For example, IsDrawing true with ModelPath "" gives false.
            get { return !IsDrawing || !string.IsNullOrEmpty(ModelPath); }
        }

        /// <summary>A felhasználónak kijelzett név: a `DisplayName`, ennek hiányában pedig a `FilePath` fájlneve.</summary>
        public string GetVisibleName()
        {
            if (!string.IsNullOrWhiteSpace(DisplayName))
            {
                return DisplayName;
            }

            // If Path.GetFileName throws ArgumentException, for example on invalid path
            // characters, the raw FilePath (or "") is shown instead of failing.
            try
            {
                return Path.GetFileName(FilePath ?? "") ?? "";
            }
            catch (System.ArgumentException)
            {
                return FilePath ?? "";
            }
        }
    }

    internal sealed class ComponentNumberHostContext
    {
        private readonly System.Func<IReadOnlyList<ComponentNumberCandidate>> getCandidates;
        private readonly System.Action<IReadOnlyDictionary<string, string>> applyRalrotoIds;

        public ComponentNumberHostContext(System.Func<IReadOnlyList<ComponentNumberCandidate>> getCandidates)
            : this(getCandidates, null)
        {
        }

        public ComponentNumberHostContext(
            System.Func<IReadOnlyList<ComponentNumberCandidate>> getCandidates,
            System.Action<IReadOnlyDictionary<string, string>> applyRalrotoIds)
        {
            this.getCandidates = getCandidates;
            this.applyRalrotoIds = applyRalrotoIds;
        }

        public IReadOnlyList<ComponentNumberCandidate> GetCandidates()
        {
            // A missing callback and a callback that returns null both yield a new empty list, so
            // callers can iterate the result without a null check.
            return getCandidates != null ? (getCandidates() ?? new List<ComponentNumberCandidate>()) : new List<ComponentNumberCandidate>();
        }

        public void ApplyRalrotoIds(IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            // The callback runs only when it exists and the map is non-null and non-empty, so the
            // host is never called with nothing to apply.
            if (applyRalrotoIds != null && ralrotoIdsByPath != null && ralrotoIdsByPath.Count > 0)
            {
                applyRalrotoIds(ralrotoIdsByPath);
            }
        }
    }
}
