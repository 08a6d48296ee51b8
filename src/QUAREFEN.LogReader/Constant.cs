using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader
{
    /// <summary>
    /// Defines application constants.
    /// </summary>
    public static class Constant
    {
        /// <summary>Defines common regex options.</summary>
        public const RegexOptions RegexOption = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;
    }
}
