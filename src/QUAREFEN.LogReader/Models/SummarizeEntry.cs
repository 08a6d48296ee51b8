/*
 * An unchangeable summary note with text, an optional tooltip and a weight. The weight is set only
 * through the five factories and runs from 0 for errors to 4 for hints.
 */
namespace QUAREFEN.LogReader.Models
{
    public class SummarizeEntry
    {
        /// <summary>
        /// A lower value means a more severe note. Sorting by Weight in ascending order therefore
        /// lists errors first and hints last.
        /// </summary>
        public const int ErrorWeight = 0;
        public const int WarningWeight = 1;
        public const int InfoWeight = 2;
        public const int SuccessWeight = 3;
        public const int HintWeight = 4;

        public int Weight { get; private set; }
        public string Text { get; private set; }
        public string Tooltip { get; private set; }

        /// <summary>
        /// The constructor is private, so a note can only be made through the named factories,
        /// which keeps Weight to these five values.
        /// </summary>
        SummarizeEntry(int weight, string text, string tooltip = null)
        {
            Weight = weight;
            Text = text;
            Tooltip = tooltip;
        }

        public static SummarizeEntry Error(string text, string tooltip = null)
        {
            return new SummarizeEntry(ErrorWeight, text, tooltip);
        }

        public static SummarizeEntry Warning(string text, string tooltip = null)
        {
            return new SummarizeEntry(WarningWeight, text, tooltip);
        }

        public static SummarizeEntry Success(string text, string tooltip = null)
        {
            return new SummarizeEntry(SuccessWeight, text, tooltip);
        }

        public static SummarizeEntry Info(string text, string tooltip = null)
        {
            return new SummarizeEntry(InfoWeight, text, tooltip);
        }

        public static SummarizeEntry Hint(string text, string tooltip = null)
        {
            return new SummarizeEntry(HintWeight, text, tooltip);
        }
    }
}
