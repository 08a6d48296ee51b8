// Stand-in for the maker's application framework QUAREFEN.Core (not available): change notification,
// the UI dispatcher and the collection and object helpers that the log reader calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace QUAREFEN.Core
{
	/// <summary>
	/// Runs actions on the UI dispatcher registered at start; inline when none is registered or when
	/// already on it.
	/// </summary>
	public static class GlobalDispatcher
	{
		static Dispatcher dispatcher;

		public static void Register(Dispatcher uiDispatcher)
		{
			dispatcher = uiDispatcher;
		}

		public static void InvokeIfRequired(Action action)
		{
			var current = dispatcher;
			if (current == null || current.CheckAccess())
				action();
			else
				Invoke(current, action);
		}

		// Kept apart so that a runtime without WPF's Dispatcher.Invoke compiles it only when a
		// dispatcher is registered.
		static void Invoke(Dispatcher current, Action action) => current.Invoke(action);
	}

	/// <summary>
	/// Base for objects that notify property changes; the event is raised through the GlobalDispatcher.
	/// </summary>
	public abstract class NotificationObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged([CallerMemberName] string name = null)
		{
			GlobalDispatcher.InvokeIfRequired(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)));
		}
	}

	public interface IRaisePropertyChanged
	{
		void RaisePropertyChanged(string property);
	}

	/// <summary>
	/// Raises a property of the target whenever the named property of the source changes.
	/// </summary>
	public class PropertyChangedForwarder
	{
		readonly IRaisePropertyChanged target;
		readonly INotifyPropertyChanged source;

		public PropertyChangedForwarder(IRaisePropertyChanged target, INotifyPropertyChanged source)
		{
			this.target = target;
			this.source = source;
		}

		public void ForwardPropertyChanged(string sourceName, string targetName)
		{
			source.PropertyChanged += (sender, args) =>
			{
				if (args.Is(sourceName))
					target.RaisePropertyChanged(targetName);
			};
		}
	}

	public static class PropertyChangedEventArgsExtension
	{
		public static bool Is(this PropertyChangedEventArgs args, string name) => args.PropertyName == name;
	}

	public static class ObjectExtension
	{
		public static T CastTo<T>(this object value) => (T)value;

		public static T CastSafeTo<T>(this object value) where T : class => value as T;
	}

	public static class EnumerableExtension
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
				action(item);
		}
	}

	public static class ObservableCollectionExtension
	{
		/// <summary>
		/// A collection whose CollectionChanged is raised through the GlobalDispatcher, so it may be
		/// filled from a worker task.
		/// </summary>
		public static ObservableCollection<T> Create<T>() => new DispatchedCollection<T>();

		public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> items)
		{
			foreach (T item in new List<T>(items))
				target.Add(item);
		}

		/// <summary>
		/// Takes the source's items and follows its later adds, removes, replaces and resets.
		/// </summary>
		public static void SyncWith<T>(this IList<T> target, ObservableCollection<T> source)
		{
			target.Clear();
			target.AddRange(source);
			source.CollectionChanged += (sender, args) =>
			{
				switch (args.Action)
				{
					case NotifyCollectionChangedAction.Add:
						for (int i = 0; i < args.NewItems.Count; i++)
							target.Insert(args.NewStartingIndex + i, (T)args.NewItems[i]);
						break;
					case NotifyCollectionChangedAction.Remove:
						foreach (object item in args.OldItems)
							target.RemoveAt(args.OldStartingIndex);
						break;
					case NotifyCollectionChangedAction.Replace:
						for (int i = 0; i < args.NewItems.Count; i++)
							target[args.NewStartingIndex + i] = (T)args.NewItems[i];
						break;
					default:
						target.Clear();
						target.AddRange(source);
						break;
				}
			};
		}

		class DispatchedCollection<T> : ObservableCollection<T>
		{
			protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
			{
				GlobalDispatcher.InvokeIfRequired(() => base.OnCollectionChanged(e));
			}
		}
	}
}
