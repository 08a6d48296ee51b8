/*
 * Recognises TCP connect lines and outgoing 'Connecting to' lines and records the IP on a connect
 * entry that other entries can later claim by IP. ConnectRoot and ConnectTo build the same entry
 * type and differ only in the flags passed to their results. GatherConnect takes the IP from the
 * first mail line of a given entry, looks up the newest pending ConnectEntry with that IP, and
 * moves it into the caller.
 */
namespace QUAREFEN.LogReader.Models
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using QUAREFEN.Core;

    internal class ConnectEntry : Entry
    {
        public string Ip { get;  }

        public ConnectEntry(Entry parent, Line line, string ip) : base(parent)
        {
            this.Ip = ip;
            this.Entries.Add(new UndefinedEntry(this, line));
        }
    }

    internal static class ConnectEntryExtension
    {
        /// <summary>
        /// Takes the client IP before 'connected to' and a target of digits, dots and colons; the
        /// message must end with a period.
        /// </summary>
        private static readonly Regex ConnectRegex = new Regex("^TCP\\s-\\s(?<ip>[\\d.]*)\\sconnected\\sto\\s(?<target>[\\d.:]*)\\.$",
                                                               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex ConnectToRegex = new Regex("^Connecting\\sto\\s(?<ip>[\\d.]*).*$",
                                                                 RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static CreatableResult ConnectRoot(this Line line)
        {
            var match = ConnectRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            var ip = match.Groups["ip"].Value;
            return CreatableResult.True(p => new ConnectEntry(p, line, ip), false, true);
        }

        public static CreatableResult ConnectTo(this Line line)
        {
            var match = ConnectToRegex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            var ip = match.Groups["ip"].Value;
            return CreatableResult.True(p => new ConnectEntry(p, line, ip), true, true);
        }

        public static void GatherConnect(this Entry self, Entry entry)
        {
            // Looks for the UndefinedEntry in three places: the entry itself, its direct children,
            // then the children of its first child; the last step throws if none is found.
            var undefinedEntry = entry.CastSafeTo<UndefinedEntry>() ??
                                 entry.Entries.OfType<UndefinedEntry>().FirstOrDefault() ??
                                 entry.Entries.First().Entries.OfType<UndefinedEntry>().First();

            // The IP comes from the first MailLine in that entry; First throws if there is none.
            var ip = undefinedEntry.Lines.OfType<MailLine>().First().Ip;
            var connect = self.List.PendingEntries.OfType<ConnectEntry>().LastOrDefault(x => x.Ip == ip);
            if (connect != null)
            {
                self.List.PendingEntries.Remove(connect);
                // Inserting at index 1 places the connect right after the caller's first child;
                // this needs at least one existing child.
                self.Entries.Insert(1, connect);
            }
        }
    }
}
