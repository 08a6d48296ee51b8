/*
 * Turns a client-connection line carrying an IP into a blocked entry, takes over the newest
 * pending connect entry for the same IP, and files itself under a single blocked group on its
 * parent.
 */
namespace QUAREFEN.LogReader.Models
{
    using System.Linq;
    using System.Text.RegularExpressions;

    internal class BlockedEntry : TitledEntry
    {
        public BlockedEntry(Entry parent, Line line, string ip) : base(parent)
        {
            this.Ip = ip;

            this.Entries.Add(new UndefinedEntry(this, line));
            // Last throws if no pending ConnectEntry has this IP, so a blocked line must follow
            // its TCP connect line; the connect is moved out of the pending list into this entry.
            var connect = this.List.PendingEntries.OfType<ConnectEntry>().Last(x => x.Ip == this.Ip);
            this.List.PendingEntries.Remove(connect);
            this.Entries.Add(connect);

            // The group is created lazily and inserted at index 0, so all blocked connections of
            // one parent collect in one group at the top.
            var parentBlocked = this.Parent.Entries.OfType<BlockedEntryGroup>().FirstOrDefault();
            if (parentBlocked == null)
            {
                parentBlocked = new BlockedEntryGroup(this.Parent);
                this.Parent.Entries.Insert(0, parentBlocked);
            }

            parentBlocked.Entries.Add(this);
            this.Title = this.Ip + " blocked";
        }

        public string Ip { get;  }
    }

    internal static class BlockedEntryExtension
    {
        /// <summary>
        /// Captures the dotted IP after 'Client connection from'; the rest of the message must
        /// consist of word characters, spaces and dots and end with a period.
        /// </summary>
        public static readonly Regex BlockedRegex = new Regex("^Client\\sconnection\\sfrom\\s(?<ip>[\\d.]*)\\s[\\w\\s.]*\\.$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static CreatableResult BlockedRoot(this Line line)
        {
            var match = BlockedRegex.Match(line.Message);
            if (match.Success)
            {
                var ip = match.Groups["ip"].Value;
                return CreatableResult.True(p => new BlockedEntry(p, line, ip), false, false);
            }

            return CreatableResult.False();
        }
    }
}
