/*
 * Recognises 'DistributionList::' command lines and wraps each matched line in its own entry.
 */
namespace QUAREFEN.LogReader.Models
{
    using System.Text.RegularExpressions;

    internal class DistributionListEntry : Entry
    {
        public DistributionListEntry(Entry parent, Line line) : base(parent)
        {
            this.Entries.Add(new UndefinedEntry(this, line));
        }
    }

    internal static class DistributionListEntryExtension
    {
        private static readonly Regex Regex = new Regex(@"^DistributionList::(?<command>\w+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static CreatableResult Distribute(this Line line, string nextCommand = null)
        {
            var match = Regex.Match(line.Message);
            if (match.Success)
            {
                var command = match.Groups["command"].Value;
                // With no command given, any distribution-list command matches; otherwise the name
                // must be equal, so 'DistributionList::Process' matches only when nextCommand is
                // null or 'Process'.
                if (nextCommand == null || nextCommand == command)
                {
                    return CreatableResult.True(p => new DistributionListEntry(p, line));
                }
            }

            return CreatableResult.False();
        }
    }
}
