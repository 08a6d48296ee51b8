/*
 * Feeds log lines built by the shared Log helpers through the reader and checks the root entries
 * the rules build. A session, a delivery, a backup or a server start each becomes one RootEntry.
 * Its summary of hints and outcomes and its title are compared with fixed strings. Local helpers
 * such as Imap, Pop and C wrap a message in a line of one kind and session number. Other tests
 * cover the grouping of blocked connections and the merging of unmatched lines into an
 * IncompleteEntry. They also cover a session line that no rule takes, and the simulated end line
 * for a session that never ends.
 */
using System.Linq;
using QUAREFEN.LogReader.Models;
using Xunit;
using static QUAREFEN.LogReader.Tests.Log;

namespace QUAREFEN.LogReader.Tests
{
	/// <summary>
	/// The plug-in's rules: each log shape gives its root entry's title and summary.
	/// </summary>
	public class LogRuleTests
	{
		/// <summary>
		/// Builds an IMAP line for session 12; Pop below does the same for POP3.
		/// </summary>
		static string Imap(string message) => Line("IMAPD", "12", message);

		static string Pop(string message) => Line("POP3D", "12", message);

		/// <summary>
		/// Asserts that the lines form exactly one root entry, and returns it.
		/// </summary>
		static RootEntry Single(params string[] lines)
		{
			RootEntry[] roots = Read(lines);
			Assert.Single(roots);
			return roots[0];
		}

		[Theory]
		[InlineData("550", "Hint SMTP, Error SPAM")]
		[InlineData("554", "Hint SMTP, Error SPAM")]
		[InlineData("530", "Hint SMTP, Error Auth required")]
		public void ReceivedMailThatIsRefused(string reply, string summary)
		{
			// Each reply picks the lines after MAIL FROM. 550 refuses the mail with a
			// spam-protection rejection, 554 uses the Accepted helper, and 530 refuses the
			// recipient for missing authentication and deletes the message file.
			string[] afterMailFrom =
				reply == "550" ? new[] { Smtp("SENT: 550 Spam"), Debug("hMailServer SpamProtection rejected RCPT") }
				: reply == "554" ? Accepted("554")
				: new[] { Smtp("SENT: 250 OK"), Smtp("RECEIVED: RCPT TO:<b@example.com>"), Smtp("SENT: 530 SMTP authentication is required."),
					Debug("AWStats::LogDeliveryFailure"), Debug("Deleting message file.") };

			RootEntry session = Single(ReceivedMail(afterMailFrom));

			Assert.Equal(summary, Summary(session));
			// A refusal ends the session, so the root is no longer open.
			Assert.False(session.IsOpen);
		}

		/// <summary>
		/// An SMTP AUTH LOGIN dialogue that ends with the given reply, so one dialogue serves both
		/// the successful and the failed login.
		/// </summary>
		static string[] Login(string reply) => new[]
		{
			Smtp("SENT: 220 mail.example ESMTP"),
			Smtp("RECEIVED: EHLO client.example"),
			Smtp("SENT: 250-mail.example[nl]250 AUTH LOGIN"),
			Smtp("RECEIVED: AUTH LOGIN"),
			Smtp("SENT: 334 VXNlcm5hbWU6"),
			Smtp("RECEIVED: dXNlckBleGFtcGxlLmNvbQ=="),
			Smtp("SENT: 334 UGFzc3dvcmQ6"),
			Smtp("RECEIVED: ***"),
			Smtp("SENT: " + reply),
		};

