/*
 * Recognises a received MAIL command in the given session and returns a factory for a SenderEntry;
 * it accepts the same lines as ReceiveMail and differs only in the entry it builds.
 */
using QUAREFEN.LogReader;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal static class SenderEntryExtension
	{
		public static CreatableResult ReceiveSender(this MailLine line, SessionEntry session)
		{
			if (line == null || line.SessionId != session.Id) return CreatableResult.False();

			var match = ReceiveEntryExtension.ReceivedRegex.Match(line.Message);
			if (!match.Success) return CreatableResult.False();

			var command = match.Groups["command"].Value;
			if (command != "MAIL") return CreatableResult.False();

			var message = match.Groups["message"].Value;
			return CreatableResult.True(p => new SenderEntry(p, line, message));
		}
	}
}
