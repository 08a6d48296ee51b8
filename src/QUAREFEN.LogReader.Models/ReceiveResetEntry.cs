/*
 * Represents a received RSET command: it wraps the raw line, sets a fixed title and expects the
 * server's 250 reply in the same session.
 */
using QUAREFEN.LogReader;
using System.Linq;

namespace QUAREFEN.LogReader.Models
{
	internal class ReceiveResetEntry : TitledEntry
	{
		public ReceiveResetEntry(Entry parent, Line line, SessionEntry session)
			: base(parent)
		{
			this.Entries.Add(new UndefinedEntry(this, line));
			this.Title = "Reset all data from session";

			this.Next.Require(l => l.Smtp().SentSmtp(session.Id, "250"));
		}
	}
}
