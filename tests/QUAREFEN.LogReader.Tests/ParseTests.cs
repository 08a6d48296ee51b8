/*
 * Reads one log holding a received mail, a blocked connection and an unmatched line, then checks
 * the root entries built from it and the mail's summary.
 */
using System.Linq;
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class ParseTests
	{
		[Fact]
		public void ParsesSessionBlockedConnectionAndUnmatchedLine()
		{
			var roots = Log.Read(Log.ReceivedMail(Log.Accepted("250"))
				.Concat(new[]
				{
					Log.Tcp("TCP - 10.0.0.9 connected to 10.0.0.2:25."),
					Log.Debug("Client connection from 10.0.0.9 was not accepted. Blocked either by IP range or by connection limit."),
					Log.Debug("Something nobody understands"),
				}).ToArray());

			Assert.Equal(3, roots.Length);
			// The blocked connection is logged last but comes first among the roots.
			Assert.Equal("1 blocked connections", roots[0].Title);
			// The delivery that the mail starts has no lines yet, so its empty title follows.
			Assert.Equal("Receive mail from a@example.com to b@example.com, ", roots[1].Title);
			Assert.Equal("Incomplete Entries", roots[2].Title);
			Assert.Equal("Hint SMTP, Success Receive", Log.Summary(roots[1]));
		}
	}
}
