/*
 * Recognises a received RSET in a session by delegating to Receive. Only on success does it swap
 * the ReceiveEntry factory for one that builds a ReceiveResetEntry; a failed result is returned
 * unchanged.
 */
using QUAREFEN.LogReader;

namespace QUAREFEN.LogReader.Models
{
	internal static class ReceiveResetEntryExtension
	{
		public static CreatableResult ReceiveReset(this SmtpLine line, SessionEntry session)
		{
			if (line == null) return CreatableResult.False();

			var result = line.Receive(session.Id, "RSET");
			if (result.Success) return CreatableResult.True(p => new ReceiveResetEntry(p, line, session));

			return result;
		}
	}
}
