/*
 * Orders share list items for display. When the preference is on, folders sort before non-folders.
 * Everything else is ordered by title in natural order, so numbers inside titles compare by
 * numeric value rather than digit by digit. StringCompareHelper first tries a number at the start
 * of both titles. If that does not decide, it tries a text prefix followed by a number, and
 * otherwise compares the whole strings ignoring case.
 */
using System.Collections.Generic;
using BrasaRio.Client.Core.Models.Shares;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public class SharesItemComparer<T> : IComparer<T> where T : ShareListItem
    {
        /// <summary>
        /// When true, a folder and a non-folder are ordered by type before their titles are looked
        /// at.
        /// </summary>
        private readonly bool firstFolders;

        public SharesItemComparer(bool firstFoldersPreference)
        {
            this.firstFolders = firstFoldersPreference;
        }

        public int Compare(T x, T y)
        {
            // T is constrained to ShareListItem, so this only fails when an argument is null, and
            // such a pair compares as equal.
            if (x is not ShareListItem xShareListItem || y is not ShareListItem yShareListItem)
            {
                return 0;
            }

            // With the preference on, a folder sorts before a non-folder, so folders come first in
            // ascending order.
            if (this.firstFolders)
            {
                if (xShareListItem.Type != ObjectType.Folder && yShareListItem.Type == ObjectType.Folder)
                {
                    return 1;
                }

                if (xShareListItem.Type == ObjectType.Folder && yShareListItem.Type != ObjectType.Folder)
                {
                    return -1;
                }
            }

            // Two folders, two non-folders, or any pair with the preference off are decided by
            // title alone.
            return StringCompareHelper.Compare(xShareListItem.Title, yShareListItem.Title);
        }
    }

    public static class StringCompareHelper
    {
        /// <summary>
        /// Group 1 is the leading digit run and group 2 the rest; "10 apples" gives "10" and "
        /// apples".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex regexStartsWithNumber = new(@"(^\d+)([^\d]*.*)$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        /// <summary>
        /// Group 1 is a non-digit prefix, group 2 the first digit run, group 3 the rest; "File12b"
        /// gives "File", "12" and "b".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex regexNumberInTheMiddleOrEnd = new(@"(^[^\d]+)(\d+)([^\d]*.*)$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        /// <summary>
        /// Example: "2 notes" against "10 notes" gives -1 because 2 &lt; 10, whereas plain text
        /// order would put "10" first.
        /// </summary>
        internal static int Compare(string firstValue, string secondValue)
        {
            int result;
            System.Text.RegularExpressions.Match firstMatch = regexStartsWithNumber.Match(firstValue);
            System.Text.RegularExpressions.Match secondMatch = regexStartsWithNumber.Match(secondValue);
            if (firstMatch.Success && secondMatch.Success)
            {
                // A leading digit run too large for a long makes long.Parse throw
                // OverflowException.
                long firstNumber = long.Parse(firstMatch.Groups[1].Value);
                long secondNumber = long.Parse(secondMatch.Groups[1].Value);
                if (firstNumber == secondNumber)
                {
                    // Equal leading numbers, as in "5a" and "5b", leave the rest ("a" and "b") to
                    // the prefix-number comparison.
                    result = CompareStringValues(firstMatch.Groups[2].Value, secondMatch.Groups[2].Value);
                }
                else
                {
                    result = firstNumber > secondNumber ? 1 : -1;
                }
            }
            else
            {
                // If only one title starts with a number, the whole titles go to the prefix-number
                // comparison.
                result = CompareStringValues(firstValue, secondValue);
            }

            return result;
        }

        private static int CompareStringValues(string firstValue, string secondValue)
        {
            System.Text.RegularExpressions.Match firstMatch = regexNumberInTheMiddleOrEnd.Match(firstValue);
            System.Text.RegularExpressions.Match secondMatch = regexNumberInTheMiddleOrEnd.Match(secondValue);
            if (firstMatch.Success && secondMatch.Success)
            {
                // Prefixes are compared ignoring case in the current culture, so "file" and "File"
                // count as the same prefix.
                if (string.Compare(firstMatch.Groups[1].Value, secondMatch.Groups[1].Value, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
                {
                    if (long.Parse(firstMatch.Groups[2].Value) == long.Parse(secondMatch.Groups[2].Value))
                    {
                        if (firstMatch.Groups.Count == 3)
                        {
                            return 0;
                        }

                        // With equal prefix and number the remainder decides; "Doc7a" against
                        // "doc7B" compares "a" with "B" ignoring case and gives a negative result.
                        if (firstMatch.Groups.Count == 4 && secondMatch.Groups.Count == 4)
                        {
                            return string.Compare(firstMatch.Groups[3].Value, secondMatch.Groups[3].Value, true, System.Globalization.CultureInfo.CurrentCulture);
                        }
                    }
                    else if (long.Parse(firstMatch.Groups[2].Value) > long.Parse(secondMatch.Groups[2].Value))
                    {
                        // For example, "Doc10" against "Doc9" gives 1 because 10 > 9.
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }

                // Different prefixes are ordered by prefix alone; "Alpha9" sorts before "Beta1"
                // whatever the numbers.
                return string.Compare(firstMatch.Groups[1].Value, secondMatch.Groups[1].Value, true, System.Globalization.CultureInfo.CurrentCulture);
            }

            // If either title has no digits after a text prefix, the whole titles are compared
            // ignoring case.
            return string.Compare(firstValue, secondValue, true, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
