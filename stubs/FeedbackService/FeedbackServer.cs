// Stand-in for the feedback server that the log reader's "Help improve" step posts to, which can't be
// had: it listens on a loopback address, takes POST /Feedback/Submit?comment=... with the log text as
// body, stores each submission as a file in a folder and answers OK.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace QUAREFEN.FeedbackService
{
	public class FeedbackServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string folder;

		/// <param name="prefix">The address to listen on, such as http://localhost:5005/.</param>
		/// <param name="folder">Where each submission is stored as a file.</param>
		public FeedbackServer(string prefix, string folder)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			listener.Prefixes.Add(prefix);
			listener.Start();
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}
				Answer(context);
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string text;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				text = reader.ReadToEnd();

			string answer = "OK";
			if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/Feedback/Submit")
			{
				context.Response.StatusCode = 404;
				answer = "Unknown path";
			}
			else if (text.Length == 0)
			{
				context.Response.StatusCode = 400;
				answer = "Empty feedback";
			}
			else
			{
				string file = Path.Combine(folder, $"feedback-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.txt");
				File.WriteAllText(file, $"Comment: {request.QueryString["comment"]}{Environment.NewLine}{Environment.NewLine}{text}");
			}

			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		public void Dispose()
		{
			listener.Close();
		}

		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("Usage: FeedbackService <address, such as http://localhost:5005/> <folder>");
				return 2;
			}
			using (new FeedbackServer(args[0], args[1]))
			{
				Console.WriteLine($"Listening on {args[0]}, storing feedback in {Path.GetFullPath(args[1])}. Press Enter to stop.");
				Console.ReadLine();
			}
			return 0;
		}
	}
}
