namespace QUAREFEN.LogReader.Helper
{
    /// <summary>
    /// Defines common parameter names.
    /// </summary>
    public static class ParameterName
    {
        /// <summary>Gets the path</summary>
        public const string Path = "Path";

        /// <summary>Gets the anonymizer.</summary>
        public const string Anonymizer = "Anonymizer";
    }
}
