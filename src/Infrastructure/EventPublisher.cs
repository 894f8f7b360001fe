/*
 * Static publish-subscribe hub keyed by event type. Register wraps each handler so that it runs on
 * the registering thread's dispatcher, and drops it when its presenter raises Disposed. Publish
 * calls the matching handlers synchronously, outside the lock, and skips the publishing presenter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SelriVan.Infrastructure
{
	public class EventPublisher
	{
		private static readonly IDictionary<Type, List<Action<object>>> Subscribers =
			new Dictionary<Type, List<Action<object>>>();

		// The presenter behind each stored wrapper, whose own target is a closure.
		private static readonly IDictionary<Action<object>, object> Targets =
			new Dictionary<Action<object>, object>();

		public static void Publish<T>(T eventToPublish, IPresenter publishedBy = null)
		{
			List<Action<object>> actions;

			lock (Subscribers)
			{
				// Publishing a type that nobody registered for does nothing.
				if (!Subscribers.TryGetValue(typeof (T), out actions))
					return;
				// A presenter never receives an event it published itself. The copy lets handlers
				// register or unregister while it runs.
				actions = actions.FindAll(action => Targets[action] != publishedBy);
			}

			foreach (Action<object> action in actions)
			{
				action(eventToPublish);
			}
		}

		public static void Register<T>(Action<T> action)
		{
			lock (Subscribers)
			{
				List<Action<object>> actions;

				if (!Subscribers.TryGetValue(typeof (T), out actions))
					Subscribers[typeof (T)] = actions = new List<Action<object>>();

				var dispatcher = Dispatcher.CurrentDispatcher;

				var wrapper = new Action<object>(delegate(object o)
				                                 	{
				                                 		// When the publisher is on another thread, Invoke
				                                 		// blocks it until the handler finishes on its own
				                                 		// dispatcher.
				                                 		if (dispatcher != Dispatcher.CurrentDispatcher)
				                                 			dispatcher.Invoke(new Action(delegate { action((T) o); }));
				                                 		else
				                                 			action((T) o);
				                                 	});

				((IPresenter) action.Target).Disposed += delegate { Unregister<T>(wrapper); };

				actions.Add(wrapper);
				Targets[wrapper] = action.Target;
			}
		}

		private static void Unregister<T>(Action<object> action)
		{
			lock (Subscribers)
			{
				List<Action<object>> actions;

				if (!Subscribers.TryGetValue(typeof (T), out actions))
					return;

				actions.Remove(action);
				Targets.Remove(action);
			}
		}
	}
}
