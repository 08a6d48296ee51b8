/*
 * Adds settable ReceiveMatch and SentMatch regex results to MailLine for SMTP lines.
 */
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
    internal class SmtpLine : MailLine
    {
        public Match ReceiveMatch { get; set; }
        public Match SentMatch { get; set; }
    }
}
