/*
 * Models one IMAP session from the mail server log as a tree entry. The constructor builds a line
 * grammar on the inherited Next and OutOfOrder builders, with every rule filtered by the session's
 * Id. It then feeds that grammar the line that opened the session. OnSuccess callbacks fire as
 * later lines match, and they update Username, Title and the summary. Lines of this session that
 * the grammar rejects are gathered by IsNext into a single IncompleteEntry so they stay in the
 * session.
 */
using System;
using System.Linq;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader.Models
{
    internal class ImapEntry : CombinedTitleEntry
    {
        /// <summary>
        /// Owning session; its Id restricts every grammar rule and IsNext to lines of this one
        /// connection.
        /// </summary>
        private readonly SessionEntry session;

        /// <summary>
        /// Filled from the quoted name in the LOGIN command before any LOGIN reply rule runs, so
        /// the auth callbacks can put it in the title.
        /// </summary>
        public string Username { get; set; }

        public ImapEntry(Entry parent, Line line, SessionEntry session) : base(parent, true)
        {
            this.session = session;

            // The session must start with the server's IMAP greeting; the constructing line is
            // checked against this rule.
            this.Next.Require(l => l.Imap().SentImap(session.Id, "IMAPrev1", "OK"));

            // Each repetition consumes one client command together with the server lines expected
            // for it. A LOGIN stores the user name first; then an OK reply, a NO reply, or an
            // untagged too-many-attempts notice picks the outcome callback. During CLOSE, every
            // message deletion line must be followed by its message file deletion line before the
            // CLOSE reply. The generic ReceiveImap and DONE branches accept any command and then
            // any number of server replies, and they sit after the specific commands.
            this.Next.Repeat(x => x
                .If(l => l.Imap().ReceiveImap(session.Id, "SELECT"))
                    .Then(x2 => x2
                        .Optional(l => l.StartsWith("Reading messages from database"))
                        .Require(l => l.Imap().Sent(session.Id)))
                .ElseIf(l => l.Imap().ReceiveImap(session.Id, "STATUS"))
                    .Then(x2 => x2
                            .Optional(l => l.StartsWith("Reading messages from database"))
                            .Require(l => l.Imap().Sent(session.Id)))
                .ElseIf(l => l.Imap().ReceiveLogin(session.Id)
                             .OnSuccess(this.SetUsername))
                    .Then(x2 => x2.If(l => l.Imap().SentImap(session.Id, "LOGIN", "OK")
                                         .OnSuccess(this.ToAuthSuccess))
                                .Then()
                                .ElseIf(l => l.Imap().SentImap(session.Id, null, "NO")
                                                .OnSuccess(this.ToAuthFailed))
                                .Then()
                                .ElseIf(l => l.Imap().Sent(session.Id, "*", "Too many invalid logon attempts")
                                                .OnSuccess(this.ToBanned))
                                .Then())
                .ElseIf(l => l.Imap().ReceiveImap(session.Id, "CREATE"))
                    .Then(x2 => x2.Require(l => l.StartsWith("Creating IMAP folder"))
                                .Require(l => l.Imap().SentImap(session.Id, "CREATE", "OK")))
                .ElseIf(l => l.Imap().ReceiveImap(session.Id, "APPEND"))
                    .Then(x2 => x2.Require(l => l.Imap().Sent(session.Id, "+"))
                                .Require(l => l.StartsWith("Saving message"))
                                .Optional(l => l.StartsWith("Reading messages from database"))
                                .Require(l => l.Imap().Sent(session.Id)))
                .ElseIf(l => l.Imap().ReceiveImap(session.Id, "COPY"))
                    .Then(x2 => x2.Require(l => l.StartsWith("Copying mail contents"))
                                .Require(l => l.StartsWith("Saving message"))
                                .Require(l => l.Imap().SentImap(session.Id, "COMPLETED", "OK")))
                .ElseIf(l => l.Imap().ReceiveImap(session.Id, "CLOSE"))
                    .Then(x2 => x2.While(l => l.StartsWith("Deleting message"),
                                         x3 => x3.Require(l => l.StartsWith("Deleting message file"))),
                          x2 => x2.Require(l => l.Imap().SentImap(session.Id, "CLOSE", "OK")))
                .ElseIf(l => l.Imap().ReceiveImap(session.Id))
                    .Then(x2 => x2.While(l => l.Imap().Sent(session.Id)))
                .ElseIf(l => l.Imap().Receive(session.Id, "DONE"))
                    .Then(x2 => x2.While(l => l.Imap().Sent(session.Id)))
                );

            // Rules for lines that may appear anywhere in the session. These are a read failure, a
            // BAD reply that must be followed by a read failure, and a timeout followed by a BYE
            // reply and possibly a repeated timeout notice.
            this.OutOfOrder
                .If(l => l.ReadFailed(session.Id).OnSuccess(x => this.ToFailed()))
                    .Then()
                .ElseIf(l => l.Imap().Sent(session.Id, null, "BAD Unknown or NULL command")
                                .OnSuccess(x => this.ToBadSequence()))
                    .Then(x => x.Require(l => l.ReadFailed(session.Id)))
                .ElseIf(l => l.Imap().Timeout(session.Id)
                                .OnSuccess(this.ToTimeout))
                    .Then(x => x.Require(l => l.Imap().SentImap(session.Id, null, "BYE")),
                          x => x.If(l => l.Imap().Timeout(session.Id))
                                .Then());

            // The constructing line is run through the grammar; anything other than the greeting
            // fails the first Require and makes construction throw.
            var newEntry = this.Next.Next(line);
            if (!newEntry.Success)
            {
                throw new InvalidOperationException("Expecting a success creating new entry");
            }

            // Depending on the result's flags, the created child goes into Entries, into the
            // list's pending entries, or neither, and Finish is called afterwards.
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

            // Default title; the auth callbacks replace it once a LOGIN reply is seen.
            this.Title = "Empty IMAP session";
            this.Summarizeable.Hint("IMAP", "IMAP language not fully supported");
        }

        private void SetUsername(Entry entry)
        {
            this.Username = entry.CastTo<ReceiveEntry>().Message;
        }

        private void ToAuthSuccess(Entry entry)
        {
            this.Title = $"{this.Username} authenticated";
            this.Summarizeable.Success("Auth", this.Username);
        }

        private void ToAuthFailed(Entry entry)
        {
            // Failed and blocked logins mark the entry as summarized; a successful login does not.
            this.IsSummarized = true;
            this.Title = $"{this.Username} authentication failed";
            this.Summarizeable.Error("Auth failed", this.Username);
        }

        private void ToBanned(Entry entry)
        {
            this.IsSummarized = true;
            this.Title = $"{this.Username} blocked. Too many invalid logon attempts";
            this.Summarizeable.Error("Blocked", this.Username);
        }

        private void ToFailed()
        {
            this.Summarizeable.Info("Read failed");
        }

        private void ToTimeout(Entry entry)
        {
            this.Summarizeable.Info("Timeout");
        }

        private void ToBadSequence()
        {
            this.Summarizeable.Error("Bad command");
        }

        /// <summary>
        /// Accepts a line if the grammar does. Otherwise an IMAP line of this session is still
        /// claimed and appended to the first IncompleteEntry, which is created on first use. The
        /// entry is expanded on every such line so the unparsed lines are visible. Lines of other
        /// sessions or languages return false.
        /// </summary>
        public override bool IsNext(Line line)
        {
            if (base.IsNext(line))
            {
                return true;
            }

            var imapLine = line.Imap();
            if (imapLine == null
                || !imapLine.Language.StartsWith("IMAP")
                || imapLine.SessionId != this.session.Id)
            {
                return false;
            }

            var incomplete = this.Entries.OfType<IncompleteEntry>()
                .FirstOrDefault();

            if (incomplete == null)
            {
                incomplete = new IncompleteEntry(this, line);
                this.Entries.Add(incomplete);
            }
            else
            {
                incomplete.Add(line);
            }

            this.IsExpanded = true;
            return true;
        }
    }
}
