/*
 * Groups the server start-up block of the log. A message starting with "Application::InitInstance"
 * creates the entry, which keeps that line as its first child. It then repeatedly accepts any of a
 * fixed set of start-up messages, such as work queue, task and service start lines. Reaching
 * "Servers started" adds a success message to the summary.
 */
namespace QUAREFEN.LogReader.Models
{
	internal class StartServerEntry : RootEntry
	{
		public StartServerEntry(Entry parent, Line line) : base(parent, true)
		{
			Entries.Add(new UndefinedEntry(this, line));
			// Each repeat takes whichever listed prefix the next line starts with; only the
			// "Servers started" branch carries a callback.
			Next.Repeat(x => x
				.Decide(
					l => l.StartsWith("Starting servers")
					, l => l.StartsWith("Servers started").OnSuccess(ServerStarted)
					, l => l.StartsWith("Creating work queue")
					, l => l.StartsWith("Starting work queue")
					, l => l.StartsWith("Started work queue")
					, l => l.StartsWith("Adding task Scheduler")
					, l => l.StartsWith("Executing task Scheduler")
					, l => l.StartsWith("Adding task IOService")
					, l => l.StartsWith("Executing task IOService")
					, l => l.StartsWith("Adding task SMTPDeliveryManager")
					, l => l.StartsWith("Executing task SMTPDeliveryManager")
					, l => l.StartsWith("Adding task ExternalFetchManager")
					, l => l.StartsWith("Executing task ExternalFetchManager")
					, l => l.StartsWith("Adding task IOCPQueueWorkerTask")
					, l => l.StartsWith("Executing task IOCPQueueWorkerTask")
					, l => l.StartsWith("Running worker")
					, l => l.StartsWith("SMTPDeliveryManager::Start")
					, l => l.StartsWith("ExternalFetchManager::Start")
					, l => l.StartsWith("IOService::Start")
					)
			);

		}

		/// <summary>
		/// Runs when a line starting with "Servers started" matches, adding a fixed success message
		/// to the summary.
		/// </summary>
		private void ServerStarted(Entry obj)
		{
			Summarizeable.Success("Server started");
		}
	}

	internal static class StartServerEntryExtension
	{
		public static CreatableResult StartServer(this Line line)
		{
			//System.Log(eDebug, Format("Application::InitInstance - Starting {0}", [SERVER_NAME]));
			if (line.Message.StartsWith("Application::InitInstance"))
			{
				return CreatableResult.True(parent => new StartServerEntry(parent, line));
			}
			return CreatableResult.False();
		}
	}
}
