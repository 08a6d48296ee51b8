using System.Text.RegularExpressions;

namespace QUAREFEN.LogReader.Models
{
	//System::Log(eDebug) = "SpamProtection::IncomingConnection: {" ^ p_sClientIP ^ "}';
	//SpamProtection::IncomingConnection: DNS blacklist-checks: {dnsbl.sorbs.net}, 0 seconds
	//SpamProtection::IncomingConnection: Spam test: IsOpenRelay, {, }.
	//SpamProtection::IncomingConnection: No match in block list table
	//SpamProtection::IncomingConnection: Spam test: SpamTestDNSBlackLists (dnsbl.sorbs.net), {<client ip>, }.
	//SpamProtection::IncomingConnection: Spam test: SpamTestHeloHost, {<helo host>, }.
	//SpamProtection::IncomingConnection: DNS lookup: <reversed ip>.dnsbl.sorbs.net., TXT, parent 0.00s, query time 0.01s.
	//SpamProtection::IncomingConnection: Spam test: SpamTestMXRecords, {, }.
	//SpamProtection::IncomingConnection: DNS lookup: <reversed ip>.in-addr.arpa., PTR, parent 0.00s, query time 0.29s.
	//SpamProtection::IncomingConnection: DNS - Query failure
	//SpamProtection::IncomingConnection: Spam test: SpamTestSPF, {, }, received-spf=neutral (...) client-ip=<client ip>; envelope-from=<sender>; helo=<helo host>;
	//SpamProtection::IncomingConnection: Total spam score: 0

	internal class SpamEntry : Entry
	{
		/// <summary>
		/// Lines after the client IP must appear in this order; each Next adds one step to the
		/// chain.
		/// </summary>
		public SpamEntry(Entry parent) : base(parent)
		{
			// A DNS lookup line is only accepted when a DNSBlackLists test line follows it;
			// without the lookup line this step matches nothing.
			Next
				.If(l => l.StartsWith("DNS lookup:"))
					.Then(x => x.Require(l => l.SpamTest("DNSBlackLists")));
			Next
				.Require(l => l.SpamTest("HeloHost"));
			Next
				.Optional(l => l.StartsWith("DNS - Query failure"));
			Next
				.Optional(l => l.SpamTest("MXRecords"));
			Next
				.Optional(l => l.SpamTest("SPF"));
			Next
				.Require(l => l.SpamTotal());
		}
	}
	
	internal static class SpamEntryExtension
	{
		private static readonly Regex TestRegex = new Regex(@"^Spam\stest:\s(?<command>\w+),\s(?<message>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

		/// <summary>
		/// With nextCommand null, any spam test or the score line matches; otherwise the command
		/// must equal it exactly, with "Score" selecting the total line.
		/// </summary>
		public static CreatableResult Spam(this Line line, string nextCommand = null)
		{
			var match = TestRegex.Match(line.Message);
			if (match.Success)
			{
				var command = match.Groups["command"].Value;
				// The captured command keeps its "SpamTest" prefix, so nextCommand must include
				// it.
				if (nextCommand == null || nextCommand == command)
				{
					return CreatableResult.True(parent => new UndefinedEntry(parent, line));
				}
			}

			// Reached also when a test line matched but named another command, so a score line is
			// never shadowed.
			var scoreMatch = ScoreRegex.Match(line.Message);
			if (scoreMatch.Success)
			{
				if (nextCommand == null || nextCommand == "Score")
				{
					return CreatableResult.True(parent => new UndefinedEntry(parent, line));
				}
			}
			return CreatableResult.False();
		}

		private static readonly Regex ScoreRegex = new Regex(@"^Total\sspam\sscore:\s(?<message>.*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
		public static CreatableResult SpamTotal(this Line line)
		{
			// Checked by prefix alone and case-sensitively, unlike ScoreRegex, so "Total spam
			// score:" with any value ends the entry.
			if (line.Message.StartsWith("Total spam score:"))
			{
				return CreatableResult.True(parent => new SpamTestEntry(parent, line));
			}
			return CreatableResult.False();
		}
	}
}