		[Fact]
		public void LoginThenMailSent()
		{
			// A login followed by a full mail transaction and QUIT.
			RootEntry session = Single(Session(Login("235 authenticated.").Concat(new[]
			{
				Smtp("RECEIVED: MAIL FROM:<user@example.com>"),
				Smtp("SENT: 250 OK"),
				Smtp("RECEIVED: RCPT TO:<c@example.org>"),
				Smtp("SENT: 250 OK"),
				Smtp("RECEIVED: DATA"),
				Smtp("SENT: 354 OK, send."),
				Debug("Adding task AsynchronousTask to work queue Asynchronous task queue"),
				Debug("Executing task AsynchronousTask in work queue Asynchronous task queue"),
				Debug("Saving message: {2.eml}"),
				Smtp("SENT: 250 Queued (0.1 seconds)"),
				Smtp("RECEIVED: QUIT"),
				Smtp("SENT: 221 goodbye"),
			})));

			Assert.Equal("Hint SMTP, Success Sent", Summary(session));
			// The title is built from the MAIL FROM and RCPT TO values.
			Assert.StartsWith("Sent mail from user@example.com to c@example.org", session.Title);
			// The delivery that the sent mail starts waits under the SMTP dialogue.
			Entry smtp = session.Entries.Single(x => x.GetType().Name == "SmtpEntry");
			Assert.Contains(Tree(smtp), x => x.GetType().Name == "DeliverMailEntry");
			// The Base64 prompts and user name are shown decoded.
			Assert.Contains("SENT: 334 Username:", Messages(session));
			Assert.Contains("RECEIVED: user@example.com", Messages(session));
		}

		[Fact]
		public void FailedLogin()
		{
			RootEntry session = Single(Session(Login("535 Authentication failed.")));

			Assert.Equal("Hint SMTP, Error Auth failed", Summary(session));
			// The last titled entry in the tree names the user taken from the login dialogue.
			Assert.Equal("Authentication failed for user@example.com", Tree(session).OfType<TitledEntry>().Last().Title);
		}

		[Theory]
		[InlineData("SENT: a01 OK LOGIN completed", "Hint IMAP, Success Auth", "user@example.com authenticated")]
		[InlineData("SENT: a01 NO Invalid user name or password.", "Hint IMAP, Error Auth failed", "")]
		[InlineData("SENT: * Too many invalid logon attempts.", "Hint IMAP, Error Blocked", "")]
		public void ImapLogin(string reply, string summary, string title)
		{
			// Each reply gives its own summary, and only a completed LOGIN gives the session a
			// title naming the user.
			RootEntry session = Single(Session(new[]
			{
				Imap("SENT: * OK IMAPrev1"),
				Imap("RECEIVED: a01 LOGIN \"user@example.com\" ***"),
				Imap(reply),
			}));

			Assert.Equal(summary, Summary(session));
			Assert.Equal(title, session.Title);
		}

		[Fact]
		public void ImapTimeout()
		{
			RootEntry session = Single(Session(new[]
			{
				Imap("SENT: * OK IMAPrev1"),
				Imap("The client has timed out. Session: 12"),
				Imap("SENT: * BYE Have a nice day"),
			}));

			Assert.Equal("Hint IMAP, Info Timeout", Summary(session));
			// The timeout line is recognized, so no part of the session is left as an
			// IncompleteEntry.
			Assert.DoesNotContain(session.Entries, x => x is IncompleteEntry);
		}

		[Theory]
		[InlineData("SENT: -ERR Invalid user name or password", "Hint POP, Error Auth failed")]
		[InlineData("SENT: +OK Mailbox locked and ready", "Hint POP, Info Locked")]
		public void PopLogin(string reply, string summary)
		{
			// Both replies are followed by QUIT and goodbye; a locked mailbox is summarized as
			// Info, not as a success.
			RootEntry session = Single(Session(new[]
			{
				Pop("SENT: +OK POP3"),
				Pop("RECEIVED: USER user@example.com"),
				Pop("SENT: +OK Send your password"),
				Pop("RECEIVED: PASS ***"),
				Pop(reply),
				Pop("RECEIVED: QUIT"),
				Pop("SENT: +OK POP3 server saying goodbye..."),
			}));

			Assert.Equal(summary, Summary(session));
			Assert.False(session.IsOpen);
		}

