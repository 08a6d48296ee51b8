/*
 * Holds the sender address parsed from a MAIL command's text, keeping the raw line as a child
 * entry.
 */
using QUAREFEN.LogReader;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	internal class SenderEntry : Entry
	{
		/// <summary>
		/// ReceiveMailEntry also uses this pattern. The address group may be empty and trailing
		/// text is allowed, so "FROM:&lt;a@b&gt; SIZE=10" gives "a@b".
		/// </summary>
		public static readonly Regex FromRegex = new Regex("^FROM:\\s?<?(?<from>[^<>]*)>?.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public string Sender { get; }

		public SenderEntry(Entry parent, Line line, string message)
			: base(parent)
		{
			this.Entries.Add(new UndefinedEntry(this, line));

			var fromMatch = FromRegex.Match(message);
			if (!fromMatch.Success) throw new ArgumentException("The message does not contain a sender.", nameof(message));

			this.Sender = fromMatch.Groups["from"].Value;
		}
	}
}
