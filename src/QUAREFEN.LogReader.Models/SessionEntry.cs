/*
 * Tracks one mail server session from its creation line to its end line and supplies the line
 * matchers that recognise session events. A SessionEntry expects a TCP connect line, then a first
 * mail line whose runtime type picks an SmtpEntry, ImapEntry or PopEntry, then an end line. An
 * early end line or a read failure line is accepted out of order. Lines with the session's id that
 * fit no expected step are gathered into a single IncompleteEntry instead of being rejected.
 * SessionEntryExtension builds CreatableResult factories from message text, and SimulateOpen
 * fabricates a creation line when a mail line arrives without one.
 */
using System;
using System.Linq;

using System.Text.RegularExpressions;
using QUAREFEN.Core;


namespace QUAREFEN.LogReader.Models
{
    internal class SessionEntry : RootEntry
    {
        public string Id { get; }

        /// <summary>
        /// Keeps the creation line as the session's first child; the two-argument constructor
        /// builds the same session without it.
        /// </summary>
        public SessionEntry(Entry parent, Line line, string sessionId) : this(parent, sessionId)
        {
            Entries.Add(new UndefinedEntry(this, line)); // Added create session line
        }

        public SessionEntry(Entry parent, string sessionId) : base(parent, true)
        {
            Title = $"Session {sessionId}";
            Id = sessionId;

            // Steps run in this order: connect, protocol choice, then end.
            Next.Require(l => l.Connect(Id));
            Next.Custom(l => ChooseLanguage(l.Mail(), this).OnSuccess(LanguageSelected));
            Next.Require(l => l.EndSession(Id).OnSuccess(EndSession));

            // An end line that arrives before the normal steps finish closes the session through
            // ToUndisclosed. A read failure line is recorded and must then be followed by this
            // session's end line.
            OutOfOrder.If(l => l.EndSession(Id).OnSuccess(ToUndisclosed)).Then().
                ElseIf(l => l.ReadFailed(Id).OnSuccess(x =>
                {
                    ToFailed();
                })).Then(x =>
    {
        x.Require(l => l.EndSession(Id).OnSuccess(EndSession));
    });
        }

        /// <summary>
        /// The id check keeps lines of other sessions from starting a protocol entry here; a null
        /// line or a type none of the three tests matches yields False.
        /// </summary>
        private CreatableResult ChooseLanguage(MailLine line, SessionEntry session)
        {
            if (line != null && line.SessionId == session.Id)
            {
                if (line is SmtpLine)
                    return CreatableResult.True(p => new SmtpEntry(p, line, session));
                if (line is ImapLine)
                    return CreatableResult.True(p => new ImapEntry(p, line, session));
                if (line is PopLine)
                    return CreatableResult.True(p => new PopEntry(p, line, session));
            }

            return CreatableResult.False();
        }

        public override bool IsNext(Line line)
        {
            if (base.IsNext(line))
            {
                return true;
            }

            var mailLine = line.Mail();
            if (mailLine == null || mailLine.SessionId != Id)
            {
                return false;
            }

            // Lines the scheduled steps reject are still claimed when they carry this session's
            // id. They are appended to one shared IncompleteEntry, created on the first such line,
            // and the session is expanded so they are visible.
            var incomplete = Entries.OfType<IncompleteEntry>().FirstOrDefault();
            if (incomplete == null)
            {
                incomplete = new IncompleteEntry(this, line);
                Entries.Add(incomplete);
            }
            else
            {
                incomplete.Add(line);
            }

            IsExpanded = true;
            return true;
        }

        /// <summary>
        /// Runs once the first protocol line matches: the session leaves the pending list and joins
        /// its parent's entries, so it shows in the parent only after its protocol is known.
        /// </summary>
        private void LanguageSelected(Entry entry)
        {
            this.GatherConnect(entry);
            List.PendingEntries.Remove(this);
            Parent.Entries.Add(this);
        }

        private void ToUndisclosed(Entry entry)
        {
            // A single child means only one line, for example the creation line from the
            // three-argument constructor, was recorded before the end, so the session is titled
            // empty.
            if (Entries.Count == 1)
            {
                Title = $"Empty session {Id}";
            }
            // Also removed from pending here, because an early end can arrive before
            // LanguageSelected has run.
            List.PendingEntries.Remove(this);
            EndSession();
        }

        private void ToFailed()
        {
            Summarizeable.Info("Read failed");
        }

        private void EndSession(Entry entry = null)
        {
            IsClosed = true;
        }

