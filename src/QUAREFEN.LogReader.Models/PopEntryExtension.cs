/*
 * Casts a Line to PopLine, yielding null for any other kind.
 */
namespace QUAREFEN.LogReader.Models
{
    internal static class PopEntryExtension
    {
        public static PopLine Pop(this Line line)
        {
            return line as PopLine;
        }
    }
}
