namespace QUAREFEN.LogReader.Models
{
    /// <summary>
    /// Defines a summarizeable message.
    /// </summary>
    public interface ISummarizeable
    {
        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="text">Gets the text.</param>
        /// <param name="tooltip">Gets the tooltip.</param>
        void Error(string text, string tooltip = null);

        /// <summary>
        /// Add a warning.
        /// </summary>
        /// <param name="text">Gets the texct.</param>
        /// <param name="tooltip">Gets the tooltip.</param>
        void Warning(string text, string tooltip = null);

        /// <summary>
        /// Add an info.
        /// </summary>
        /// <param name="text">Gets the text.</param>
        /// <param name="tooltip">Gets the tooltip.</param>
        void Info(string text, string tooltip = null);

        /// <summary>
        /// Add a success.
        /// </summary>
        /// <param name="text">Gets the text.</param>
        /// <param name="tooltip">Gets the tooltip.</param>
        void Success(string text, string tooltip = null);

        /// <summary>
        /// Add a hint.
        /// </summary>
        /// <param name="text">Gets the text.</param>
        /// <param name="tooltip">Gets the tooltip.</param>
        void Hint(string text, string tooltip = null);
    }
}
