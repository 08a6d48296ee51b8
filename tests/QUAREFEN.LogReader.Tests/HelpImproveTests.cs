/*
 * Tests the help-improve view model. On activation it reads the log at the given path through an
 * anonymizer into Text, and a read failure puts its message in Text. Submit posts Text and Comment
 * to the feedback URL held in settings and reports the outcome in Message. Loading and submitting
 * finish asynchronously, so each test polls with SpinWait for up to twenty seconds.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAREFEN.Core.Client;
using QUAREFEN.FeedbackService;
using QUAREFEN.LogReader.Properties;
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class HelpImproveTests
	{
		[Fact]
		public void TextIsTheLogWithEachAddressMappedToOneStandIn()
		{
			var help = new HelpImproveAreaViewModel();

			help.OnActivate(WizardParameter.Create()
				.Add("Path", Log.Write(Log.Tcp("TCP - 10.0.0.1 connected to 10.0.0.2:25."), Log.Tcp("TCP - 10.0.0.12 connected to 10.0.0.1:25.")))
				.Add("Anonymizer", new Language().GetAnonymizer()));

			// Text fills asynchronously, so the test waits until it begins with the quoted TCPIP
			// field of the first line.
			Assert.True(SpinWait.SpinUntil(() => help.Text.StartsWith("\"TCPIP\""), 20000));
			// Addresses are renumbered in order of first appearance: the address found in both
			// lines gets the same number both times, and the third new address gets 3. Line
			// endings are normalized and trailing whitespace is trimmed before the comparison.
			Assert.Equal(Log.Tcp("TCP - 0.0.0.1 connected to 0.0.0.2:25.") + "\n" + Log.Tcp("TCP - 0.0.0.3 connected to 0.0.0.1:25."),
				help.Text.Replace("\r\n", "\n").TrimEnd());
		}

		[Fact]
		public void MissingFileShowsTheError()
		{
			var help = new HelpImproveAreaViewModel();
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

			help.OnActivate(WizardParameter.Create().Add("Path", path).Add("Anonymizer", new Language().GetAnonymizer()));

			Assert.True(SpinWait.SpinUntil(() => help.Text.Contains(path), 20000));
		}

		[Fact]
		public void SubmitPostsToTheFeedbackServer()
		{
			// Port 0 lets the system pick a free port; the listener stops at once so the feedback
			// server can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
			listener.Stop();
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			var help = new HelpImproveAreaViewModel { Text = "the log", Comment = "a line was missed" };
			using (new FeedbackServer(address, folder))
			{
				// The submit command takes its target from this setting, so changing it between
				// submits changes where the post goes.
				Settings.Default["FeedbackUrl"] = address + "Feedback/Submit";

				help.SubmitCommand.Execute(null);

				Assert.True(SpinWait.SpinUntil(() => help.Message == Resources.SubmitSuccessfull, 20000));
				// The server stores the submission as the only file in the new folder; that file
				// holds the comment and ends with the log text.
				string stored = File.ReadAllText(Directory.GetFiles(folder)[0]);
				Assert.Contains("Comment: a line was missed", stored);
				Assert.EndsWith("the log", stored);

				// A path the server does not serve.
				Settings.Default["FeedbackUrl"] = address + "Other";
				help.SubmitCommand.Execute(null);

				// The server's answer for an unknown path is shown as the message.
				Assert.True(SpinWait.SpinUntil(() => help.Message == "Unknown path", 20000));
			}
			// The server is gone: the failure is shown, not thrown.
			help.SubmitCommand.Execute(null);

			// Without a server the message moves off the previous answer, and the new message is
			// not the success text.
			Assert.True(SpinWait.SpinUntil(() => help.Message != "Unknown path", 20000));
			Assert.NotEqual(Resources.SubmitSuccessfull, help.Message);
		}
	}
}
