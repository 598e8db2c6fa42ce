/*
 * Orders names the way Windows Explorer does, so digit runs compare by value and "Part2" sorts
 * before "Part10". A single shared instance wraps shlwapi's StrCmpLogicalW.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class NaturalNameComparer : IComparer<string>
    {
        public static readonly NaturalNameComparer Instance = new NaturalNameComparer();

        private NaturalNameComparer()
        {
        }

        public int Compare(string first, string second)
        {
            // Null is treated as an empty string, so a null name sorts together with empty names.
            return StrCmpLogicalW(first ?? string.Empty, second ?? string.Empty);
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int StrCmpLogicalW(string first, string second);
    }
}
