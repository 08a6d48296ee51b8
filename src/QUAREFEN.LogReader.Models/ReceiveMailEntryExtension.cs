/*
 * Turns a received MAIL command from the given session into a factory for ReceiveMailEntry,
 * passing along the session and the text after the command.
 */
using QUAREFEN.LogReader;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal static class ReceiveMailEntryExtension
	{
		public static CreatableResult ReceiveMail(this MailLine line, SessionEntry session)
		{
			if (line == null || line.SessionId != session.Id) return CreatableResult.False();

			var match = ReceiveEntryExtension.ReceivedRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			// The comparison is case-sensitive, so a lower-case "mail" is not recognised even
			// though the RECEIVED prefix ignores case.
			if (command != "MAIL") return CreatableResult.False();

			var message = match.Groups["message"].Value;
			return CreatableResult.True(p => new ReceiveMailEntry(p, session, line, message));
		}
	}
}
