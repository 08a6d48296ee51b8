// Stand-in for the maker's application framework QUAREFEN.Core (not available): the dependency
// resolver that builds the view models, areas and modules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUAREFEN.Core.Client;

namespace QUAREFEN.Core.Dependency
{
	public interface IDependencyResolver
	{
		IBinding<T> Bind<T>();

		T Get<T>();
	}

	public interface IBinding<T>
	{
		void To<TImpl>() where TImpl : T;
	}

	/// <summary>
	/// Each Get builds a new instance of the last binding, except for the single instances the
	/// framework registers itself. An unbound concrete class is built through its constructor with
	/// every parameter resolved; an IEnumerable&lt;T&gt; or IList&lt;T&gt; parameter gets one
	/// instance of each binding of T.
	/// </summary>
	public class DependencyResolver : IDependencyResolver
	{
		readonly Dictionary<Type, List<Func<object>>> bindings = new Dictionary<Type, List<Func<object>>>();

		public DependencyResolver()
		{
			BindInstance<IDependencyResolver>(this);
		}

		public IBinding<T> Bind<T>() => new Binding<T>(this);

		public T Get<T>() => (T)Get(typeof(T));

		internal void BindInstance<T>(T instance)
		{
			Add(typeof(T), () => instance);
		}

		void Add(Type type, Func<object> create)
		{
			if (!bindings.TryGetValue(type, out var list))
				bindings[type] = list = new List<Func<object>>();
			list.Add(create);
		}

		internal object Get(Type type)
		{
			if (bindings.TryGetValue(type, out var list))
				return list.Last()();
			if (type.IsGenericType)
			{
				Type definition = type.GetGenericTypeDefinition();
				if (definition == typeof(IEnumerable<>) || definition == typeof(IList<>))
					return GetAll(type.GetGenericArguments()[0]);
			}
			if (type.IsAbstract || type.IsInterface)
				throw new InvalidOperationException($"No binding for {type.FullName}.");
			return Create(type);
		}

		object GetAll(Type itemType)
		{
			var all = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			if (bindings.TryGetValue(itemType, out var list))
				list.ForEach(create => all.Add(create()));
			return all;
		}

		object Create(Type type)
		{
			ConstructorInfo constructor = type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).First();
			object[] arguments = constructor.GetParameters().Select(x => Get(x.ParameterType)).ToArray();
			try
			{
				return constructor.Invoke(arguments);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		class Binding<T> : IBinding<T>
		{
			readonly DependencyResolver resolver;

			public Binding(DependencyResolver resolver)
			{
				this.resolver = resolver;
			}

			public void To<TImpl>() where TImpl : T
			{
				resolver.Add(typeof(T), () => resolver.Create(typeof(TImpl)));
			}
		}
	}

	public static class DependencyExtension
	{
		/// <summary>
		/// Gives the window builder the resolver through which the window's view models, areas and
		/// modules are built.
		/// </summary>
		public static WindowBuilder<TWindow, TViewModel> WithDependencyInjection<TWindow, TViewModel>(this WindowBuilder<TWindow, TViewModel> builder)
			where TWindow : System.Windows.Window, IWindow, new()
		{
			builder.DependencyResolver = new DependencyResolver();
			return builder;
		}
	}
}
