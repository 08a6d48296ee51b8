/*
 * Models one outbound SMTP session identified by its session id. The constructor keeps the opening
 * line and chains the expected exchange: connect, 220 greeting, EHLO, STARTTLS and TLS handshake,
 * a second EHLO, MAIL, recipients, DATA, the final reply, then QUIT and 221, and finally
 * EndSession. Every SMTP predicate is checked against Id, so lines from other sessions do not
 * match. OnSuccess callbacks set Title and the Summarizeable status. ToBlocked also clears Next
 * and replaces it with a short closing sequence. A failed read is registered on OutOfOrder rather
 * than Next.
 */
using System;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader.Models
{
    class ExternalDeliverySessionEntry : TitledEntry
    {
        public string Id { get; }
        /// <summary>
        /// Comma-separated list of recipients, built up by SetTo as recipient lines match.
        /// </summary>
        public string To { get; private set; }
        public ExternalDeliverySessionEntry(Entry parent, Line line, string sessionId, string messageId) : base(parent)
        {
            Id = sessionId;
            Entries.Add(new UndefinedEntry(this, line));

            // ConnectTo takes no session id, so it is checked before the id-specific Connect
            // predicate.
            Next.Require(l => l.ConnectTo());
            Next
                .If(l => l.Connect(Id))
                .Then(
                    x1 =>
                    {
                        // A 220 greeting leads into the full TLS and mail exchange. A 554 greeting
                        // instead ends in ToBlocked.
                        x1.If(l => l.Smtp().ReceiveSmtp(Id, "220"))
                            .Then(
                                x2 => { x2.Require(l => l.Smtp().SentSmtp(Id, "EHLO")); },
                                x2 => { x2.Require(l => l.Smtp().ReceiveSmtp(Id, "250")); },
                                x2 => { x2.Require(l => l.Smtp().SentSmtp(Id, "STARTTLS")); },
                                x2 => { x2.Require(l => l.Smtp().ReceiveSmtp(Id, "220")); },
                                x2 => { x2.Require(l => l.StartsWith("Performing SSL/TLS handshake for session " + Id)); },
                                x2 =>
                                {
                                    // Either certificate outcome is accepted, so the handshake
                                    // continues after a failed verification. Only the failure
                                    // calls CertificateInvalid, and that records info rather than
                                    // an error.
                                    x2
                                        .If(l => l.StartsWith("Certificate verification succeeded for session " + Id))
                                        .Then()
                                        .ElseIf(l => l.StartsWith("Certificate verification failed for session " + Id).OnSuccess(CertificateInvalid))
                                        .Then();
                                },
                                x2 => { x2.Require(l => l.StartsWith("TCPConnection - TLS/SSL handshake completed. Session Id: " + Id)); },
                                x2 => { x2.Require(l => l.Smtp().SentSmtp(Id, "EHLO")); },
                                x2 => { x2.Require(l => l.Smtp().ReceiveSmtp(Id, "250")); },
                                x2 => { x2.Require(l => l.Smtp().SentSmtp(Id, "MAIL")); },
                                x2 =>
                                {
                                    // A 250 reply to MAIL continues with recipients. A 550 reply
                                    // calls ToMailboxUnavailable and skips the DATA steps.
                                    x2
                                        .If(l =>
                                            l.Smtp().ReceiveSmtp(Id, "250"))
                                        .Then(
                                            x3 =>
                                            {
                                                // Each recipient line calls SetTo and is then
                                                // followed by either 250 (accepted) or 554
                                                // (ToBlocked) for that recipient.
                                                x3
                                                    .While(l => l.Mail().SentRecipient(Id).OnSuccess(SetTo),
                                                        x4 =>
                                                        {
                                                            x4
                                                                .If(l => l.Smtp().ReceiveSmtp(Id, "250"))
                                                                .Then()
                                                                .ElseIf(l => l.Smtp().ReceiveSmtp(Id, "554").OnSuccess(ToBlocked))
                                                                .Then();
                                                        }
                                                    );
                                            },
                                            x3 => { x3.Require(l => l.Smtp().SentSmtp(Id, "DATA")); },
                                            x3 => { x3.Require(l => l.Smtp().ReceiveSmtp(Id, "354")); },
                                            x3 => { x3.Require(l => l.Smtp().SentSmtp(Id)); },
                                            x3 =>
                                            {
                                                // The reply after the message body decides the
                                                // outcome: 250 calls Success, 550 calls ToBlocked.
                                                x3
                                                    .Decide
                                                    (
                                                        l => l.Smtp().ReceiveSmtp(Id, "250").OnSuccess(Success),
                                                        l => l.Smtp().ReceiveSmtp(Id, "550").OnSuccess(ToBlocked)
                                                    );
                                            })
                                        .ElseIf(l => l.Smtp().ReceiveSmtp(Id, "550").OnSuccess(ToMailboxUnavailable))
                                        .Then();
                                })
                            .ElseIf(l => l.Smtp().ReceiveSmtp(Id, "554").OnSuccess(ToBlocked))
                            .Then();
                    },
                    x1 => { x1.Require(l => l.Smtp().SentSmtp(Id, "QUIT")); },
                    x1 => { x1.Require(l => l.Smtp().ReceiveSmtp(Id, "221")); })
                .ElseIf(l => l.StartsWith("SMTPDeliverer - Message " + messageId + " - Connection failed").OnSuccess(ToConnectionFailed))
                .Then();
            // Required whichever connect branch was taken, including a failed connection.
            Next
                .Require(l => l.EndSession(Id));

            // A failed read for this session calls ToFailed and must then be followed by the
            // session's EndSession line.
            OutOfOrder
                .If(l => l.ReadFailed(Id).OnSuccess(x => ToFailed()))
                .Then
                (
                    x => { x.Require(l => l.EndSession(Id)); }
                );
        }

        private void SetTo(Entry entry)
        {
            // Appends a separator only once To is non-empty. For example, recipients "a@x" then
            // "b@y" give "a@x" and then "a@x, b@y", and the title is rebuilt each time.
            To += $"{(string.IsNullOrEmpty(To) ? "" : ", ")}{entry.CastTo<RecipientEntry>().Recipient}";
            Title = $"Deliver mail external to {To}";
        }

        private void Success(Entry obj)
        {
            Summarizeable.Success("External delivery", To);
        }

        private void CertificateInvalid(Entry obj)
        {
            Summarizeable.Info("Cert invalid");
        }

        /// <summary>
        /// Drops every step still pending on Next and requires only QUIT, 221 and EndSession. The
        /// title no longer names recipients, but the error still carries To.
        /// </summary>
        private void ToBlocked(Entry entry)
        {
            Title = $"External delivery blocked";
            Summarizeable.Error("External delivery blocked", To);
            Next.Clear();

            Next
                .Require(l => l.Smtp().SentSmtp(Id, "QUIT"));
            Next
                .Require(l => l.Smtp().ReceiveSmtp(Id, "221"));
            Next
                .Require(l => l.EndSession(Id));
        }

        private void ToFailed()
        {
            // Prefixes whatever title is current. For example, "Deliver mail external to a@x"
            // becomes "The read operation failed: Deliver mail external to a@x".
            Title = $"The read operation failed: {Title}";
            Summarizeable.Info("Read failed");
        }

        private void ToMailboxUnavailable(Entry entry)
        {
            // Uses the recipients collected so far, which may be empty if no recipient line
            // matched.
            Title = $"Mailbox unavailable {To}";
            Summarizeable.Error("Mailbox unavailable", To);
        }

        private void ToConnectionFailed(Entry entry)
        {
            // Has no recipient detail because this branch is reached before any SMTP exchange.
            Title = $"Connection failed";
            Summarizeable.Error("Connection failed");
        }
    }
}
