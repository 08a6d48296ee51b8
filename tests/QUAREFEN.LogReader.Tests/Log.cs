using System;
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
		public static RootEntry[] Read(params string[] lines)
		{
			LanguageReader reader = new Language().GetReader(Write(lines), 5000);
			var closed = new ManualResetEventSlim();
			reader.Closed += (sender, args) => closed.Set();
			EntryList list = reader.Read();
			Assert(closed.Wait(TimeSpan.FromSeconds(20)));
			return list.Entries.Cast<RootEntry>().ToArray();
		}

		public static string Summary(RootEntry entry) => string.Join(", ", entry.Summarize.Select(x => $"{(SummarizeWeight)x.Weight} {x.Text}"));

		static void Assert(bool closed)
		{
			if (!closed)
				throw new TimeoutException("The reader did not close.");
		}

		/// <summary>
		/// A session that receives one mail from a@example.com to b@example.com.
		/// </summary>
		public static string[] ReceivedMail(string session, string ip, params string[] afterMailFrom)
		{
			string S(string message) => Line("SMTPD", session, message, ip);
			return new[]
			{
				Tcp($"TCP - {ip} connected to 10.0.0.2:25."),
				Debug($"Creating session {session}"),
				Debug($"TCP connection started for session {session}"),
				S("SENT: 220 mail.example ESMTP"),
				S("RECEIVED: EHLO client.example"),
				S("SENT: 250-mail.example[nl]250 HELP"),
				S("RECEIVED: MAIL FROM:<a@example.com>"),
				Debug("Spam test: SpamTestHeloHost, {client.example, }."),
				Debug("Total spam score: 0"),
			}.Concat(afterMailFrom).Concat(new[]
			{
				S("RECEIVED: QUIT"),
				S("SENT: 221 goodbye"),
				Debug($"Ending session {session}"),
			}).ToArray();
		}

		/// <summary>
		/// The part of a received mail from the reply to MAIL FROM to the reply to DATA.
		/// </summary>
		public static string[] Accepted(string session, string ip, string dataReply)
		{
			string S(string message) => Line("SMTPD", session, message, ip);
			return new[]
			{
				S("SENT: 250 OK"),
				S("RECEIVED: RCPT TO:<b@example.com>"),
				S("SENT: 250 OK"),
				S("RECEIVED: DATA"),
				S("SENT: 354 OK, send."),
				Debug("Adding task AsynchronousTask to work queue Asynchronous task queue"),
				Debug("Executing task AsynchronousTask in work queue Asynchronous task queue"),
			}.Concat(dataReply == "250"
				? new[] { Debug("Saving message: {1.eml}"), S("SENT: 250 Queued (0.1 seconds)") }
				: new[] { S("SENT: 554 Rejected"), Debug("hMailServer SpamProtection rejected RCPT"), Debug("Deleting message file.") }).ToArray();
		}
	}
}
