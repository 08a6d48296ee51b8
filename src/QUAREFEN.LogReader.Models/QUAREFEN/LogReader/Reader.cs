/*
 * Reads a log file line by line, splits each line into fields with a regular expression, and turns
 * it into a typed line object. Each line is first offered to the entry tree as a continuation of
 * an open entry. Failing that, the entry points are tried in a fixed order and the first match
 * creates a new entry. Lines that nothing claims collect in a trailing incomplete entry. Reading
 * stops at the line limit or at end of file, and end of file closes the reader and disposes the
 * stream.
 */
namespace QUAREFEN.LogReader
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using QUAREFEN.Core;
    using QUAREFEN.LogReader.Models;

    internal class Reader : LanguageReader, IDisposable
    {
        /// <summary>
        /// Expects a quoted language, a block id, an optional session id, a quoted timestamp, an
        /// optional quoted IP and word, and a quoted message that runs to the final quote.
        /// </summary>
        private static readonly Regex LineRegex = new Regex("^\"(?<language>\\w*)\"\\s*(?<blockId>\\d+)\\s*(?<sessionId>\\d+)?\\s*\"(?<timestamp>[\\d-\\s:.]+)\"\\s*(\"(?<ip>[\\d.]+)\")?\\s*(\"(?<unknown>\\w+)\")?\\s*\"(?<message>.*)\"$",
                                                            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private StreamReader streamReader;
        private readonly Func<Line, CreatableResult>[] entryPoints;

        public Reader(string fileName, int maxLines = int.MaxValue) : base(fileName, maxLines)
        {
            // Order matters: the first entry point whose result succeeds wins, so connect and
            // blocked lines are tried before session, delivery and the others.
            this.entryPoints = new Func<Line, CreatableResult>[]
                               {
                                   l => l.ConnectRoot(),
                                   l => l.BlockedRoot(),
                                   l => l.Session(),
                                   l => l.Deliver(),
                                   l => l.Backup(),
                                   l => l.Mail().SimulateOpen(),
                                   l => l.IgnoreEndSession(),
                                   l => l.StartServer()
                               };
        }

        public bool CanRead()
        {
            using (var reader = new StreamReader(File.OpenRead(this.FileName)))
            {
                var line = reader.ReadLine();
                // An empty file is rejected, and only the first line is tested.
                return line != null && LineRegex.IsMatch(line);
            }
        }

        protected override void OnRead()
        {
            // The stream stays open between calls, so a later OnRead resumes after the last line
            // read.
            if (this.streamReader == null)
            {
                this.streamReader = new StreamReader(File.OpenRead(this.FileName));
            }

            string line;
            while ((line = this.streamReader.ReadLine()) != null)
            {
                this.Parse(line);
                this.Lines++;
                // Lines is not reset here; with MaxLines 100 the loop stops after the hundredth
                // parsed line, and each later call parses one more line before stopping again.
                if (this.Lines >= this.MaxLines)
                {
                    break;
                }
            }

            // line is null only when the file is exhausted, not when the limit ended the loop, so
            // hitting the limit leaves the stream open.
            if (line == null)
            {
                this.Close();
            }
        }

        private void Parse(string text)
        {
            var match = LineRegex.Match(text);
            if (!match.Success)
            {
                // Any line that does not fit the format stops reading with an exception.
                throw new FormatException("Line has an unexpected format.");
            }

            var language = match.Groups["language"].Value;
            var lineObject = this.CreateLine(language);
            lineObject.Language = language;
            lineObject.BlockId = match.Groups["blockId"].Value;
            lineObject.SessionId = match.Groups["sessionId"].Value;
            lineObject.Ip = match.Groups["ip"].Value;
            // DateTime.Parse uses the current culture and throws FormatException on a timestamp it
            // cannot read.
            lineObject.Timestamp = DateTime.Parse(match.Groups["timestamp"].Value);
            lineObject.Message = match.Groups["message"].Value;

            this.Parse(lineObject);
        }

        private MailLine CreateLine(string language)
        {
            // SMTPC and SMTPD share one line type, and any other language gets a plain MailLine.
            switch (language)
            {
                case "IMAPD":
                    return new ImapLine();
                case "SMTPC":
                case "SMTPD":
                    return new SmtpLine();
                case "POP3D":
                    return new PopLine();
                default:
                    return new MailLine();
            }
        }

        public void Parse(Line line)
        {
            // An open entry that accepts this line consumes it, and no entry point is tried.
            if (this.Entries.IsNext(line))
            {
                return;
            }

            foreach (var entryPoint in this.entryPoints)
            {
                var result = entryPoint(line);
                if (result.Success)
                {
                    var newEntry = result.Create(this.Entries);
                    // The result either adds the entry to the top-level list, parks it in the
                    // pending list for later claiming, or does neither, as with BlockedEntry,
                    // which places itself in a group; Finish runs in every case.
                    if (result.AddToParent)
                    {
                        this.Entries.Entries.Add(newEntry);
                    }
                    else if (result.Pending)
                    {
                        this.Entries.PendingEntries.Add(newEntry);
                    }
                   
                    result.Finish();
                    return;
                }
            }

            // Consecutive unmatched lines gather in one IncompleteEntry while it is the last
            // top-level entry; a recognised line in between means the next unmatched line starts a
            // new one.
            var lastDecisionEntry = this.Entries.Entries.LastOrDefault().CastSafeTo<IncompleteEntry>();
            if (lastDecisionEntry == null)
            {
                lastDecisionEntry = new IncompleteEntry(this.Entries, line);
                this.Entries.Entries.Add(lastDecisionEntry);
            }
            else
            {
                lastDecisionEntry.Add(line);
            }
        }

        protected override void OnClose()
        {
            // Closing disposes the stream, which is how reaching end of file in OnRead releases
            // the file.
            base.OnClose();
            this.Dispose();
        }

        public void Dispose()
        {
            if (this.streamReader != null)
            {
                this.streamReader.Dispose();
                this.streamReader = null;
            }
        }
    }
}
