namespace QUAREFEN.LogReader
{
    /// <summary>
    /// Defines the anonymization interface.
    /// It allows the reader to anonymize content
    /// to make log files shareable.
    /// </summary>
    public interface IAnonymizer
    {
        /// <summary>
        /// Anonymizes the content.
        /// </summary>
        /// <param name="content">Gets the content to anonymize.</param>
        /// <returns>Returns the anonymized content.</returns>
        string Anonymize(string content);
    }
}
