/*
 * Checks, one log message per case, that the anonymizer from a new Language masks the hosts,
 * logins, mail addresses and folder names in protocol and DNS lines while keeping the command
 * words around them.
 */
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class AnonymizerTests
	{
		/// <summary>
		/// The stars need not match the original's length: the twelve characters of mail.example
		/// become five. Some patterns write their own text, so a01 becomes ? and LIST becomes
		/// LIST|LSUB.
		/// </summary>
		[Theory]
		[InlineData("SENT: 220 mail.example ESMTP", "SENT: 220 ***** ESMTP")]
		[InlineData("SENT: 250-mail.example[nl]250 HELP", "SENT: 250-*****[nl]250 HELP")]
		[InlineData("RECEIVED: EHLO client.example", "RECEIVED: EHLO ****")]
		[InlineData("RECEIVED: AUTH login dXNlcg==", "RECEIVED: AUTH login ***")]
		[InlineData("DNS lookup: client.example, A, parent 0.00s", "DNS lookup: ******, A, parent 0.00s")]
		[InlineData("DNS MX lookup: example.org", "DNS MX lookup: ******")]
		[InlineData("RECEIVED: MAIL FROM:<a@example.com>", "RECEIVED: MAIL FROM:<*@*>")]
		[InlineData("RECEIVED: RCPT TO:<b@example.com>", "RECEIVED: RCPT TO:<*@*>")]
		[InlineData("Delivering message from a@example.com to c@example.org. File: x", "Delivering message from *@* to *@*. File: x")]
		[InlineData("RCPT (Sender: a@example.com, IP: x", "RCPT (Sender: *@*, IP: x")]
		[InlineData("Server: mx.example.org port 25", "Server: ******* port 25")]
		[InlineData("RECEIVED: USER user@example.com", "RECEIVED: USER ****")]
		[InlineData("RECEIVED: a01 login \"user\" ***", "RECEIVED: ? login \"*****\"")]
		[InlineData("SENT: * LIST (\\HasNoChildren) \".\" \"INBOX\"", "SENT: * LIST|LSUB ***********************")]
		[InlineData("RECEIVED: a02 select \"INBOX\"", "RECEIVED: ? myrights|select|list|getacl ******")]
		[InlineData("SENT: * MYRIGHTS \"INBOX\" lrs", "SENT: * MYRIGHTS ****** lrs")]
		[InlineData("SENT: * ACL \"INBOX\" user lrs", "SENT: * ACL \"*****\" user lrs")]
		public void MasksEachCommandPattern(string line, string masked)
		{
			// The whole line is compared, so text the anonymizer drops, such as the stars after
			// the login, counts too.
			Assert.Equal(masked, new Language().GetAnonymizer().Anonymize(line));
		}
	}
}
