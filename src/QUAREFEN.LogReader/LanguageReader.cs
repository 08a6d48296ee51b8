/*
 * Base class for log readers that parse a file on a worker task into an EntryList and publish
 * progress. Read starts the task and returns the list at once. Next raises the line limit and
 * starts a new task if the last one has finished. Close stops the updates, lets the subclass clean
 * up, closes the list and raises Closed. A one-shot timer, restarted after each tick, refreshes
 * the rate, open roots, pending entries and read time about once a second.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using QUAREFEN.Core;
using QUAREFEN.LogReader.Models;

namespace QUAREFEN.LogReader
{
	public abstract class LanguageReader : NotificationObject
	{
		public bool IsClosed { get; private set; }

		/// <summary>
		/// Line budget that Next extends; long.MaxValue stands for no limit, and Next refuses to
		/// work with a negative value.
		/// </summary>
		protected long MaxLines { get; private set; }

		protected string FileName { get; }

		protected EntryList Entries { get; }

		public long Lines
		{
			get => lines;
			protected set
			{
				lines = value;
				RaisePropertyChanged();
			}
		}

		public long LinesPerSecond
		{
			get => linesPerSecond;
			private set
			{
				linesPerSecond = value;
				RaisePropertyChanged();
			}
		}

		public long OpenRoots
		{
			get => openRoots;
			private set
			{
				openRoots = value;
				RaisePropertyChanged();
			}
		}

		public long PendingEntries
		{
			get => pendingEntries;
			private set
			{
				pendingEntries = value;
				RaisePropertyChanged();
			}
		}

		public double ReadTime
		{
			get => readTime;
			private set
			{
				readTime = value;
				RaisePropertyChanged();
			}
		}

		public event EventHandler Closed;

		protected LanguageReader(string fileName, int maxLines)
		{
			this.MaxLines = maxLines;
			FileName = fileName;
			Lines = 0;
			Entries = new EntryList();
			this.timer = new Timer(1000);
			// AutoReset is off and OnTimerElapsed restarts the timer after Refresh, so ticks never
			// overlap even if a refresh is slow.
			this.timer.AutoReset = false;
			this.timer.Elapsed += OnTimerElapsed;
			this.stopwatch = new Stopwatch();
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs args)
		{
			this.Refresh();
			this.timer.Start();
		}

		private void Refresh()
		{
			// Lines added since the last tick, for example 12000 then 15000 gives 3000; it is per
			// second only because the interval is 1000 ms.
			LinesPerSecond = Lines - this.lastLines;
			this.lastLines = Lines;
			OpenRoots = Entries.OpenChilds;
			PendingEntries = Entries.PendingEntries.Count;
			ReadTime = (this.stopwatch.ElapsedMilliseconds / 1000d);
		}

		public EntryList Read()
		{
			// Reset without start, because InternalRead starts the stopwatch. ReadTime therefore
			// counts only time inside OnRead, summed over the reads started by Next.
			this.stopwatch.Reset();
			this.timer.Start();
			InternalReadAsync();
			return Entries;
		}

		public void Next(long linesCount)
		{
			// Once unlimited, further calls do nothing, and no new read is started.
			if (this.MaxLines == long.MaxValue)
				return;
			if (this.MaxLines < 0)
				throw new InvalidOperationException("maxLines not set");
			// long.MaxValue is assigned rather than added, so asking for everything cannot
			// overflow the sum; otherwise, for example, a budget of 1000 plus 500 gives 1500.
			if (linesCount == long.MaxValue)
				this.MaxLines = long.MaxValue;
			else
				this.MaxLines += linesCount;
			// A new task starts only when the previous one is missing or done, which avoids the
			// already-running exception in InternalRead.
			if (this.readTask == null || this.readTask.IsCompleted)
				this.InternalReadAsync();
		}

		private void InternalReadAsync()
		{
			this.readTask = Task.Factory.StartNew(InternalRead);
		}

		private void InternalRead()
		{
			// Exceptions here and from OnRead stay in the task and are not rethrown to the caller
			// of Read or Next.
			if (this.isRunning)
				throw new InvalidOperationException("Read already running");
			this.stopwatch.Start();
			this.isRunning = true;
			try
			{
				OnRead();
			}
			finally
			{
				// Stopped in finally so ReadTime does not grow while no read runs, even when
				// OnRead throws.
				this.stopwatch.Stop();
				this.isRunning = false;
			}
		}

		public void Close()
		{
			// Later calls return at once, so OnClose and Closed run only on the first call.
			if (IsClosed)
				return;
			this.timer.Stop();
			OnClose();
			Entries.Close();
			// A final refresh after the list is closed makes the published figures match the end
			// state, since the timer no longer runs.
			this.Refresh();
			// Replaces the last one-second sample with the average rate, for example 5000 lines in
			// 2.5 s gives 2000, once any read time was measured.
			if (ReadTime > 0)
				this.LinesPerSecond = (int) Math.Round(Lines / ReadTime);
			IsClosed = true;
			Closed?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnClose()
		{
		}

		private long lines;
		private bool isRunning;
		private Task readTask;
		private long linesPerSecond;

		private readonly Timer timer;
		private long lastLines;
		private long openRoots;
		private double readTime;
		private readonly Stopwatch stopwatch;
		private long pendingEntries;

		protected abstract void OnRead();
	}
}
