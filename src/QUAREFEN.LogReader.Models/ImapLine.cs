/*
 * Adds two settable regex Match results to MailLine for IMAP lines.
 */
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
    internal class ImapLine : MailLine
    {
        public Match ReceiveMatch { get; set; }
        public Match SentMatch { get; set; }
    }
}
