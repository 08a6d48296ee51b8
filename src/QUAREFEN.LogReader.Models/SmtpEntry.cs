/*
 * Follows one SMTP conversation within a session as a sequence of expected server replies and
 * client commands. The constructor queues the steps on Next: the 220 greeting, an EHLO or HELO
 * handshake, repeated mail, authenticated-send or reset exchanges, and an optional QUIT. It also
 * adds out-of-order handlers for 503, HELP and read failures, then consumes the triggering line at
 * once. Callbacks change Title and the Summarizeable status as branches match, and IsNext collects
 * unmatched SMTP lines of the session into one IncompleteEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAREFEN.Core;


namespace QUAREFEN.LogReader.Models
{
    internal class SmtpEntry : CombinedTitleEntry
    {
        private readonly SessionEntry session;
        
        public SmtpEntry(Entry parent, Line line, SessionEntry session) : base(parent, true)
        {
            this.session = session;
            
            Next.Require(l => l.Smtp().SentSmtp(session.Id, "220"));
            // The EHLO with the specific host name is listed before the generic EHLO branch, so
            // the specific case is tried first.
            Next.If(l => l.Smtp().ReceiveSmtp(session.Id, "EHLO", "we-guess.mozilla.org").OnSuccess(ThunderbirdGuess)).Then(x =>
            {
                x.Require(l => l.Smtp().SentSmtp(session.Id, "250"));
            }).
                ElseIf(l => l.Smtp().ReceiveSmtp(session.Id, "EHLO")).Then(x =>
                {
                    x.If(l => l.Smtp().SentSmtp(session.Id, "250")).Then().
                      ElseIf(l => l.Smtp().SentSmtp(session.Id, "501").OnSuccess(ToInvalidDomain)).Then();
                }).
                ElseIf(l => l.Smtp().ReceiveSmtp(session.Id, "HELO")).Then(x =>
                {
                    x.Require(l => l.Smtp().SentSmtp(session.Id, "250"));
                });
            // Each pass tries a MAIL exchange, an AUTH-started send or a reset, so any number of
            // these can follow the handshake.
            Next.Repeat(x =>
            {
                x.If(l => l.Smtp().ReceiveMail(session)).Then().
                    ElseIf(l => l.Smtp().SentMail(session)).Then().
                    ElseIf(l => l.Smtp().ReceiveReset(session)).Then();
            });

            Next.If(l => l.Smtp().ReceiveSmtp(session.Id, "QUIT")).
                Then(x => x.Require(l => l.Smtp().SentSmtp(session.Id, "221")),
                     x => x.Optional(l => l.StartsWith("Closing TCP/IP socket")));

            OutOfOrder.If(l => l.Smtp().SentSmtp(session.Id, "503").OnSuccess(x => ToBadSequence())).
                Then(x =>
                    {
                        x.Require(l => l.ReadFailed(session.Id));
                    }).
                ElseIf(l => l.Smtp().ReceiveSmtp(session.Id, "HELP").OnSuccess(x => ToHelp())).
                Then(x => x.Require(l => l.Smtp().SentSmtp(session.Id, "211")),
                     x => x.Require(l => l.Smtp().ReceiveSmtp(session.Id, "QUIT")),
                     x => x.Require(l => l.Smtp().SentSmtp(session.Id, "221"))).
                ElseIf(l => l.ReadFailed(session.Id).OnSuccess(x => ToFailed())).Then();

            // The line that created this entry is fed to the first step now, so it must be the 220
            // greeting or construction fails with NotSupportedException.
            var result = Next.Next(line);

            if (!result.Success)
            {
                throw new NotSupportedException();
            }
            else
            {
                // The entry built from that line becomes a child or is parked in the list's
                // pending entries, as the result requests, before Finish runs.
                var entry = result.Create(this);
                if (result.AddToParent)
                {
                    Entries.Add(entry);
                }
                else if (result.Pending)
                {
                    List.PendingEntries.Add(entry);
                }

                result.Finish();
            }
                
            // Set after the first step has matched, so later callbacks such as ToHelp build on
            // this default title.
            Title = "Empty SMTP session";
            Summarizeable.Hint("SMTP");
        }

        private void ThunderbirdGuess(Entry entry)
        {
            Title = null;
            Summarizeable.Success("Thunderbird autodetect");
        }

        private void ToInvalidDomain(Entry obj)
        {
            Summarizeable.Error("Invalid domain address");
        }

        private void ToBadSequence()
        {
            Summarizeable.Error("Bad command");
            IsExpanded = false;
        }

        private void ToFailed()
        {
            Summarizeable.Info("Read failed");
        }

        private void ToHelp()
        {
            Title = "Help command: " + Title;
        }
        
        public override bool IsNext(Line line)
        {
            if (base.IsNext(line))
            {
                return true;
            }

            var smtpLine = line.Smtp();
            // Besides the session id, the language must start with SMTP, so simulated lines and
            // lines of other protocols are not absorbed here.
            if (smtpLine == null || !smtpLine.Language.StartsWith("SMTP") || smtpLine.SessionId != session.Id)
            {
                return false;
            }
                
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
    }

    internal static class SmtpEntryExtension
    {
        /// <summary>
        /// An as-cast: a non-SMTP line gives null, which callers such as IsNext check for.
        /// </summary>
        public static SmtpLine Smtp(this Line line) => line as SmtpLine;
    }
}
