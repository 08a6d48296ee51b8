namespace QUAREFEN.LogReader
{
    /// <summary>
    /// Defines the language interface.
    /// It provides information about the language.
    /// </summary>
    public interface ILanguage
    {
        /// <summary>Gets the langauge name.</summary>
        string Name { get; }

        /// <summary>
        /// Gets if the language can read the specified file.
        /// </summary>
        /// <param name="fileName">Gets the file name to read.</param>
        /// <returns>Returns true of the language can handle this file, otherwise false.</returns>
        bool CanRead(string fileName);

        /// <summary>
        /// Gets the reader of the implementation.
        /// </summary>
        /// <param name="fileName">Gets the file to read the content from.</param>
        /// <param name="maxLines">Gets the count of max lines to read per file.</param>
        /// <returns>Returns the reader instancef.</returns>
        LanguageReader GetReader(string fileName, int maxLines);

        /// <summary>
        /// Gets the corresponding anonymizer.
        /// </summary>
        /// <returns>Returns the anonymizer.</returns>
        IAnonymizer GetAnonymizer();
    }
}
