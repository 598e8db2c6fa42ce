/*
 * Walks the groups depth-first in pre-order and appends each one before recursing into its
 * Children. A parent therefore always precedes its descendants, and siblings keep their source
 * order. A null root sequence, null entries and null child lists are skipped rather than thrown
 * on.
 */
using System.Collections.Generic;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Converts the root group tree into a flat list, each group followed by its children.
    /// </summary>
    internal static class StandardProductGroupHierarchy
    {
        public static List<StandardProductGroup> GetFlattenedGroups(IEnumerable<StandardProductGroup> rootGroups)
        {
            var groups = new List<StandardProductGroup>();
            if (rootGroups == null)
            {
                return groups;
            }

            foreach (var group in rootGroups)
            {
                AddGroupAndChildren(groups, group);
            }

            return groups;
        }

        private static void AddGroupAndChildren(List<StandardProductGroup> groups, StandardProductGroup group)
        {
            if (group == null)
            {
                return;
            }

            // Adding before recursing gives pre-order: root A with children B and C, where B has
            // child D, yields A, B, D, C.
            groups.Add(group);
            if (group.Children == null)
            {
                return;
            }

            foreach (var childGroup in group.Children)
            {
                AddGroupAndChildren(groups, childGroup);
            }
        }
    }
}
