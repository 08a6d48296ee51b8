/*
 * Tests the reader that a Language returns for a log file. CanRead accepts only files whose lines
 * match the format. GetReader returns a reader that works asynchronously in batches of the given
 * size, pausing after each batch until Next asks for more lines. The tests poll its Lines count
 * and watch Closed, IsClosed, OpenRoots and PendingEntries.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static QUAREFEN.LogReader.Tests.Log;

namespace QUAREFEN.LogReader.Tests
{
	public class ReadingTests
	{
		[Fact]
		public void CanReadOnlyThisFormat()
		{
			var language = new Language();

			// An empty file is rejected, and so is a file whose line uses a different layout.
			Assert.False(language.CanRead(Write()));
			Assert.False(language.CanRead(Write("2026-12-01 10:00:00 another server's log line")));
			Assert.True(language.CanRead(Write(Debug("a line"))));
		}

		[Fact]
		public void LineInAnUnexpectedFormatStopsTheRead()
		{
			LanguageReader reader = new Language().GetReader(Write(Debug("a line"), "not a log line", Debug("a line")), 5000);

			reader.Read();

			// The bad second line halts reading after one line without closing the reader; the
			// sleep checks that the count does not grow later.
			Assert.True(SpinWait.SpinUntil(() => reader.Lines == 1, 20000));
			Thread.Sleep(300);
			Assert.Equal(1, reader.Lines);
			Assert.False(reader.IsClosed);
		}

		[Fact]
		public void ReadsInBatchesThenToTheEndAndClosesOnce()
		{
			// 2500 unmatched lines with a batch size of 1000 pause at 1000 and at 2000; the last
			// 500 reach the end.
			LanguageReader reader = new Language().GetReader(Write(Enumerable.Range(0, 2500).Select(x => Debug("odd line " + x)).ToArray()), 1000);
			int closed = 0;
			reader.Closed += (sender, args) => closed++;

			reader.Read();
			Assert.True(SpinWait.SpinUntil(() => reader.Lines == 1000, 20000));
			// Next restarts only a read that has paused.
			Thread.Sleep(300);
			Assert.Equal(1000, reader.Lines);
			reader.Next(1000);
			Assert.True(SpinWait.SpinUntil(() => reader.Lines == 2000, 20000));
			Thread.Sleep(300);
			Assert.Equal(2000, reader.Lines);
			Assert.False(reader.IsClosed);
			// long.MaxValue asks for everything left, so the read reaches the end and raises
			// Closed.
			reader.Next(long.MaxValue);
			Assert.True(SpinWait.SpinUntil(() => closed == 1, 20000));
			// Closing after the end adds no second Closed event.
			reader.Close();

			Assert.Equal(2500, reader.Lines);
			Assert.Equal(1, closed);
		}

		[Fact]
		public void StatisticsMatchWhatWasRead()
		{
			// A connect, a backup start and an unmatched line.
			LanguageReader reader = new Language().GetReader(Write(
				Tcp("TCP - 10.0.0.7 connected to 10.0.0.2:25."),
				Debug("BackupManager::StartBackup"),
				Debug("odd line")), 5000);
			var closed = new ManualResetEventSlim();
			reader.Closed += (sender, args) => closed.Set();

			reader.Read();

			Assert.True(closed.Wait(20000));
			Assert.Equal(3, reader.Lines);
			// The backup still waits for its lines; the connect waits for a session or a block.
			Assert.Equal(1, reader.OpenRoots);
			Assert.Equal(1, reader.PendingEntries);
		}
	}
}
