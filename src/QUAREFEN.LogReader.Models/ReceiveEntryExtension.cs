/*
 * Recognises log lines recording a command the server received and turns them into factories for
 * ReceiveEntry objects. Each method rejects a line from another session, matches it against a
 * pattern, and can filter on command and message prefix. It returns a CreatableResult whose
 * factory is later given the parent entry. The SMTP and IMAP variants store the match on the line
 * for reuse, and the plain and SMTP variants can rewrite the line's text with Base64-decoded
 * content.
 */
using QUAREFEN.LogReader;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal static class ReceiveEntryExtension
	{
		/// <summary>
		/// Splits "RECEIVED: &lt;command&gt; &lt;message&gt;": the command stops at the first space
		/// or dash, and the optional message is everything after that one separator. For example,
		/// "RECEIVED: MAIL FROM:&lt;a@b&gt;" gives command "MAIL" and message "FROM:&lt;a@b&gt;".
		/// </summary>
		public static readonly Regex ReceivedRegex = new Regex("^RECEIVED:\\s(?<command>[^\\s-]+)([\\s-](?<message>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		/// <summary>
		/// A tag comes first and an optional UID word is skipped, so "RECEIVED: A1 UID FETCH 1:*"
		/// gives commandId "A1", command "FETCH" and message "1:*".
		/// </summary>
		public static readonly Regex ReceivedImapRegex = new Regex("^RECEIVED:\\s(?<commandId>\\w+)(\\sUID)?\\s(?<command>\\w+)(\\s(?<message>.*))?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static CreatableResult Receive(this MailLine line, string sessionId, string nextCommand = null, string nextMessage = null, bool decode = false)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			var match = ReceivedRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			// The command must equal nextCommand ignoring case, while the message only has to
			// start with nextMessage; null skips either check.
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			var message = match.Groups["message"].Value;
			if (nextMessage != null && !message.StartsWith(nextMessage, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			// Decoding rewrites line.Message before the factory runs, replacing every occurrence
			// of the matched text. With an empty message the command itself is treated as the
			// Base64 payload, and the entry receives its decoded form. Invalid Base64 throws
			// FormatException out of this method.
			if (decode && message != string.Empty)
			{
				line.Message = line.Message.Replace(message, Encoding.UTF8.GetString(Convert.FromBase64String(message)));
			}
			else if (decode)
			{
				var originalCommand = command;
				command = Encoding.UTF8.GetString(Convert.FromBase64String(command));

				line.Message = line.Message.Replace(originalCommand, command);
			}

			return CreatableResult.True(p => new ReceiveEntry(p, line, command, message));
		}

		public static CreatableResult ReceiveSmtp(this SmtpLine line, string sessionId, string nextCommand = null, string nextMessage = null, bool decode = false)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			// Storing the match on the line means that trying the same line against several
			// expectations runs the regex only once.
			if (line.ReceiveMatch == null)
				line.ReceiveMatch = ReceivedRegex.Match(line.Message);

			if (!line.ReceiveMatch.Success) return CreatableResult.False();

			var command = line.ReceiveMatch.Groups["command"].Value;
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			var message = line.ReceiveMatch.Groups["message"].Value;
			if (nextMessage != null && !message.StartsWith(nextMessage, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			if (decode && message != string.Empty)
			{
				line.Message = line.Message.Replace(message, Encoding.UTF8.GetString(Convert.FromBase64String(message)));
			}
			else if (decode)
			{
				var originalCommand = command;
				command = Encoding.UTF8.GetString(Convert.FromBase64String(command));

				line.Message = line.Message.Replace(originalCommand, command);
			}

			return CreatableResult.True(p => new ReceiveEntry(p, line, command, message));
		}

		public static CreatableResult ReceiveImap(this ImapLine line, string sessionId, string nextCommand = null, string nextMessage = null)
		{
			if (line == null || line.SessionId != sessionId) return CreatableResult.False();

			if (line.ReceiveMatch == null)
				line.ReceiveMatch = ReceivedImapRegex.Match(line.Message);

			if (!line.ReceiveMatch.Success) return CreatableResult.False();

			var commandId = line.ReceiveMatch.Groups["commandId"].Value;
			var command = line.ReceiveMatch.Groups["command"].Value;
			if (nextCommand != null && !nextCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			var message = line.ReceiveMatch.Groups["message"].Value;
			if (nextMessage != null && !message.StartsWith(nextMessage, StringComparison.InvariantCultureIgnoreCase)) return CreatableResult.False();

			return CreatableResult.True(p => new ReceiveEntry(p, line, commandId, command, message));
		}
	}
}
