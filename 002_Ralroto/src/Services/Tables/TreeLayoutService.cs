/*
 * Turns a flat item list into tree-ordered rows using an assembly's parent-to-child file links.
 * Items are grouped by file key in first-seen order. The builder walks down from the root,
 * emitting every item of a file as rows at one level and then its children sorted by the
 * comparison, and records the row range of each parent's subtree. A file reached again on another
 * branch is emitted again, with already-shown items flagged as references; a file already on the
 * current path is not expanded, and files never reached are added at level 0. A second pass sets
 * last-sibling flags and guide-line levels, and SetCollapsedNodes uses the subtree ranges to pick
 * rows to hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models;

namespace ralroto.Services.Tables
{
    /// <summary>Builds a deterministic tree from the direct assembly-child links loaded from SOLIDWORKS.</summary>
    internal static class TreeLayoutService
    {
        public static List<TRow> Build<TItem, TRow>(
            IReadOnlyList<TItem> items,
            AssemblyStructure structure,
            ITreeItemAdapter<TItem, TRow> adapter,
            Comparison<TItem> siblingOrder)
            where TRow : TreeRowLayout
        {
            if (adapter == null)
                throw new ArgumentNullException("adapter");
            // Null is refused here because AddChildren sorts with it.
            if (siblingOrder == null)
                throw new ArgumentNullException("siblingOrder");

            var builder = new LayoutBuilder<TItem, TRow>(
                items ?? new TItem[0],
                structure,
                adapter,
                siblingOrder);
            var rows = builder.Build();
            SetTreeLines(rows);
            return rows;
        }

        /// <summary>
        /// Applies collapsed node paths to rows and returns descendant indexes to hide.
        /// </summary>
        public static HashSet<int> SetCollapsedNodes(
            IEnumerable<TreeRowLayout> rows,
            ICollection<string> collapsedNodePaths)
        {
            HashSet<int> collapsed = new HashSet<int>();
            if (rows == null)
                return collapsed;

            foreach (TreeRowLayout row in rows)
            {
                // Only rows with children can collapse, and every row's IsCollapsed is overwritten
                // on each call.
                row.IsCollapsed = row.HasChildren && collapsedNodePaths != null &&
                    collapsedNodePaths.Contains(row.NodePath);
                if (!row.IsCollapsed)
                    continue;

                // SubtreeEnd is exclusive; nested collapsed nodes add overlapping ranges, which
                // the set merges.
                for (int index = row.SubtreeStart; index < row.SubtreeEnd; index++)
                    collapsed.Add(index);
            }

            return collapsed;
        }

        private static void SetTreeLines(IReadOnlyList<TreeRowLayout> rows)
        {
            SetLastSiblings(rows);

            List<bool> ancestorHasSibling = new List<bool>();
            foreach (TreeRowLayout row in rows)
            {
                // Adds a guide at each ancestor level whose node still has siblings below it: a
                // level-2 row under a level-1 node that is not the last gets level 1.
                for (int level = 0; level < row.Level && level < ancestorHasSibling.Count; level++)
                {
                    if (ancestorHasSibling[level])
                        row.GuideLevels.Add(level);
                }

                // Drops entries deeper than this row, pads with false when a row skips levels,
                // then records at this row's level whether more siblings follow.
                while (ancestorHasSibling.Count > row.Level)
                    ancestorHasSibling.RemoveAt(ancestorHasSibling.Count - 1);
                while (ancestorHasSibling.Count < row.Level)
                    ancestorHasSibling.Add(false);
                ancestorHasSibling.Add(!row.IsLastSibling);
            }
        }

        private static void SetLastSiblings(IReadOnlyList<TreeRowLayout> rows)
        {
            HashSet<int> sibling_continues_at_level = new HashSet<int>();
            for (int index = rows.Count - 1; index >= 0; index--)
            {
                TreeRowLayout row = rows[index];
                // Scanning upwards, a level stays in the set until a shallower row clears it. With
                // levels 1,2,2,1 this marks rows 3 and 2 as last and rows 1 and 0 as not last, and
                // level-0 rows are always last.
                row.IsLastSibling = row.Level == 0 || !sibling_continues_at_level.Contains(row.Level);
                sibling_continues_at_level.RemoveWhere(
                    delegate (int level) { return level > row.Level; });
                sibling_continues_at_level.Add(row.Level);
            }
        }

        private sealed class LayoutBuilder<TItem, TRow>
            where TRow : TreeRowLayout
        {
            private readonly AssemblyStructure structure;
            private readonly ITreeItemAdapter<TItem, TRow> adapter;
            private readonly Comparison<TItem> siblingOrder;
            /// <summary>
            /// Items grouped per file key. The first item stands for the file when children are
            /// sorted and when testing for an assembly, and it always exists because a list is
            /// created only while an item is being added.
            /// </summary>
            private readonly Dictionary<string, List<TItem>> rowsByFile =
                new Dictionary<string, List<TItem>>(StringComparer.OrdinalIgnoreCase);
            private readonly List<string> fileOrder = new List<string>();
            /// <summary>
            /// Files emitted at least once; any file not in this set after the structure walk gets
            /// a level-0 node.
            /// </summary>
            private readonly HashSet<string> placedFiles =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Files on the current root-to-node path, which stops endless recursion when a file
            /// appears among its own descendants.
            /// </summary>
            private readonly HashSet<string> openFiles =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Item keys already emitted; emitting the same item a second time marks that row as a
            /// reference.
            /// </summary>
            private readonly HashSet<string> emittedItems = new HashSet<string>(StringComparer.Ordinal);
            private readonly List<TRow> rows = new List<TRow>();

            public LayoutBuilder(
                IReadOnlyList<TItem> items,
                AssemblyStructure structure,
                ITreeItemAdapter<TItem, TRow> adapter,
                Comparison<TItem> siblingOrder)
            {
                this.structure = structure;
                this.adapter = adapter;
                this.siblingOrder = siblingOrder;
                foreach (TItem item in items ?? new TItem[0])
                    AddItem(item);
            }

            public List<TRow> Build()
            {
                if (structure != null)
                {
                    // If the root file has rows, it becomes the single top node; otherwise its
                    // children become level-0 nodes directly.
                    if (rowsByFile.ContainsKey(structure.RootPath))
                        AddNode(structure.RootPath, 0, "");
                    else
                        AddChildren(structure.RootPath, 0, "");
                    // Assemblies not reached from the root then get their own top-level nodes,
                    // before the remaining unplaced files in the loop below.
                    AddAssembliesOutsideStructure();
                }

                foreach (string file in fileOrder)
                {
                    if (!placedFiles.Contains(file))
                        AddNode(file, 0, "");
                }
                return rows;
            }

            private void AddAssembliesOutsideStructure()
            {
                foreach (string file in fileOrder)
                {
                    if (placedFiles.Contains(file) || !adapter.IsAssembly(rowsByFile[file][0]))
                        continue;
                    AddNode(file, 0, "");
                }
            }

            private void AddItem(TItem item)
            {
                if (item == null)
                    return;
                string file = adapter.GetFileKey(item);
                List<TItem> items;
                if (!rowsByFile.TryGetValue(file, out items))
                {
                    items = new List<TItem>();
                    rowsByFile[file] = items;
                    fileOrder.Add(file);
                }
                items.Add(item);
            }

            private void AddNode(string file, int level, string parentNodePath)
            {
                placedFiles.Add(file);
                string nodePath = parentNodePath + ">" + file;
                int nodeStart = rows.Count;
                foreach (TItem item in rowsByFile[file])
                {
                    // HashSet.Add returns false for a key already emitted, so a part used in two
                    // subassemblies is a normal row the first time and a reference row the second
                    // time.
                    bool isReference = !emittedItems.Add(adapter.GetItemKey(item));
                    TRow row = adapter.CreateRow(item, level, isReference);
                    row.NodePath = nodePath;
                    rows.Add(row);
                }

                // Without a structure there are no children. A file already open on the current
                // path is not expanded again, which breaks cycles, but revisits on other branches
                // still expand.
                if (structure == null || !openFiles.Add(file))
                    return;

                int childrenStart = rows.Count;
                AddChildren(file, level + 1, nodePath);
                // Removed after the children are added, so the same file can expand again on a
                // later branch.
                openFiles.Remove(file);
                SetSubtree(nodeStart, childrenStart, rows.Count);
            }

            private void AddChildren(string parentFile, int level, string parentNodePath)
            {
                List<TItem> children = new List<TItem>();
                foreach (string childFile in structure.GetChildren(parentFile))
                {
                    List<TItem> childRows;
                    if (!rowsByFile.TryGetValue(childFile, out childRows))
                        continue;

                    // Only files with loaded items become children, each represented by its first
                    // item; a linked file without items is skipped, and its own children are not
                    // reached through that link.
                    children.Add(childRows[0]);
                }

                // List.Sort is not a stable sort, so children that the comparison ranks equal are
                // not guaranteed to keep their input order.
                children.Sort(siblingOrder);
                foreach (TItem child in children)
                    AddNode(adapter.GetFileKey(child), level, parentNodePath);
            }

            private void SetSubtree(int nodeStart, int childrenStart, int childrenEnd)
            {
                // A node without child rows keeps HasChildren false and gets no subtree range.
                if (childrenEnd == childrenStart)
                    return;
                for (int index = nodeStart; index < childrenStart; index++)
                {
                    // Every item row of the node gets the same range, and because they share one
                    // NodePath they collapse together.
                    rows[index].HasChildren = true;
                    rows[index].SubtreeStart = childrenStart;
                    rows[index].SubtreeEnd = childrenEnd;
                }
            }
        }
    }
}
