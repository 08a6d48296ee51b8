/*
 * Adds a settable regex Match, SentMatch, to MailLine for POP lines.
 */
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
    internal class PopLine : MailLine
    {
        public Match SentMatch { get; set; }
    }
}
