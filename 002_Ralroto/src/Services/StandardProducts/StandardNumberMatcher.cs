/*
 * Splits names into letter runs and digit runs and matches them against standard numbers.
 * GetSearchText keeps the tokens up to and including the first digit-only token. FindStandard
 * picks the standard whose tokens begin the name, case-insensitively, and prefers the one with the
 * most tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts
{
    internal static class StandardNumberMatcher
    {
        /// <summary>
        /// Returns the visible name through the standard number.
        /// </summary>
        public static string GetSearchText(string partName)
        {
            // For example, "DIN 912 M8x20" gives DIN, 912, M, 8, x, 20; the first number is at
            // index 1, so the result is "DIN 912".
            List<string> tokens = GetTokens(partName);
            int numberIndex = tokens.FindIndex(IsNumber);
            // With no digit token, all tokens are joined with single spaces.
            int count = numberIndex < 0 ? tokens.Count : numberIndex + 1;
            return string.Join(" ", tokens.Take(count));
        }

        /// <summary>
        /// Returns the longest standard whose tokens prefix the name.
        /// </summary>
        public static StandardProductStandard FindStandard(string partName, IEnumerable<StandardProductStandard> standards)
        {
            List<string> tokens = GetTokens(partName);
            StandardProductStandard result = null;
            int resultLength = 0;
            // A null list matches nothing, and a null standard tokenizes to an empty list, which
            // never beats the starting length of 0.
            foreach (StandardProductStandard standard in standards ?? Enumerable.Empty<StandardProductStandard>()) {
                List<string> numberTokens = GetTokens(standard == null ? "" : standard.StandardNumber);
                // A standard must have strictly more tokens than the current best, so among equal
                // lengths the first one wins; for example, with "DIN" and "DIN 912", the name "DIN
                // 912 M8" picks "DIN 912".
                if (numberTokens.Count <= resultLength || !IsPrefix(numberTokens, tokens)) continue;
                result = standard;
                resultLength = numberTokens.Count;
            }

            return result;
        }

        /// <summary>
        /// Checks the standard tokens at the beginning of the name.
        /// </summary>
        private static bool IsPrefix(List<string> prefix, List<string> tokens)
        {
            if (prefix.Count > tokens.Count) return false;
            for (int index = 0; index < prefix.Count; index++) {
                if (!string.Equals(prefix[index], tokens[index], StringComparison.OrdinalIgnoreCase)) return false;
            }

            return true;
        }

        /// <summary>
        /// Splits text into letter and digit groups.
        /// </summary>
        internal static List<string> GetTokens(string text)
        {
            List<string> result = new List<string>();
            StringBuilder token = new StringBuilder();
            string value = text ?? "";
            for (int index = 0; index < value.Length; index++) {
                char character = value[index];
                bool isWord = char.IsLetterOrDigit(character);
                // A token ends at any character that is not a letter or digit, or where letters
                // switch to digits, so "M8x20" gives M, 8, x, 20; separators never enter a token.
                if (token.Length > 0 && (!isWord || IsKindChanged(token, character))) {
                    result.Add(token.ToString());
                    token.Clear();
                }
                if (isWord) token.Append(character);
            }

            if (token.Length > 0) result.Add(token.ToString());
            return result;
        }

        /// <summary>
        /// Prevents attaching a digit to a letter group.
        /// </summary>
        private static bool IsKindChanged(StringBuilder token, char character)
        {
            // Compares only digit versus non-digit, so two different scripts of letters stay in
            // one token.
            return char.IsDigit(token[token.Length - 1]) != char.IsDigit(character);
        }

        /// <summary>
        /// Checks a digit-only token.
        /// </summary>
        private static bool IsNumber(string token)
        {
            // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
            return token.Length > 0 && token.All(char.IsDigit);
        }
    }
}
