/*
 * Tracks a task from its "Adding task <name>" line to its "Executing task <name>" line. Every
 * instance adds itself to List.PendingEntries when created. When the executing line is matched, it
 * runs the optional action, adds that result as a child, and removes itself from the pending list.
 * Matching is by prefix, so name "Foo" also accepts "Adding task FooBar". One extension overload
 * also adds the new entry to a given parent.
 */
using System;

namespace QUAREFEN.LogReader.Models
{
	internal class TaskEntry : Entry
	{
		private readonly Func<Entry, Entry> action;
        public string Name { get; }

        public TaskEntry(Entry parent, Line line, String name, Func<Entry,Entry> action = null) : this(parent, name, action, true)
		{
			Entries.Add(new UndefinedEntry(this, line));
		}

		/// <summary>
		/// Used when no adding line has been read yet: an "Adding task &lt;name&gt;" requirement is
		/// placed ahead of the executing requirement that the private constructor has already set
		/// up.
		/// </summary>
		public TaskEntry(Entry parent, String name, Func<Entry, Entry> action = null) : this(parent, name, action, true)
		{
		    //System.Log(eDebug, "Adding task Message::Deliverer");
		    //System.Log(eDebug, "Executing task Message::Deliverer");
			Next
				.InsertFirst()
					.Require(l => l.StartsWith("Adding task " + name));
		}

		private TaskEntry(Entry parent, String name, Func<Entry, Entry> action, bool useInternal) : base(parent)
		{
			this.action = action;
			List.PendingEntries.Add(this);
		    Name = name;
			Next
				.Require(l => l.StartsWith("Executing task " + name).OnFinish(ExecuteAction));
		}

		private void ExecuteAction()
		{
			if (action != null)
			{
				Entries.Add(action(this));
			}
			List.PendingEntries.Remove(this);
		}
	}

	internal static class TaskEntryExtension
	{
		public static CreatableResult Task(this Line line, String name, Func<Entry, Entry> action = null)
		{
			//System.Log(eDebug, "Adding task Message::Deliverer");
			if (line.Message.StartsWith("Adding task " + name))
			{
				return CreatableResult.True(parent => new TaskEntry(parent, line, name, action));
			}
			return CreatableResult.False();
		}

		public static CreatableResult Task(this Line line, String name, Entry parent, Func<Entry, Entry> action = null)
		{
			if (line.Message.StartsWith("Adding task " + name))
			{
				return CreatableResult.True(p =>
				{
					var result = new TaskEntry(p, line, name, action);
					parent.Entries.Add(result);
					return result;
				}, false, false);
			}
			return CreatableResult.False();
		}


    }
}
