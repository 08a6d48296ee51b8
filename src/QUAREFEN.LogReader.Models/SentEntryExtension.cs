/*
 * Recognises log lines written when the server sent something and turns them into SentEntry
 * factories. There is one method per line shape: generic and SMTP replies, POP3 +OK and -ERR
 * lines, and tagged IMAP responses. Each checks the session id, matches its pattern and filters on
 * the expected command, message or status, returning CreatableResult.False when any check fails.
 * The SMTP, POP and IMAP variants store the match on the line so it can be reused.
 */
using QUAREFEN.LogReader;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal static class SentEntryExtension
	{
		/// <summary>
		/// The command may be empty and ends at a space or dash, so "SENT: 250 OK" and "SENT:
		/// 250-SIZE" both give command "250".
		/// </summary>
		public static readonly Regex SentRegex = new Regex("^SENT:\\s(?<command>[^-\\s]*)([\\s-](?<message>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		/// <summary>
		/// Only +OK replies match, and everything after "+OK " becomes the command group.
		/// </summary>
		public static readonly Regex SentPop3Regex = new Regex("^SENT:\\s\\+OK\\s(?<command>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		/// <summary>
		/// The tag may be "*" for untagged replies; "SENT: A1 OK FETCH completed" gives status
		/// "OK", command "FETCH" and message "completed".
		/// </summary>
		public static readonly Regex SentImapRegex = new Regex("^SENT:\\s(?<commandId>[\\w\\*]+)\\s(?<status>\\w+)(\\sUID)?\\s(?<command>\\w+)(\\s(?<message>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static CreatableResult Sent(this MailLine line, string sessionId, string nextCommand = null, string nextMessage = null, bool decode = false)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			var match = SentRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			var message = match.Groups["message"].Value;
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			if (nextMessage != null && !message.StartsWith(nextMessage, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			// Decoding replaces the message text inside line.Message, and invalid Base64 throws
			// FormatException.
			if (decode)
				line.Message = line.Message.Replace(message, Encoding.UTF8.GetString(Convert.FromBase64String(message)));

			return CreatableResult.True(p => new SentEntry(p, line, command));
		}

		public static CreatableResult SentSmtp(this SmtpLine line, string sessionId, string nextCommand = null, string nextMessage = null, bool decode = false)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			if (line.SentMatch == null)
				line.SentMatch = SentRegex.Match(line.Message);

			if (!line.SentMatch.Success) return CreatableResult.False();

			var command = line.SentMatch.Groups["command"].Value;
			var message = line.SentMatch.Groups["message"].Value;
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			if (nextMessage != null && !message.StartsWith(nextMessage, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			if (decode)
				line.Message = line.Message.Replace(message, Encoding.UTF8.GetString(Convert.FromBase64String(message)));

			return CreatableResult.True(p => new SentEntry(p, line, command));
		}

		public static CreatableResult SentPop(this PopLine line, string sessionId, string nextCommand)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			if (line.SentMatch == null)
				line.SentMatch = SentPop3Regex.Match(line.Message);

			if (!line.SentMatch.Success) return CreatableResult.False();

			var command = line.SentMatch.Groups["command"].Value;
			// Here nextCommand is checked as a prefix of the whole text after +OK, not as an exact
			// command.
			if (nextCommand != null && !command.StartsWith(nextCommand, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			return CreatableResult.True(p => new SentEntry(p, line, command));
		}

		public static CreatableResult SentPopError(this PopLine line, string sessionId, string nextMessage)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			// This is a plain case-sensitive prefix test; a null nextMessage concatenates as
			// empty, so any -ERR line matches.
			if (line.Message.StartsWith("SENT: -ERR " + nextMessage))
				return CreatableResult.True(p => new SentEntry(p, line, string.Empty));

			return CreatableResult.False();
		}

		public static CreatableResult SentImap(this ImapLine line, string sessionId, string nextCommand, string nextStatus = "OK")
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			if (line.SentMatch == null)
				line.SentMatch = SentImapRegex.Match(line.Message);

			if (!line.SentMatch.Success) return CreatableResult.False();

			var command = line.SentMatch.Groups["command"].Value;
			var status = line.SentMatch.Groups["status"].Value;
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			// nextStatus defaults to "OK"; passing null accepts any status word, such as NO or
			// BAD.
			if (nextStatus != null && !nextStatus.Equals(status, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			return CreatableResult.True(p => new SentEntry(p, line, command));
		}
	}
}