		[Fact]
		public void BlockedConnectionsAreGrouped()
		{
			// Two connects, then two block lines in reverse order, become one group root entry.
			EntryList list = ReadList(
				Tcp("TCP - 10.0.0.8 connected to 10.0.0.2:25."),
				Tcp("TCP - 10.0.0.9 connected to 10.0.0.2:25."),
				Debug("Client connection from 10.0.0.9 was not accepted. Blocked either by IP range or by connection limit."),
				Debug("Client connection from 10.0.0.8 was not accepted. Blocked either by IP range or by connection limit."));

			var group = (RootEntry)list.Entries.Single();
			Assert.Equal("2 blocked connections", group.Title);
			// The children follow the order of the block lines, not the order of the connects.
			Assert.Equal(new[] { "10.0.0.9 blocked", "10.0.0.8 blocked" }, group.Entries.Cast<TitledEntry>().Select(x => x.Title));
			// Each connect line moves from the pending entries into its blocked entry.
			Assert.Empty(list.PendingEntries);
			Assert.Equal("TCP - 10.0.0.9 connected to 10.0.0.2:25.", Messages(group.Entries[0])[1]);
		}

		/// <summary>
		/// Builds a client-side SMTP line that carries 20, the number that the debug lines in the
		/// delivery test create and end as a session.
		/// </summary>
		static string C(string message) => Line("SMTPC", "20", message, "10.0.0.5");

		[Theory]
		[InlineData("delivered", "Hint SMTP, Warning Delivery failed notification, Success External delivery")]
		[InlineData("blocked", "Hint SMTP, Warning Delivery failed notification, Error External delivery blocked")]
		[InlineData("no server", "Hint SMTP, Warning Delivery failed notification, Error Server not found")]
		public void ExternalDelivery(string outcome, string summary)
		{
			// Three shapes. With no MX server, a single failure line is logged. A blocked delivery
			// gets a 554 right after connecting. A successful delivery goes through STARTTLS, a
			// second EHLO and the full mail transaction. The last two shapes end with QUIT and the
			// session's end lines.
			string[] session = outcome == "no server"
				? new[] { Debug("SMTPDeliverer - Message 5: No mail servers could be found for the address c@example.org.") }
				: new[]
				{
					Debug("Starting external delivery process"),
					Debug("Creating session 20"),
					Debug("Connecting to 10.0.0.5"),
					Debug("TCP connection started for session 20"),
				}.Concat(outcome == "blocked" ? new[] { C("RECEIVED: 554 Blocked") } : new[]
				{
					C("RECEIVED: 220 mx.example.org ESMTP"),
					C("SENT: EHLO mail.example"),
					C("RECEIVED: 250-mx.example.org[nl]250 STARTTLS"),
					C("SENT: STARTTLS"),
					C("RECEIVED: 220 Ready to start TLS"),
					Debug("Performing SSL/TLS handshake for session 20. Verify certificate: True"),
					Debug("Certificate verification succeeded for session 20"),
					Debug("TCPConnection - TLS/SSL handshake completed. Session Id: 20, Remote IP: 10.0.0.5"),
					C("SENT: EHLO mail.example"),
					C("RECEIVED: 250-mx.example.org[nl]250 SIZE"),
					C("SENT: MAIL FROM:<a@example.com>"),
					C("RECEIVED: 250 OK"),
					C("SENT: RCPT TO:<c@example.org>"),
					C("RECEIVED: 250 Accepted"),
					C("SENT: DATA"),
					C("RECEIVED: 354 Enter message"),
					C("SENT: [nl]."),
					C("RECEIVED: 250 Queued"),
				}).Concat(new[]
				{
					C("SENT: QUIT"),
					C("RECEIVED: 221 Bye"),
					Debug("Ending session 20"),
					Debug("External delivery process completed"),
				}).ToArray();

			// The shared head queues the task, delivers locally and looks up MX. The tail writes a
			// success or failure line according to the outcome, then ends the delivery thread.
			RootEntry delivery = Single(new[]
			{
				Debug("Adding task DeliveryTask to work queue SMTP delivery queue"),
				Debug("Executing task DeliveryTask in work queue SMTP delivery queue"),
				Debug("Delivering message"),
				Debug("SMTPDeliverer - Message 5: Delivering message from a@example.com to c@example.org. File: C:\\Data\\5.eml"),
				Debug("Applying rules"),
				Debug("Performing local delivery"),
				Debug("Local delivery completed"),
				Debug("DNS MX lookup: example.org"),
				Debug("DNS - MX Result: mx.example.org"),
			}.Concat(session).Concat(new[]
			{
				Debug("Summarizing delivery result"),
				Debug(outcome == "delivered" ? "AWStats::LogDeliverySuccess" : "AWStats::LogDeliveryFailure"),
				Debug("Summarized delivery results"),
				Debug("SMTPDeliverer - Message 5: Message delivery thread completed."),
			}).ToArray());

			// Every shape summarizes a delivery-failed notification warning first, then the
			// external outcome.
			Assert.Equal(summary, Summary(delivery));
			Assert.StartsWith("Deliver mail from a@example.com to c@example.org", delivery.Title);
		}

