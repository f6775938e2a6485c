/*
 * Creates, checks and compares content keys, which are GUIDs written as 32 hex digits with no
 * hyphens (the "N" format).
 */
using System;
using System.ComponentModel;

namespace Dalnonix.Cms.Forms.Core.Content
{
    internal static class ContentKey
    {
        private const string Format = "N";

        public static string New() =>
            Guid.NewGuid().ToString(Format);

        /// <summary>
        /// A key passes only if it is exactly 32 characters long, parses in the N format and is not
        /// the all-zero GUID. A key in hyphenated GUID form is therefore rejected.
        /// </summary>
        public static bool IsValid(string key) =>
            !string.IsNullOrEmpty(key) &&
            key.Length == 32 &&
            Guid.TryParseExact(key, Format, out var keyGuid) &&
            keyGuid != Guid.Empty;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S1133:Deprecated code should be removed", Justification = "Is not deprecated. Is used defensively.")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool TryParseToGuid(string key, out Guid result) =>
            Guid.TryParseExact(key, Format, out result) &&
            result != Guid.Empty;

        /// <summary>
        /// The empty GUID is never turned into a key; it yields an empty string, which IsValid
        /// rejects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string FormatAsKey(Guid keyGuid) =>
            keyGuid != Guid.Empty
                ? keyGuid.ToString(Format)
                : string.Empty;

        /// <summary>
        /// Compares ordinally and ignores case, so keys with upper-case and lower-case hex digits
        /// count as equal.
        /// </summary>
        public static bool Equals(string? keyA, string? keyB) =>
            string.Equals(keyA, keyB, StringComparison.OrdinalIgnoreCase);
    }
}
