using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QUAREFEN.LogReader.Models;

namespace QUAREFEN.LogReader.Tests
{
	/// <summary>
	/// Writes logs in the mail server's debug line format and reads them with the plug-in's Language.
	/// </summary>
	static class Log
	{
		public static string Debug(string message) => $"\"DEBUG\"\t1000\t\"2026-12-01 10:00:00.000\"\t\"{message}\"";

		public static string Tcp(string message) => $"\"TCPIP\"\t1000\t\"2026-12-01 10:00:00.000\"\t\"{message}\"";

		public static string Line(string language, string session, string message, string ip = "10.0.0.1") =>
			$"\"{language}\"\t1000\t{session}\t\"2026-12-01 10:00:00.000\"\t\"{ip}\"\t\"{message}\"";

		public static string Write(params string[] lines)
		{
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, lines);
			return path;
		}

		/// <summary>
		/// The root entries of the log once the reader has closed.
		/// </summary>
		public static RootEntry[] Read(params string[] lines) => ReadList(lines).Entries.Cast<RootEntry>().ToArray();

		public static EntryList ReadList(params string[] lines)
		{
			LanguageReader reader = new Language().GetReader(Write(lines), 5000);
			var closed = new ManualResetEventSlim();
			reader.Closed += (sender, args) => closed.Set();
			EntryList list = reader.Read();
			Assert(closed.Wait(TimeSpan.FromSeconds(20)));
			return list;
		}

		/// <summary>
		/// The entry and all entries below it.
		/// </summary>
		public static IEnumerable<Entry> Tree(Entry entry) => new[] { entry }.Concat(entry.Entries.SelectMany(Tree));

		public static string[] Messages(Entry entry) => Tree(entry).OfType<UndefinedEntry>().SelectMany(x => x.Lines).Select(x => x.Message).ToArray();

		public static string Summary(RootEntry entry) => string.Join(", ", entry.Summarize.Select(x => $"{(SummarizeWeight)x.Weight} {x.Text}"));

		static void Assert(bool closed)
		{
			if (!closed)
				throw new TimeoutException("The reader did not close.");
		}

		public static string Smtp(string message) => Line("SMTPD", "12", message);

		/// <summary>
		/// Session 12 from 10.0.0.1: its connect and start lines, the dialogue and, unless left open, its end line.
		/// </summary>
		public static string[] Session(IEnumerable<string> dialogue, bool end = true) => new[]
		{
			Tcp("TCP - 10.0.0.1 connected to 10.0.0.2:25."),
			Debug("Creating session 12"),
			Debug("TCP connection started for session 12"),
		}.Concat(dialogue).Concat(end ? new[] { Debug("Ending session 12") } : new string[0]).ToArray();

		/// <summary>
		/// An SMTP session 12 that receives one mail from a@example.com, then quits.
		/// </summary>
		public static string[] ReceivedMail(params string[] afterMailFrom) => Session(new[]
		{
			Smtp("SENT: 220 mail.example ESMTP"),
			Smtp("RECEIVED: EHLO client.example"),
			Smtp("SENT: 250-mail.example[nl]250 HELP"),
			Smtp("RECEIVED: MAIL FROM:<a@example.com>"),
			Debug("Spam test: SpamTestHeloHost, {client.example, }."),
			Debug("Total spam score: 0"),
		}.Concat(afterMailFrom).Concat(new[] { Smtp("RECEIVED: QUIT"), Smtp("SENT: 221 goodbye") }));

		/// <summary>
		/// The part of a received mail to b@example.com from the reply to MAIL FROM to the reply to DATA.
		/// </summary>
		public static string[] Accepted(string dataReply) => new[]
		{
			Smtp("SENT: 250 OK"),
			Smtp("RECEIVED: RCPT TO:<b@example.com>"),
			Smtp("SENT: 250 OK"),
			Smtp("RECEIVED: DATA"),
			Smtp("SENT: 354 OK, send."),
			Debug("Adding task AsynchronousTask to work queue Asynchronous task queue"),
			Debug("Executing task AsynchronousTask in work queue Asynchronous task queue"),
		}.Concat(dataReply == "250"
			? new[] { Debug("Saving message: {1.eml}"), Smtp("SENT: 250 Queued (0.1 seconds)") }
			: new[] { Smtp("SENT: 554 Rejected"), Debug("hMailServer SpamProtection rejected RCPT"), Debug("Deleting message file.") }).ToArray();
	}
}
