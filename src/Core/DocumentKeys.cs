using System;
using System.Text.RegularExpressions;

namespace Circular.CorelDraw.Core
{
    public static class DocumentKeys
    {
        // 32 dígitos hex sin guiones, minúscula: la forma canónica de Guid.ToString("N").
        private static readonly Regex Format = new Regex("^[a-f0-9]{32}$", RegexOptions.CultureInvariant);

        /// <summary>
        /// "N" yields exactly the 32 lowercase hex digits that IsValid accepts.
        /// </summary>
        public static string New() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Null is invalid; uppercase or hyphenated GUIDs do not match.
        /// </summary>
        public static bool IsValid(string value) => value != null && Format.IsMatch(value);
    }
}
