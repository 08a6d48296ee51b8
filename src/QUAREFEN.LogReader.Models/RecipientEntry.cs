/*
 * Holds one recipient address parsed from the text of an RCPT command, keeping the raw line as a
 * child entry.
 */
using QUAREFEN.LogReader;
using System;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal class RecipientEntry : Entry
	{
		/// <summary>
		/// Brackets are optional, but anything after the closing one fails the match. So
		/// "TO:&lt;x@y&gt;" yields "x@y", while "TO:&lt;&gt;" or trailing parameters make the
		/// constructor throw.
		/// </summary>
		private static readonly Regex ToRegex = new Regex("^TO:\\s?<?(?<to>[^<>]+)>?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public string Recipient { get; }

		public RecipientEntry(Entry parent, Line line, string message)
			: base(parent)
		{
			this.Entries.Add(new UndefinedEntry(this, line));

			var toMatch = ToRegex.Match(message);
			if (!toMatch.Success) throw new ArgumentException("The message does not contain a recipient.", nameof(message));

			this.Recipient = toMatch.Groups["to"].Value;
		}
	}
}
