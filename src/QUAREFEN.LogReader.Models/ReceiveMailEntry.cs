/*
 * Models an incoming SMTP MAIL transaction within a session as a titled entry whose children are
 * built as later log lines match. The constructor parses the sender, then declares through Next
 * the replies, recipients and DATA phase it expects in order, and through OutOfOrder a read
 * failure. Success callbacks on those matches add recipients to the title, add a delivery entry
 * under the session's SMTP entry, and record spam, success, authentication or failure summaries.
 */
using QUAREFEN.Core;
using QUAREFEN.LogReader;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace QUAREFEN.LogReader.Models
{
	internal class ReceiveMailEntry : TitledEntry
	{
		private readonly SessionEntry session;

		public string From { get; }
		public string To { get; private set; }

		public ReceiveMailEntry(Entry parent, SessionEntry session, Line line, string message)
			: base(parent)
		{
			this.session = session;

			var fromMatch = SenderEntry.FromRegex.Match(message);
			// "FROM:<>" parses as an empty sender rather than failing; only a message without the
			// FROM: prefix throws.
			if (!fromMatch.Success) throw new ArgumentException("The message does not contain a sender.", nameof(message));

			this.From = fromMatch.Groups["from"].Value;

			this.Entries.Add(new UndefinedEntry(this, line));
			this.Entries.Add(new SpamEntry(this));

			// A 550 reply here records a SPAM error and is paired with the SpamProtection
			// rejection line.
			this.Next
				.If(l => l.Smtp().SentSmtp(session.Id, "550").OnSuccess(SpamWarning))
				.Then(x => x.Require(l => l.StartsWith("hMailServer SpamProtection rejected")));

			this.Next
				.Require(l => l.Smtp().SentSmtp(session.Id, "250"));

			this.Next
				.While(l => l.Mail().ReceiveRecipient(session).OnSuccess(SetTo),
					x => x.Optional(l => l.Distribute()),
					x => x.Optional(l => l.Smtp().SentSmtp(session.Id, "250")));

			// After DATA and the 354 reply, the branch splits on whether the message is saved,
			// with a following 250 recording success, or rejected with 554 as spam. A 530 reply in
			// place of DATA records that authentication is required.
			this.Next
				.If(l => l.Smtp().ReceiveSmtp(session.Id, "DATA"))
				.Then(
					x => x.Require(l => l.Smtp().SentSmtp(session.Id, "354")),
					x => x.Optional(l => l.StartsWith("Could not retrieve PTR record for IP")),
					x => x.Require(l => l.Task("AsynchronousTask", p => new SpamAssassinSessionEntry(p))),
					x => x.Optional(l => l.SpamTest("SpamAssassin")),
					x => x.Optional(l => l.SpamTotal()),
					x => x.If(l => l.StartsWith("Saving message").OnSuccess(AddDelivery))
						.Then(x2 => x2.Require(l => l.Smtp().SentSmtp(session.Id, "250").OnSuccess(ReceiveSuccess)))
						.ElseIf(l => l.Smtp().SentSmtp(session.Id, "554").OnSuccess(SpamWarning))
						.Then(
							x2 => x2.Require(l => l.StartsWith("hMailServer SpamProtection rejected")),
							x2 => x2.While(l => l.StartsWith("AWStats::LogDeliveryFailure")),
							x2 => x2.Require(l => l.StartsWith("Deleting message file")))
					)
				.ElseIf(l => l.Smtp().SentSmtp(session.Id, "530").OnSuccess(y => ToAuthenticationRequired()))
				.Then(
					x => x.Require(l => l.StartsWith("AWStats::LogDeliveryFailure")),
					x => x.Require(l => l.StartsWith("Deleting message file")));

			this.OutOfOrder
				.If(l => l.ReadFailed(session.Id).OnSuccess(x => ToFailed()))
				.Then(x => x.Optional(l => l.StartsWith("Deleting message file")));

			this.Title = "Receive mail from " + this.From;
		}

		private void AddDelivery(Entry entry)
		{
			// First throws InvalidOperationException when the session holds no SmtpEntry.
			var smtpEntry = session.Entries.OfType<SmtpEntry>().First();
			smtpEntry.Entries.Add(new DeliverMailEntry(smtpEntry));
		}

		private void SetTo(Entry entry)
		{
			// Recipients accumulate comma-separated: after "a@x" and then "b@y", To reads "a@x,
			// b@y", and the title is rebuilt each time.
			var part = (string.IsNullOrEmpty(To) ? "" : ", ") + entry.CastTo<RecipientEntry>().Recipient;
			To += part;

			this.Title = "Receive mail from " + this.From + " to " + this.To;
		}

		private void SpamWarning(Entry obj)
		{
			this.Summarizeable.Error("SPAM");
		}

		private void ReceiveSuccess(Entry obj)
		{
			this.Summarizeable.Success("Receive", this.From);
		}

		private void ToAuthenticationRequired()
		{
			// To is still null when no recipient was seen, and concatenation then treats it as an
			// empty string.
			this.Title = "Authentication required to receive mail from " + this.From + " to " + To;
			this.Summarizeable.Error("Auth required", this.Title);
		}

		private void ToFailed()
		{
			this.Summarizeable.Info("Read failed");
		}
	}
}
