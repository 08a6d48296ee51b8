/*
 * Models one POP session from the mail server log, built the same way as the IMAP session entry. A
 * line grammar on Next and OutOfOrder is filtered by the session Id, and then the opening line is
 * fed through it. OnSuccess callbacks record the user name and the outcome of the USER and PASS
 * exchange in the title and summary.
 */
using System;
using System.Linq;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader.Models
{
    internal class PopEntry : CombinedTitleEntry
    {
        private readonly SessionEntry session;
        public string Username { get; private set; }

        public PopEntry(Entry parent, Line line, SessionEntry session) : base(parent, true)
        {
            this.session = session;

            // Opening rule: the server's POP3 greeting, which the constructing line must match or
            // the constructor throws.
            this.Next.Require(l => l.Pop().SentPop(session.Id, "POP3"));
            // USER records the name; then the password prompt and PASS are required, and either an
            // invalid-credentials error or the mailbox-ready reply ends the login. The last branch
            // accepts any other client command followed by any number of server lines.
            this.Next.Repeat(x => x
                .If(l => l.Pop().Receive(session.Id, "USER").OnSuccess(this.SetUsername))
                    .Then(x2 => x2.Require(l => l.Pop().SentPop(session.Id, "Send your password"))
                                .Require(l => l.Pop().Receive(session.Id, "PASS"))
                                .If(l => l.Pop().SentPopError(session.Id, "Invalid user name or password")
                                                .OnSuccess(this.AuthFailed))
                                    .Then()
                                .ElseIf(l => l.Pop().SentPop(session.Id, "Mailbox locked and ready")
                                                .OnSuccess(this.LockedAndReady))
                                    .Then())
                .ElseIf(l => l.Pop().Receive(session.Id, "CAPA"))
                    .Then(x2 => x2.Require(l => l.Pop().SentPop(session.Id, "CAPA")))
                .ElseIf(l => l.Pop().Receive(session.Id))
                    .Then(x2 => x2.While(l => l.Pop().Sent(session.Id))));

            // After the command loop, the grammar requires a QUIT and a POP3 reply.
            this.Next.Require(l => l.Pop().Receive(session.Id, "QUIT"));
            this.Next.Require(l => l.Pop().SentPop(session.Id, "POP3"));

            // Allowed anywhere in the session: a read failure, an invalid-command error that must
            // be followed by a read failure, or a QUIT answered by a POP3 reply, which is marked
            // as aborted.
            this.OutOfOrder
                .If(l => l.ReadFailed(session.Id).OnSuccess(x => this.ToFailed()))
                    .Then()
                .ElseIf(l => l.Pop().SentPopError(session.Id, "Invalid command in current state")
                                .OnSuccess(this.ToBadCommand))
                    .Then(x => x.Require(l => l.ReadFailed(session.Id)))
                .ElseIf(l => l.Pop().Receive(session.Id, "QUIT")
                                .OnSuccess(this.ToAborted))
                    .Then(x => x.Require(l => l.Pop().SentPop(session.Id, "POP3")));

            var newEntry = this.Next.Next(line);
            if (!newEntry.Success)
            {
                throw new InvalidOperationException("Expecting a success creating new entry");
            }

            var newParent = newEntry.Create(this);
            if (newEntry.AddToParent)
            {
                this.Entries.Add(newParent);
            }
            else if (newEntry.Pending)
            {
                this.List.PendingEntries.Add(newParent);
            }

            newEntry.Finish();

            // Default title; SetUsername later appends to it and AuthFailed replaces it.
            this.Title = "Empty POP session";
            this.Summarizeable.Hint("POP", "POP language not fully supported");
        }

        private void ToAborted(Entry entry)
        {
            this.Summarizeable.Info("Aborted");
        }

        private void ToBadCommand(Entry entry)
        {
            this.Summarizeable.Error("Bad command");
            this.IsExpanded = false;
        }

        private void SetUsername(Entry entry)
        {
            this.Username = entry.CastTo<ReceiveEntry>().Message;
            // Appends to the current title, so with the default this gives "Empty POP session for
            // " plus the USER entry's Message.
            this.Title = this.Title + " for " + this.Username;
        }

        private void AuthFailed(Entry entry)
        {
            this.IsSummarized = true;
            this.Title = $"{this.Username} authentication failed";
            this.Summarizeable.Error("Auth failed", this.Username);
        }

        private void LockedAndReady(Entry entry)
        {
            this.Summarizeable.Info("Locked", this.Username);
        }

        private void ToFailed()
        {
            this.Summarizeable.Info("Read failed");
        }

        /// <summary>
        /// Same fallback as the IMAP entry: unmatched POP lines of this session go into one
        /// IncompleteEntry. Unlike IMAP, the entry is expanded only when that IncompleteEntry is
        /// first created.
        /// </summary>
        public override bool IsNext(Line line)
        {
            if (base.IsNext(line))
            {
                return true;
            }

            var popLine = line.Pop();
            if (popLine == null
                || !popLine.Language.StartsWith("POP")
                || popLine.SessionId != this.session.Id)
            {
                return false;
            }

            var incomplete = this.Entries.OfType<IncompleteEntry>()
                .FirstOrDefault();
            if (incomplete == null)
            {
                incomplete = new IncompleteEntry(this, line);
                this.Entries.Add(incomplete);
                this.IsExpanded = true;
            }
            else
            {
                incomplete.Add(line);
            }
            return true;
        }
    }
}
