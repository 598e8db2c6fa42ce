/*
 * Builds a lazily created list of thread sizes, shared for the life of the process, from
 * hard-coded tables, and answers per-standard lookups from it. The first call to GetSizes or
 * GetBestSize goes through GetAllSizes, which runs CreateSizes once under a lock. The Add*Sizes
 * helpers then turn two table shapes into ThreadSize objects. Named rows already carry a
 * designation, diameter and pitch. Numeric rows start with a diameter followed by one or more
 * pitches. All diameters and pitches end up in millimetres, with inch values converted by
 * GetMillimetres and GetPitchFromThreadsPerInch. GetBestSize filters by standard and lets the
 * caller rank each candidate through a fit callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Static and never reset: the cached list lives as long as the process, and the tables below
    /// are read only while that list is first built.
    /// </summary>
    internal static class ThreadCatalog
    {
        /// <summary>
        /// Guards the one-time creation of _sizes so that concurrent first callers build the list
        /// once and all receive the same instance.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Null until the first GetAllSizes call; after that it holds the full list for every
        /// standard, and nothing in this class changes it again.
        /// </summary>
        private static List<ThreadSize> _sizes;
        /// <summary>
        /// Unified coarse series, given as inch values and converted on load. For example, 1/4-20
        /// gives a major diameter of 0.25 x 25.4 = 6.35 mm and a pitch of 25.4 / 20 = 1.27 mm.
        /// These rows share diameters with the fine table, so one diameter yields two Unified sizes
        /// with different pitches.
        /// </summary>
        private static readonly NamedThreadRow[] UnifiedCoarseRows = new[]
        {
            new NamedThreadRow("No.1-64 UNC", GetMillimetres(0.073), GetPitchFromThreadsPerInch(64.0)),
            new NamedThreadRow("No.2-56 UNC", GetMillimetres(0.086), GetPitchFromThreadsPerInch(56.0)),
            new NamedThreadRow("No.3-48 UNC", GetMillimetres(0.099), GetPitchFromThreadsPerInch(48.0)),
            new NamedThreadRow("No.4-40 UNC", GetMillimetres(0.112), GetPitchFromThreadsPerInch(40.0)),
            new NamedThreadRow("No.5-40 UNC", GetMillimetres(0.125), GetPitchFromThreadsPerInch(40.0)),
            new NamedThreadRow("No.6-32 UNC", GetMillimetres(0.138), GetPitchFromThreadsPerInch(32.0)),
            new NamedThreadRow("No.8-32 UNC", GetMillimetres(0.164), GetPitchFromThreadsPerInch(32.0)),
            new NamedThreadRow("No.10-24 UNC", GetMillimetres(0.19), GetPitchFromThreadsPerInch(24.0)),
            new NamedThreadRow("No.12-24 UNC", GetMillimetres(0.216), GetPitchFromThreadsPerInch(24.0)),
            new NamedThreadRow("1/4-20 UNC", GetMillimetres(0.25), GetPitchFromThreadsPerInch(20.0)),
            new NamedThreadRow("5/16-18 UNC", GetMillimetres(0.3125), GetPitchFromThreadsPerInch(18.0)),
            new NamedThreadRow("3/8-16 UNC", GetMillimetres(0.375), GetPitchFromThreadsPerInch(16.0)),
            new NamedThreadRow("7/16-14 UNC", GetMillimetres(0.4375), GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("1/2-13 UNC", GetMillimetres(0.5), GetPitchFromThreadsPerInch(13.0)),
            new NamedThreadRow("9/16-12 UNC", GetMillimetres(0.5625), GetPitchFromThreadsPerInch(12.0)),
            new NamedThreadRow("5/8-11 UNC", GetMillimetres(0.625), GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("3/4-10 UNC", GetMillimetres(0.75), GetPitchFromThreadsPerInch(10.0)),
            new NamedThreadRow("7/8-9 UNC", GetMillimetres(0.875), GetPitchFromThreadsPerInch(9.0)),
            new NamedThreadRow("1-8 UNC", GetMillimetres(1.0), GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("1 1/8-7 UNC", GetMillimetres(1.125), GetPitchFromThreadsPerInch(7.0)),
            new NamedThreadRow("1 1/4-7 UNC", GetMillimetres(1.25), GetPitchFromThreadsPerInch(7.0)),
            new NamedThreadRow("1 3/8-6 UNC", GetMillimetres(1.375), GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("1 1/2-6 UNC", GetMillimetres(1.5), GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("1 3/4-5 UNC", GetMillimetres(1.75), GetPitchFromThreadsPerInch(5.0)),
            new NamedThreadRow("2-4.5 UNC", GetMillimetres(2.0), GetPitchFromThreadsPerInch(4.5))
        };
        /// <summary>
        /// Unified fine series, added after the coarse rows under the same standard; for 1/4-28 the
        /// pitch is 25.4 / 28 ≈ 0.907 mm, against 1.27 mm for the coarse row of the same diameter.
        /// </summary>
        private static readonly NamedThreadRow[] UnifiedFineRows = new[]
        {
            new NamedThreadRow("No.1-72 UNF", GetMillimetres(0.073), GetPitchFromThreadsPerInch(72.0)),
            new NamedThreadRow("No.2-64 UNF", GetMillimetres(0.086), GetPitchFromThreadsPerInch(64.0)),
            new NamedThreadRow("No.3-56 UNF", GetMillimetres(0.099), GetPitchFromThreadsPerInch(56.0)),
            new NamedThreadRow("No.4-48 UNF", GetMillimetres(0.112), GetPitchFromThreadsPerInch(48.0)),
            new NamedThreadRow("No.5-44 UNF", GetMillimetres(0.125), GetPitchFromThreadsPerInch(44.0)),
            new NamedThreadRow("No.6-40 UNF", GetMillimetres(0.138), GetPitchFromThreadsPerInch(40.0)),
            new NamedThreadRow("No.8-36 UNF", GetMillimetres(0.164), GetPitchFromThreadsPerInch(36.0)),
            new NamedThreadRow("No.10-32 UNF", GetMillimetres(0.19), GetPitchFromThreadsPerInch(32.0)),
            new NamedThreadRow("No.12-28 UNF", GetMillimetres(0.216), GetPitchFromThreadsPerInch(28.0)),
            new NamedThreadRow("1/4-28 UNF", GetMillimetres(0.25), GetPitchFromThreadsPerInch(28.0)),
            new NamedThreadRow("5/16-24 UNF", GetMillimetres(0.3125), GetPitchFromThreadsPerInch(24.0)),
            new NamedThreadRow("3/8-24 UNF", GetMillimetres(0.375), GetPitchFromThreadsPerInch(24.0)),
            new NamedThreadRow("7/16-20 UNF", GetMillimetres(0.4375), GetPitchFromThreadsPerInch(20.0)),
            new NamedThreadRow("1/2-20 UNF", GetMillimetres(0.5), GetPitchFromThreadsPerInch(20.0)),
            new NamedThreadRow("9/16-18 UNF", GetMillimetres(0.5625), GetPitchFromThreadsPerInch(18.0)),
            new NamedThreadRow("5/8-18 UNF", GetMillimetres(0.625), GetPitchFromThreadsPerInch(18.0)),
            new NamedThreadRow("3/4-16 UNF", GetMillimetres(0.75), GetPitchFromThreadsPerInch(16.0)),
            new NamedThreadRow("7/8-14 UNF", GetMillimetres(0.875), GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("1-12 UNF", GetMillimetres(1.0), GetPitchFromThreadsPerInch(12.0)),
            new NamedThreadRow("1 1/8-12 UNF", GetMillimetres(1.125), GetPitchFromThreadsPerInch(12.0)),
            new NamedThreadRow("1 1/4-12 UNF", GetMillimetres(1.25), GetPitchFromThreadsPerInch(12.0)),
            new NamedThreadRow("1 3/8-12 UNF", GetMillimetres(1.375), GetPitchFromThreadsPerInch(12.0)),
            new NamedThreadRow("1 1/2-12 UNF", GetMillimetres(1.5), GetPitchFromThreadsPerInch(12.0))
        };
        /// <summary>
        /// Pipe rows give the major diameter directly in millimetres, while the pitch still comes
        /// from threads per inch; for example, G 1/4 has 13.157 mm and 25.4 / 19 ≈ 1.337 mm.
        /// </summary>
        private static readonly NamedThreadRow[] PipeRows = new[]
        {
            new NamedThreadRow("G 1/8", 9.728, GetPitchFromThreadsPerInch(28.0)),
            new NamedThreadRow("G 1/4", 13.157, GetPitchFromThreadsPerInch(19.0)),
            new NamedThreadRow("G 3/8", 16.662, GetPitchFromThreadsPerInch(19.0)),
            new NamedThreadRow("G 1/2", 20.955, GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("G 5/8", 22.911, GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("G 3/4", 26.441, GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("G 7/8", 30.201, GetPitchFromThreadsPerInch(14.0)),
            new NamedThreadRow("G 1", 33.249, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 1 1/8", 37.897, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 1 1/4", 41.91, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 1 1/2", 47.803, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 1 3/4", 53.746, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 2", 59.614, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 2 1/4", 65.71, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 2 1/2", 75.184, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 2 3/4", 81.534, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 3", 87.884, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 3 1/2", 100.33, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 4", 113.03, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 5", 138.43, GetPitchFromThreadsPerInch(11.0)),
            new NamedThreadRow("G 6", 163.83, GetPitchFromThreadsPerInch(11.0))
        };
        /// <summary>
        /// Each inner array is a diameter in millimetres followed by its pitches, so the row {6.0,
        /// 1.0, 0.75, 0.5} becomes M6x1, M6x0.75 and M6x0.5. Rows differ in length, and AddSizeRows
        /// reads every entry after the first.
        /// </summary>
        private static readonly double[][] MetricRows = new[]
        {
            new[]{1.0,0.25,0.2}, new[]{1.2,0.25,0.2}, new[]{1.4,0.3,0.2}, new[]{1.6,0.35,0.2}, new[]{1.8,0.35,0.2},
            new[]{2.0,0.4,0.25}, new[]{2.2,0.45,0.25}, new[]{2.5,0.45,0.35}, new[]{3.0,0.5,0.35}, new[]{3.5,0.6,0.35},
            new[]{4.0,0.7,0.5}, new[]{4.5,0.75,0.5}, new[]{5.0,0.8,0.5}, new[]{6.0,1.0,0.75,0.5}, new[]{7.0,1.0,0.75},
            new[]{8.0,1.25,1.0,0.75,0.5}, new[]{9.0,1.25,1.0,0.75}, new[]{10.0,1.5,1.25,1.0,0.75,0.5}, new[]{11.0,1.5,1.0,0.75},
            new[]{12.0,1.75,1.5,1.25,1.0,0.75,0.5}, new[]{14.0,2.0,1.5,1.25,1.0}, new[]{15.0,1.5,1.0}, new[]{16.0,2.0,1.5,1.0,0.75},
            new[]{17.0,1.5,1.0}, new[]{18.0,2.5,2.0,1.5,1.0}, new[]{20.0,2.5,2.0,1.5,1.0,0.75}, new[]{22.0,2.5,2.0,1.5,1.0},
            new[]{24.0,3.0,2.0,1.5,1.0}, new[]{25.0,2.0,1.5,1.0}, new[]{27.0,3.0,2.0,1.5,1.0}, new[]{28.0,2.0,1.5,1.0},
            new[]{30.0,3.5,3.0,2.0,1.5,1.0}, new[]{32.0,2.0,1.5}, new[]{33.0,3.5,3.0,2.0,1.5}, new[]{35.0,1.5},
            new[]{36.0,4.0,3.0,2.0,1.5}, new[]{39.0,4.0,3.0,2.0,1.5}, new[]{40.0,3.0,2.0,1.5}, new[]{42.0,4.5,4.0,3.0,2.0,1.5},
            new[]{45.0,4.5,4.0,3.0,2.0,1.5}, new[]{48.0,5.0,4.0,3.0,2.0,1.5}, new[]{50.0,3.0,2.0,1.5},
            new[]{52.0,5.0,4.0,3.0,2.0,1.5}, new[]{55.0,4.0,3.0,2.0,1.5}, new[]{56.0,5.5,4.0,3.0,2.0,1.5},
            new[]{58.0,4.0,3.0,2.0,1.5}, new[]{60.0,5.5,4.0,3.0,2.0,1.5}, new[]{62.0,4.0,3.0,2.0,1.5}, new[]{64.0,6.0,4.0,3.0,2.0,1.5},
            new[]{65.0,4.0,3.0,2.0,1.5}, new[]{68.0,6.0,4.0,3.0,2.0,1.5}, new[]{70.0,6.0,4.0,3.0,2.0,1.5}, new[]{72.0,6.0,4.0,3.0,2.0,1.5},
            new[]{75.0,4.0,3.0,2.0,1.5}, new[]{76.0,6.0,4.0,3.0,2.0,1.5}, new[]{80.0,6.0,4.0,3.0,2.0,1.5}
        };
        /// <summary>
        /// Same shape as MetricRows, a diameter then its pitches, expanded with the Tr prefix, so
        /// {10.0, 2.0, 1.5} gives Tr10x2 and Tr10x1.5.
        /// </summary>
        private static readonly double[][] TrapezoidalRows = new[]
        {
            new[]{8.0,1.5}, new[]{10.0,2.0,1.5}, new[]{12.0,3.0,2.0}, new[]{14.0,3.0,2.0}, new[]{16.0,4.0,2.0},
            new[]{18.0,4.0,2.0}, new[]{20.0,4.0,2.0}, new[]{22.0,8.0,5.0,3.0}, new[]{24.0,8.0,5.0,3.0}, new[]{26.0,8.0,5.0,3.0},
            new[]{28.0,8.0,5.0,3.0}, new[]{30.0,10.0,6.0,3.0}, new[]{32.0,10.0,6.0,3.0}, new[]{34.0,10.0,6.0,3.0}, new[]{36.0,10.0,6.0,3.0},
            new[]{38.0,10.0,7.0,3.0}, new[]{40.0,10.0,7.0,3.0}, new[]{42.0,10.0,7.0,3.0}, new[]{44.0,12.0,7.0,3.0}, new[]{46.0,12.0,8.0,3.0},
            new[]{48.0,12.0,8.0,3.0}, new[]{50.0,12.0,8.0,3.0}, new[]{52.0,12.0,8.0,3.0}, new[]{55.0,14.0,9.0,3.0}, new[]{60.0,14.0,9.0,3.0},
            new[]{65.0,16.0,10.0,4.0}, new[]{70.0,16.0,10.0,4.0}, new[]{75.0,16.0,10.0,4.0}, new[]{80.0,16.0,10.0,4.0}, new[]{85.0,18.0,12.0,4.0},
            new[]{90.0,18.0,12.0,4.0}, new[]{95.0,18.0,12.0,4.0}, new[]{100.0,20.0,12.0,4.0}
        };
        /// <summary>
        /// Shared by two standards: AddButtressSizes expands this table once with the S prefix and
        /// once with the Sr prefix, so each entry appears twice in the catalog, for example S22x5
        /// and Sr22x5.
        /// </summary>
        private static readonly double[][] ButtressRows = new[]
        {
            new[]{8.0,1.5}, new[]{10.0,2.0,1.5}, new[]{12.0,3.0,2.0}, new[]{14.0,3.0,2.0}, new[]{16.0,4.0,2.0},
            new[]{18.0,4.0,2.0}, new[]{20.0,4.0,2.0}, new[]{22.0,5.0,3.0}, new[]{24.0,5.0,3.0}, new[]{26.0,5.0,3.0},
            new[]{28.0,5.0,3.0}, new[]{30.0,6.0,3.0}, new[]{32.0,6.0,3.0}, new[]{36.0,6.0,3.0}, new[]{40.0,7.0,3.0},
            new[]{44.0,7.0,3.0}, new[]{48.0,8.0,3.0}, new[]{50.0,8.0,3.0}, new[]{52.0,8.0,3.0}, new[]{55.0,9.0,3.0},
            new[]{60.0,9.0,3.0}, new[]{65.0,10.0,4.0}, new[]{70.0,10.0,4.0}, new[]{75.0,10.0,4.0}, new[]{80.0,10.0,4.0},
            new[]{85.0,12.0,4.0}, new[]{90.0,12.0,4.0}, new[]{95.0,12.0,4.0}, new[]{100.0,12.0,4.0}
        };
        /// <summary>
        /// Round rows carry metric diameters but inch-based pitches; Rd 40 x 1/6 in has a pitch of
        /// 25.4 / 6 ≈ 4.233 mm.
        /// </summary>
        private static readonly NamedThreadRow[] RoundRows = new[]
        {
            new NamedThreadRow("Rd 8 x 1/10 in", 8.0, GetPitchFromThreadsPerInch(10.0)),
            new NamedThreadRow("Rd 10 x 1/10 in", 10.0, GetPitchFromThreadsPerInch(10.0)),
            new NamedThreadRow("Rd 12 x 1/10 in", 12.0, GetPitchFromThreadsPerInch(10.0)),
            new NamedThreadRow("Rd 16 x 1/8 in", 16.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 20 x 1/8 in", 20.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 24 x 1/8 in", 24.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 28 x 1/8 in", 28.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 30 x 1/8 in", 30.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 32 x 1/8 in", 32.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 36 x 1/8 in", 36.0, GetPitchFromThreadsPerInch(8.0)),
            new NamedThreadRow("Rd 40 x 1/6 in", 40.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 44 x 1/6 in", 44.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 48 x 1/6 in", 48.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 52 x 1/6 in", 52.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 56 x 1/6 in", 56.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 60 x 1/6 in", 60.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 65 x 1/6 in", 65.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 70 x 1/6 in", 70.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 75 x 1/6 in", 75.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 80 x 1/6 in", 80.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 85 x 1/6 in", 85.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 90 x 1/6 in", 90.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 95 x 1/6 in", 95.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 100 x 1/6 in", 100.0, GetPitchFromThreadsPerInch(6.0)),
            new NamedThreadRow("Rd 110 x 1/4 in", 110.0, GetPitchFromThreadsPerInch(4.0)),
            new NamedThreadRow("Rd 120 x 1/4 in", 120.0, GetPitchFromThreadsPerInch(4.0)),
            new NamedThreadRow("Rd 130 x 1/4 in", 130.0, GetPitchFromThreadsPerInch(4.0)),
            new NamedThreadRow("Rd 140 x 1/4 in", 140.0, GetPitchFromThreadsPerInch(4.0))
        };
        /// <summary>
        /// Returns a new list on every call, filled in catalog order, so callers may change it
        /// without touching the cached list; the ThreadSize objects themselves are shared. A
        /// standard with no rows yields an empty list.
        /// </summary>
        public static IList<ThreadSize> GetSizes(ThreadStandardKind standard)
        {
            List<ThreadSize> sizes = new List<ThreadSize>();
            // Scans the whole catalog on each call rather than keeping per-standard lists. The
            // result follows the CreateSizes order and, within a table, the row order and pitch
            // order.
            foreach (ThreadSize size in GetAllSizes())
            {
                if (size.Standard == standard)
                {
                    sizes.Add(size);
                }
            }

            return sizes;
        }

        /// <summary>
        /// Picks the size whose fit ranks lowest, calling getFit once for each size of the
        /// standard, and returns null when the standard has no sizes. getFit must return a non-null
        /// fit for every size after the first, because CompareTo is called on that result.
        /// </summary>
        public static ThreadSize GetBestSize(ThreadStandardKind standard, Func<ThreadSize, ThreadSizeFit> getFit)
        {
            ThreadSize best = null;
            ThreadSizeFit bestFit = null;

            foreach (ThreadSize size in GetSizes(standard))
            {
                ThreadSizeFit fit = getFit(size);
                // The first candidate is taken unconditionally, which also keeps IsBetterMatch
                // from ever receiving a null best.
                if (best == null || IsBetterMatch(fit, bestFit, size, best))
                {
                    best = size;
                    bestFit = fit;
                }
            }

            return best;
        }

        /// <summary>
        /// Ranks by the fit's CompareTo, where a negative result counts as better. On an equal fit
        /// the larger pitch wins: for a 1/4 in Unified size ranked equal in both series, 1.27 mm
        /// beats 0.907 mm. With equal fit and equal pitch it returns false, so the size met earlier
        /// in catalog order is kept.
        /// </summary>
        private static bool IsBetterMatch(ThreadSizeFit fit, ThreadSizeFit bestFit, ThreadSize size, ThreadSize best)
        {
            int comparison = fit.CompareTo(bestFit);
            if (comparison != 0)
            {
                return comparison < 0;
            }

            return size.Pitch > best.Pitch;
        }

        /// <summary>
        /// The null check and the assignment both sit inside the lock, and _sizes is set only after
        /// CreateSizes has returned, so no caller can see a half-built list.
        /// </summary>
        private static IEnumerable<ThreadSize> GetAllSizes()
        {
            lock (SyncRoot)
            {
                if (_sizes == null)
                {
                    _sizes = CreateSizes();
                }

                // Returns the cached list itself, not a copy, and callers enumerate it outside the
                // lock; this works because no code here changes the list once it is assigned.
                return _sizes;
            }
        }

        /// <summary>
        /// Fixes the catalog order: metric first, then Unified, pipe, trapezoidal, buttress and
        /// round. That order is what GetSizes returns and what breaks ties in IsBetterMatch.
        /// </summary>
        private static List<ThreadSize> CreateSizes()
        {
            List<ThreadSize> sizes = new List<ThreadSize>();
            AddMetricSizes(sizes);
            AddUnifiedSizes(sizes);
            AddPipeSizes(sizes);
            AddTrapezoidalSizes(sizes);
            AddButtressSizes(sizes);
            AddRoundSizes(sizes);
            return sizes;
        }

        /// <summary>
        /// Expands numeric rows: row[0] is the major diameter and every later entry is a pitch,
        /// each producing one ThreadSize named prefix + diameter + x + pitch. A row that holds only
        /// a diameter adds nothing.
        /// </summary>
        private static void AddSizeRows(List<ThreadSize> sizes, double[][] rows, ThreadStandardKind standard, ThreadProfileKind profile, string prefix)
        {
            foreach (double[] row in rows)
            {
                // Starts at 1 because index 0 holds the diameter, not a pitch.
                for (int pitchIndex = 1; pitchIndex < row.Length; pitchIndex++)
                {
                    sizes.Add(new ThreadSize(
                        standard,
                        prefix + FormatNumber(row[0]) + "x" + FormatNumber(row[pitchIndex]),
                        row[0],
                        row[pitchIndex],
                        profile));
                }
            }
        }

        /// <summary>
        /// Copies named rows one to one, keeping each row's own designation, diameter and pitch.
        /// </summary>
        private static void AddNamedRows(List<ThreadSize> sizes, NamedThreadRow[] rows, ThreadStandardKind standard, ThreadProfileKind profile)
        {
            foreach (NamedThreadRow row in rows)
            {
                sizes.Add(new ThreadSize(standard, row.Designation, row.MajorDiameter, row.Pitch, profile));
            }
        }

        /// <summary>
        /// Writes at most four decimals and drops trailing zeros, in the invariant culture so that
        /// designations always use a dot. 8.0 gives 8, and 1.25 gives 1.25, so M1.6x0.35 reads the
        /// same on systems whose decimal separator is a comma.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The pitch in millimetres is one inch divided by the thread count: 8 threads per inch
        /// gives 25.4 / 8 = 3.175 mm. A count of zero would yield infinity; every table here passes
        /// a positive count.
        /// </summary>
        private static double GetPitchFromThreadsPerInch(double threadsPerInch)
        {
            return GetMillimetres(1.0) / threadsPerInch;
        }

        /// <summary>
        /// Converts inches to millimetres at 25.4 mm per inch.
        /// </summary>
        private static double GetMillimetres(double inches)
        {
            return inches * 25.4;
        }

        /// <summary>
        /// Both Unified tables go under the same standard with the IsoMetric profile kind, and the
        /// coarse rows are added before the fine rows.
        /// </summary>
        private static void AddUnifiedSizes(List<ThreadSize> sizes)
        {
            AddNamedRows(sizes, UnifiedCoarseRows, ThreadStandardKind.Unified, ThreadProfileKind.IsoMetric);
            AddNamedRows(sizes, UnifiedFineRows, ThreadStandardKind.Unified, ThreadProfileKind.IsoMetric);
        }

        private static void AddPipeSizes(List<ThreadSize> sizes)
        {
            // Pipe rows are tagged with the Whitworth profile kind.
            AddNamedRows(sizes, PipeRows, ThreadStandardKind.Pipe, ThreadProfileKind.Whitworth);
        }

        /// <summary>
        /// Metric sizes are named with the M prefix, such as M12x1.75.
        /// </summary>
        private static void AddMetricSizes(List<ThreadSize> sizes)
        {
            AddSizeRows(sizes, MetricRows, ThreadStandardKind.Metric, ThreadProfileKind.IsoMetric, "M");
        }

        private static void AddTrapezoidalSizes(List<ThreadSize> sizes)
        {
            AddSizeRows(sizes, TrapezoidalRows, ThreadStandardKind.Trapezoidal, ThreadProfileKind.Trapezoidal, "Tr");
        }

        /// <summary>
        /// Adds the buttress table twice: first as Buttress with S names, then as ButtressReversed
        /// with Sr names. The two sets differ only in standard, profile and prefix, not in
        /// diameters or pitches.
        /// </summary>
        private static void AddButtressSizes(List<ThreadSize> sizes)
        {
            AddSizeRows(sizes, ButtressRows, ThreadStandardKind.Buttress, ThreadProfileKind.Buttress, "S");
            AddSizeRows(sizes, ButtressRows, ThreadStandardKind.ButtressReversed, ThreadProfileKind.ButtressReversed, "Sr");
        }

        private static void AddRoundSizes(List<ThreadSize> sizes)
        {
            AddNamedRows(sizes, RoundRows, ThreadStandardKind.Round, ThreadProfileKind.Round);
        }
        /// <summary>
        /// Immutable row for tables whose designation is not built from the numbers; it holds the
        /// display name and the major diameter and pitch, both in millimetres.
        /// </summary>
        private sealed class NamedThreadRow
        {
            public NamedThreadRow(string designation, double majorDiameter, double pitch)
            {
                Designation = designation;
                MajorDiameter = majorDiameter;
                Pitch = pitch;
            }

            public string Designation { get; }

            public double MajorDiameter { get; }

            public double Pitch { get; }
        }

    }
}
