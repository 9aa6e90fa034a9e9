/*
 * Wraps one path string and forwards string queries to it, with ordinal comparison in StartsWith
 * and EndsWith. CreateEncodedPath builds a new instance from EncodingHelper's escaped value and
 * leaves the source unchanged.
 */
using System;
using BrasaRio.Utils;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// An absolute server path, kept as given. Folders end in "/". Two paths are equal when their
    /// values are equal, ordinally, and they sort ordinally on their values.
    /// </summary>
    public class DavPath : IEquatable<DavPath>, IComparable<DavPath>, IComparable
    {
        private const string Root = "/";
        private readonly string path;

        /// <summary>
        /// The argument is not checked, so a null path is kept; it hashes to 0 and equals another
        /// DavPath whose value is also null.
        /// </summary>
        public DavPath(string path)
        {
            this.path = path;
        }

        public static DavPath CreateRootPath() => new DavPath(Root);

        /// <summary>
        /// Escapes each segment on its own, so "/a b/c#.txt" becomes "/a%20b/c%23.txt".
        /// </summary>
        public static DavPath CreateEncodedPath(DavPath path) => new DavPath(EncodingHelper.EncodePath(path.GetValue()));

        public string GetValue() => path;

        public DavPath Clone() => new DavPath(path);

        public bool EndsWith(string value) => path.EndsWith(value, StringComparison.Ordinal);

        public bool StartsWith(string value) => path.StartsWith(value, StringComparison.Ordinal);

        public string Substring(int startIndex) => path.Substring(startIndex);

        public string Substring(int startIndex, int length) => path.Substring(startIndex, length);

        /// <summary>
        /// Unlike StartsWith and EndsWith, this uses the comparison the caller passes.
        /// </summary>
        public int LastIndexOf(string value, StringComparison comparisonType) => path.LastIndexOf(value, comparisonType);

        public string[] Split(params char[] separator) => path.Split(separator);

        public override string ToString() => path;

        public bool Equals(DavPath other) => !ReferenceEquals(other, null) && string.Equals(path, other.path, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as DavPath);

        /// <summary>
        /// The ordinal hash matches the ordinal Equals, so equal paths land in the same dictionary
        /// or set bucket.
        /// </summary>
        public override int GetHashCode() => path == null ? 0 : StringComparer.Ordinal.GetHashCode(path);

        /// <summary>
        /// A null other sorts before this path, so the result is 1. At 223, an object that is not a
        /// DavPath becomes null through "as" and gets the same result.
        /// </summary>
        public int CompareTo(DavPath other) => ReferenceEquals(other, null) ? 1 : string.CompareOrdinal(path, other.path);

        int IComparable.CompareTo(object obj) => CompareTo(obj as DavPath);

        /// <summary>
        /// Two null references are equal. A null left never calls Equals.
        /// </summary>
        public static bool operator ==(DavPath left, DavPath right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(DavPath left, DavPath right) => !(left == right);
    }
}