		[Fact]
		public void Backup()
		{
			RootEntry backup = Single(
				Debug("BackupManager::StartBackup"),
				Debug("Adding task BackupTask to work queue Maintenance queue"),
				Debug("BackupManager::~StartBackup"),
				Debug("Executing task BackupTask in work queue Maintenance queue"),
				Debug("Reading messages from database"),
				Debug("Reading messages from database"),
				Debug("BackupManager::OnBackupCompleted"),
				Debug("BackupManager::~OnBackupCompleted"));

			Assert.Equal("Success Backup", Summary(backup));
			// All eight lines, including the repeated database read, belong to the backup entry.
			Assert.Equal(8, Messages(backup).Length);
			Assert.False(backup.IsOpen);
		}

		[Fact]
		public void ServerStart()
		{
			RootEntry start = Single(
				Debug("Application::InitInstance - Starting server"),
				Debug("Creating work queue Maintenance queue"),
				Debug("Starting servers"),
				Debug("Servers started"));

			Assert.Equal("Success Server started", Summary(start));
			// All four start-up lines belong to the one entry.
			Assert.Equal(4, Messages(start).Length);
		}

		[Fact]
		public void ConsecutiveUnmatchedLinesAreMerged()
		{
			// The two unmatched lines before the backup start merge into one IncompleteEntry. The
			// backup start at index 1 breaks the run, so the third odd line starts a new one at
			// index 2.
			RootEntry[] roots = Read(Debug("first odd line"), Debug("second odd line"), Debug("BackupManager::StartBackup"), Debug("third odd line"));

			Assert.Equal(new[] { "first odd line", "second odd line" }, Messages(Assert.IsType<IncompleteEntry>(roots[0])));
			Assert.Equal(new[] { "third odd line" }, Messages(Assert.IsType<IncompleteEntry>(roots[2])));
		}

		[Fact]
		public void SessionLineNoRuleTakesStaysInTheSession()
		{
			RootEntry session = Single(Session(new[]
			{
				Smtp("SENT: 220 mail.example ESMTP"),
				Smtp("RECEIVED: HELO client.example"),
				Smtp("SENT: 250 Hello."),
				Smtp("RECEIVED: NOOP"),
				Smtp("RECEIVED: QUIT"),
				Smtp("SENT: 221 goodbye"),
			}));

			// NOOP matches no rule, yet it stays in the session tree as an IncompleteEntry, and
			// the session is expanded.
			Assert.Equal(new[] { "RECEIVED: NOOP" }, Messages(Tree(session).OfType<IncompleteEntry>().Single()));
			Assert.True(session.IsExpanded);
		}

		[Fact]
		public void SessionLeftOpenGetsTheSimulatedEndLine()
		{
			// With end set to false the session's end line is left out, so the reader appends a
			// simulated end line and closes the session.
			RootEntry session = Single(Session(new[] { Smtp("SENT: 220 mail.example ESMTP"), Smtp("RECEIVED: QUIT"), Smtp("SENT: 221 goodbye") }, end: false));

			Assert.Equal("Ending session 12 (Simulated by LogReader)", Messages(session).Last());
			Assert.False(session.IsOpen);
		}

		[Fact]
		public void EndLineOfSession12DoesNotEndSession1()
		{
			string[] session1 = { Debug("Creating session 1"), Debug("TCP connection started for session 1") };
			// The line Ending session 12 begins with the text Ending session 1. Matching the
			// number only as a prefix would pair them wrongly, so the single root must still end
			// with the session 12 line.
			RootEntry session = Single(session1.Concat(ReceivedMail(Accepted("250"))).Concat(new[] { Debug("Ending session 1") }).ToArray());

			Assert.Equal("Ending session 12", Messages(session).Last());
		}
	}
}
