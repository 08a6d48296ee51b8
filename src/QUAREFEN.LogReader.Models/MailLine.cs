/*
 * Extends Line with the parsed fields shared by mail protocol log lines; session entries group
 * lines by SessionId and Language.
 */
using System;

namespace QUAREFEN.LogReader.Models
{
    internal class MailLine : Line
    {
        public string Language { get; set; }
        public string BlockId { get; set; }
        public string SessionId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Ip { get; set; }
    }
}