        /// <summary>
        /// After the base close, a simulated end line is offered through IsNext. For id 7 its
        /// message "Ending session 7 (Simulated by LogReader)" passes EndSession's prefix test, so
        /// a waiting end step can still match when the log stops early.
        /// </summary>
        public override void Close()
        {
            base.Close();
            IsNext(new MailLine() { Language = "SIMULATED", Message = $"Ending session {Id} (Simulated by LogReader)" });
        }
    }

    /// <summary>
    /// Holds only the creation line and its session id, which a later step can read back, as
    /// OnSessionCreated does in SpamAssassinSessionEntry.
    /// </summary>
    internal class CreateSessionEntry:Entry
    {
        public string Id { get; }

        public CreateSessionEntry(Entry parent, Line line, string id)
            :base(parent)
        {
            Entries.Add(new UndefinedEntry(this, line));
            Id = id;
        }
    }

    internal static class SessionEntryExtension
    {
        /// <summary>
        /// Captures the session id from a read failure message; ReadFailed compares it with the
        /// wanted id as a string.
        /// </summary>
        private static readonly Regex ReadFailedRegex = new Regex(@"^The\sread\soperation\sfailed\.\sBytes\stransferred:\s\d+\sRemote\sIP:\s[\d.]*,\sSession:\s(?<sessionId>\d+).*$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly Regex SessionConnectionRegex = new Regex(@"^TCP\sconnection\sstarted\sfor\ssession\s(?<sessionId>\d+).*$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public static readonly Regex CreateSessionRegex = new Regex(@"^Creating\ssession\s(?<sessionId>\d+)$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
       
        /// <summary>
        /// Session and CreateSession share the creation regex but build different entries: a full
        /// SessionEntry here, with false passed as True's second flag, and a bare
        /// CreateSessionEntry below.
        /// </summary>
        public static CreatableResult Session(this Line line)
        {
            Match match = CreateSessionRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            string sessionId = match.Groups["sessionId"].Value;
            return CreatableResult.True(p => new SessionEntry(p, line, sessionId), false);
        }

        public static CreatableResult CreateSession(this Line line)
        {
            Match match = CreateSessionRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            var sessionId = match.Groups["sessionId"].Value;
            return CreatableResult.True(p => new CreateSessionEntry(p, line, sessionId));
        }

        public static CreatableResult EndSession(this Line line, string sessionId)
        {
            // Accepts an exact match or the id followed by a space, so for id "12" the line
            // "Ending session 123" is refused while "Ending session 12 (reason)" is accepted.
            if (line.Message == $"Ending session {sessionId}" || line.Message.StartsWith($"Ending session {sessionId} "))
            {
                return CreatableResult.True(p => new UndefinedEntry(p, line));
            }
            return CreatableResult.False();
        }

        public static CreatableResult IgnoreEndSession(this Line line)
        {
            // Accepts the end line of any session, with both extra flags of True set to false.
            if (line.Message.StartsWith($"Ending session "))
            {
                return CreatableResult.True(p => new UndefinedEntry(p, line), false, false);
            }
            return CreatableResult.False();
        }

        public static CreatableResult Connect(this Line line, string sessionId)
        {
            // The whole message must equal the text, so any trailing content makes the match fail.
            if (line.Message.Equals($"TCP connection started for session {sessionId}"))
            {
                return CreatableResult.True(p => new UndefinedEntry(p, line));
            }
            return CreatableResult.False();
        }

        public static CreatableResult ReadFailed(this Line line, string sessionId)
        {
            Match match = ReadFailedRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            if (match.Groups["sessionId"].Value == sessionId)
            {
                return CreatableResult.True(p => new UndefinedEntry(p, line));
            }
            return CreatableResult.False();
        }

        public static CreatableResult SimulateOpen(this MailLine line)
        {
            if (line == null)
            {
                return CreatableResult.False();
            }

            var sessionId = line.SessionId;
            // A line without its own session id is accepted only if it is the TCP connection line,
            // whose id is read from the message text.
            if (string.IsNullOrEmpty(sessionId))
            {
                Match match = SessionConnectionRegex.Match(line.Message);
                if (!match.Success)
                {
                    return CreatableResult.False();
                }
                sessionId = match.Groups["sessionId"].Value;
            }

            // The factory builds the session around a synthetic creation line and then offers the
            // original line to it through IsNext, so that line goes to the new session's steps.
            return CreatableResult.True(p =>
            {
                Line content = new MailLine { Language = "SIMULATED", Message = $"Creating session {sessionId} (Simulated by LogReader)" };
                Entry simulatedSession = new SessionEntry(p, content, sessionId);
                simulatedSession.IsNext(line);
                return simulatedSession;
            });
        }
    }
}
