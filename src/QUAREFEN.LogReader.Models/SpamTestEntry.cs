/*
 * Matches a message starting with "Spam test: SpamTest" plus the test name, so "HeloHost" matches
 * "Spam test: SpamTestHeloHost", and wraps that line as the only child of a new entry.
 */
using System;

namespace QUAREFEN.LogReader.Models
{
	internal class SpamTestEntry : Entry
	{
		public SpamTestEntry(Entry parent, Line line) : base(parent)
		{
			Entries.Add(new UndefinedEntry(this, line));
		}
	}

	internal static class SpamTestExtension
	{
		public static CreatableResult SpamTest(this Line line, String test)
		{
			//SpamProtection::IncomingConnection: Spam test: SpamTestDNSBlackLists (dnsbl.sorbs.net), {<client ip>, }.
			if (line.Message.StartsWith("Spam test: SpamTest" + test))
			{
				return CreatableResult.True(parent => new SpamTestEntry(parent, line));
			}
			return CreatableResult.False();
		}
	}
}
