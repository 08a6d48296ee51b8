/*
 * Builds RecipientEntry factories from RCPT commands in a matching session, whether the server
 * logged them as received or as sent.
 */
using QUAREFEN.LogReader;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal static class RecipientEntryExtension
	{
		public static CreatableResult ReceiveRecipient(this MailLine line, SessionEntry session)
		{
			if (line == null || line.SessionId != session.Id) return CreatableResult.False();

			var match = ReceiveEntryExtension.ReceivedRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			// The test is exact and case-sensitive; RecipientEntry is handed the text after the
			// command, such as "TO:<x@y>".
			if (command != "RCPT") return CreatableResult.False();

			var message = match.Groups["message"].Value;
			return CreatableResult.True(p => new RecipientEntry(p, line, message));
		}

		public static CreatableResult SentRecipient(this MailLine line, string sessionId)
		{
			// Unlike ReceiveRecipient, this takes a bare session id and reads the line through
			// SentRegex, so it matches SENT: lines instead of RECEIVED: lines.
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			var match = SentEntryExtension.SentRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			if (command != "RCPT") return CreatableResult.False();

			var message = match.Groups["message"].Value;
			return CreatableResult.True(p => new RecipientEntry(p, line, message));
		}
	}
}
