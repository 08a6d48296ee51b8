/*
 * Casts a Line to MailLine, yielding null for any other kind.
 */
namespace QUAREFEN.LogReader.Models
{
    internal static class MailLineExtension
    {
        public static MailLine Mail(this Line line)
        {
            return line as MailLine;
        }
    }
}
