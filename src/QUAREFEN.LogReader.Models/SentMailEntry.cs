/*
 * Models an SMTP authentication exchange and the mail submission that follows it as one titled log
 * entry. SentMailEntryExtension.SentMail recognises a received AUTH command for the session and
 * passes its argument to the SentMailEntry constructor. The constructor parses that argument and
 * queues the lines it expects next on Next: the username and password prompts, then either a 235
 * path through sender, recipient and delivery or a 535 failure. Callbacks attached with OnSuccess
 * fill Username, From, To and Title and report outcomes through Summarizeable as matching lines
 * arrive.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QUAREFEN.Core;


namespace QUAREFEN.LogReader.Models
{
    internal class SentMailEntry : TitledEntry
    {
        /// <summary>
        /// Matches the AUTH argument: "LOGIN" alone leaves the username group empty, while "LOGIN
        /// abc=" captures "abc=" as an inline encoded username; any other argument does not match.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"^LOGIN(\s(?<username>\S+))?$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Prompt texts in the encoded form the server sends with its 334 replies; they are
        /// compared as they stand and never decoded here.
        /// </summary>
        private const string EncodedUsername = "VXNlcm5hbWU6";
        private const string EncodedPassword = "UGFzc3dvcmQ6";

        public string Username { get; private set; }
        public string From { get; private set; }
        public string To { get; private set; }

        public SentMailEntry(Entry parent, SessionEntry session, Line line, string message) : base(parent)
        {
            var match = Regex.Match(message);
            // An argument the regex rejects aborts construction with NotSupportedException, so the
            // AUTH line is not turned into this entry.
            if (!match.Success)
            {
                throw new NotSupportedException();
            }

            var encodedUsername = match.Groups["username"].Value;
            // Without an inline username the client sends it on its own line after the first 334
            // prompt, and that received line's Command becomes Username once it matches.
            if (string.IsNullOrEmpty(encodedUsername))
                {
                    Next.Require(l => l.Smtp().SentSmtp(session.Id, "334", EncodedUsername, true));
                    Next.Require(l => l.Smtp().ReceiveSmtp(session.Id, null, null, true).OnSuccess(x => Username = x.CastTo<ReceiveEntry>().Command));
                }
            else
            {
                // The inline value is base64 text decoded as UTF-8; Convert.FromBase64String
                // throws FormatException on malformed input.
                Username = Encoding.UTF8.GetString(Convert.FromBase64String(encodedUsername));
                // The triggering line's message is rewritten so the displayed log shows the
                // decoded name instead of the encoded text.
                line.Message = line.Message.Replace(encodedUsername, Username);
            }
            
            Next.Require(l => l.Smtp().SentSmtp(session.Id, "334", EncodedPassword, true));
            // The password line only has to match the masked value "***".
            Next.Require(l => l.Smtp().ReceiveSmtp(session.Id, "***"));
            // The If/ElseIf chain picks the branch from the server reply: after 235 the sender, a
            // 250 and a recipient are required, and a 535 reply instead marks authentication
            // failure.
            Next.If(l => l.Smtp().SentSmtp(session.Id, "235")).
                Then(x => x.Require(l => l.Mail().ReceiveSender(session).OnSuccess(SetFrom)),
                     x => x.Require(l => l.Smtp().SentSmtp(session.Id, "250")),
                     x => x.Require(l => l.Mail().ReceiveRecipient(session).OnSuccess(SetTo)),
                     x =>
                {
                    // After the recipient, a 550 leads through the failure and deletion lines,
                    // while a 250 leads through DATA, 354, the delivery task, "Saving message" and
                    // a final 250. The delivery task is tied to the session's first SmtpEntry, and
                    // First throws if the session holds none.
                    x.If(l => l.Smtp().SentSmtp(session.Id, "550").OnSuccess(ToDeliveryNotAllowed)).
                        Then(x2 => x2.Require(l => l.StartsWith("AWStats::LogDeliveryFailure")),
                             x2 => x2.Optional(l => l.ReadFailed(session.Id)),
                             x2 => x2.Require(l => l.StartsWith("Deleting message file"))).
                        ElseIf(l => l.Smtp().SentSmtp(session.Id, "250").OnSuccess(ToSuccess)).
                        Then(x2 => x2.Require(l => l.Smtp().ReceiveSmtp(session.Id, "DATA")),
                             x2 => x2.Require(l => l.Smtp().SentSmtp(session.Id, "354")),
                             x2 => x2.Require(l => l.Task("AsynchronousTask", session.Entries.OfType<SmtpEntry>().First(), p => new DeliverMailEntry(p))),
                             x2 => x2.Require(l => l.StartsWith("Saving message")),
                             x2 => x2.Require(l => l.Smtp().SentSmtp(session.Id, "250")));
                }).
                ElseIf(l => l.Smtp().SentSmtp(session.Id, "535").OnSuccess(x => ToAuthFailed())).Then();

            // The AUTH line becomes the first child, already rewritten above when the username was
            // inline.
            Entries.Add(new UndefinedEntry(this, line));
        }

        private void SetFrom(Entry entry)
        {
            From = (string.IsNullOrEmpty(To) ? "" : ", ") + entry.CastTo<SenderEntry>().Sender;
        }

        private void SetTo(Entry entry)
        {
            // Recipients accumulate comma-separated, so "a@x" and then "b@y" give "a@x, b@y", and
            // the title is rebuilt after each one.
            To += (string.IsNullOrEmpty(To) ? "" : ", ") + entry.CastTo<RecipientEntry>().Recipient;
            Title = $"Sent mail from {From} to {To}";
        }

        private void ToSuccess(Entry entry)
        {
            // Uses Title as it stands when the 250 acceptance arrives, which is after the
            // recipients matched so far.
            Summarizeable.Success("Sent", Title);
        }

        private void ToAuthFailed()
        {
            // Replaces the sent-mail title with a failure title that names the user, and reports
            // Username as the error detail.
            IsSummarized = true;
            Title = $"Authentication failed for {Username}";
            Summarizeable.Error("Auth failed", Username);
        }

        private void ToDeliveryNotAllowed(Entry obj)
        {
            Summarizeable.Error("Deliver not allowed");
        }
    }

    internal static class SentMailEntryExtension
    {
        public static CreatableResult SentMail(this MailLine line, SessionEntry session)
        {
            if (line == null || line.SessionId != session.Id)
            {
                return CreatableResult.False();
            }

            Match match = ReceiveEntryExtension.ReceivedRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            var command = match.Groups["command"].Value;
            var message = match.Groups["message"].Value;
            if (command == "AUTH")
            {
                return CreatableResult.True(p => new SentMailEntry(p, session, line, message));
            }
            return CreatableResult.False();
        }
    }
}
