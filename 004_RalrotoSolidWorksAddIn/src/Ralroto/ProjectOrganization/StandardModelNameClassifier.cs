/*
 * Decides whether a model file name marks a standard model by looking for any of the listed
 * markers in its base name, ignoring case and extension. A marker counts only when no letter
 * touches it on either side, so digits, spaces and punctuation next to it are allowed.
 */
using System;
using System.IO;

namespace Ralroto.ProjectOrganization
{
    internal static class StandardModelNameClassifier
    {
        private static readonly string[] StandardMarkers = new[]
        {
            "ISO",
            "DIN",
            "ANSI",
            "ДСТУ",
            "DSTU",
            "ГОСТ"
        };

        public static bool IsStandardModelName(string fileName)
        {
            // Null becomes an empty name, which matches no marker.
            string baseName = Path.GetFileNameWithoutExtension(fileName ?? "");
            foreach (string marker in StandardMarkers)
            {
                if (HasMarker(baseName, marker))
                    return true;
            }

            return false;
        }

        private static bool HasMarker(string name, string marker)
        {
            int index = name.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            // Example: "BOLT_ISO4017" matches because '_' and '4' are not letters, while "DINGHY"
            // fails on "DIN" because 'G' follows it. After each rejected hit, the search resumes
            // one character later to find a later standalone occurrence.
            while (index >= 0)
            {
                bool hasLetterBefore = IsLetterAt(name, index - 1);
                bool hasLetterAfter = IsLetterAt(name, index + marker.Length);
                if (!hasLetterBefore && !hasLetterAfter)
                    return true;

                index = name.IndexOf(marker, index + 1, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        private static bool IsLetterAt(string name, int index)
        {
            return index >= 0 && index < name.Length && char.IsLetter(name[index]);
        }
    }
}
