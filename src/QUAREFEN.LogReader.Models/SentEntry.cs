/*
 * Records a sent line together with the command or reply code parsed from it, keeping the raw line
 * as a child entry.
 */
using QUAREFEN.LogReader;

namespace QUAREFEN.LogReader.Models
{
	internal class SentEntry : Entry
	{
		public string Command { get; }

		public SentEntry(Entry parent, Line line, string command)
			: base(parent)
		{
			this.Command = command;
			this.Entries.Add(new UndefinedEntry(this, line));
		}
	}
}
