using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Creates a screen's presenter by name (SelriVan.Features.&lt;name&gt;.Presenter) and joins its view to it by name:
	/// a button X runs OnX (enabled by the Fact CanX), a list X calls OnXSelected(item) when its selection changes and
	/// OnXChoosen(item) on double-click, and an element X calls OnX&lt;Event&gt;() (or OnX&lt;Event&gt;(args)) on that
	/// routed event. Then the Initialize* method whose parameters fit the arguments and BasicInitialization are called.
	/// </summary>
	public static class Presenters
	{
		public static void Show(NavigationService navigationService, string name, params object[] args)
		{
			Create(navigationService, name, args).Show();
		}

		public static T ShowDialog<T>(NavigationService navigationService, string name, params object[] args)
		{
			IPresenter presenter = Create(navigationService, name, args);
			presenter.ShowDialog();
			return (T) presenter.Result;
		}

		public static IPresenter Create(NavigationService navigationService, string name, params object[] args)
		{
			Type type = typeof (Presenters).Assembly.GetType("SelriVan.Features." + name + ".Presenter", true);
			var presenter = (IPresenter) Activator.CreateInstance(type);
			presenter.SetSessionFactory(BootStrapper.SessionFactory);
			presenter.NavigationService = navigationService;

			foreach (MethodInfo method in type.GetMethods().Where(m => m.Name.StartsWith("On")))
				Join(presenter, method);

			if (args.Length > 0)
			{
				MethodBase[] initializers = type.GetMethods().Where(m => m.Name.StartsWith("Initialize")).ToArray<MethodBase>();
				object state;
				Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance, initializers, ref args, null, null, null, out state)
					.Invoke(presenter, BindingFlags.DoNotWrapExceptions, null, args, null);
			}

			MethodInfo basicInitialization = type.GetMethod("BasicInitialization", Type.EmptyTypes);
			if (basicInitialization != null)
				basicInitialization.Invoke(presenter, BindingFlags.DoNotWrapExceptions, null, null, null);

			return presenter;
		}

		private static void Join(IPresenter presenter, MethodInfo method)
		{
			string name = method.Name.Substring(2);
			ParameterInfo[] parameters = method.GetParameters();

			var button = Find(presenter, name) as ButtonBase;
			if (button != null && parameters.Length == 0)
			{
				PropertyInfo can = method.DeclaringType.GetProperty("Can" + name);
				button.Command = new DelegatingCommand((Action) Delegate.CreateDelegate(typeof (Action), presenter, method),
				                                       can == null ? null : (Fact) can.GetValue(presenter, null));
				return;
			}

			if (parameters.Length == 1 && name.EndsWith("Selected"))
			{
				var selector = Find(presenter, name.Substring(0, name.Length - "Selected".Length)) as Selector;
				if (selector != null)
				{
					selector.SelectionChanged += (sender, e) => Call(presenter, method, selector.SelectedItem);
					return;
				}
			}

			if (parameters.Length == 1 && name.EndsWith("Choosen"))
			{
				var selector = Find(presenter, name.Substring(0, name.Length - "Choosen".Length)) as Selector;
				if (selector != null)
				{
					selector.MouseDoubleClick += (sender, e) => Call(presenter, method, selector.SelectedItem);
					return;
				}
			}

			// On<Element><Event>: tried at each capital letter, the longest element name first.
			for (int i = name.Length - 1; i > 0; i--)
			{
				if (!char.IsUpper(name[i]))
					continue;
				var element = Find(presenter, name.Substring(0, i)) as UIElement;
				if (element == null)
					continue;
				RoutedEvent routedEvent = null;
				for (Type owner = element.GetType(); owner != null && routedEvent == null; owner = owner.BaseType)
					routedEvent = (EventManager.GetRoutedEventsForOwner(owner) ?? new RoutedEvent[0]).FirstOrDefault(r => r.Name == name.Substring(i));
				if (routedEvent == null)
					continue;
				element.AddHandler(routedEvent, new RoutedEventHandler((sender, e) =>
				                                                       method.Invoke(presenter, BindingFlags.DoNotWrapExceptions, null,
				                                                                     parameters.Length == 0 ? null : new object[] {e}, null)));
				return;
			}
		}

		/// <summary>
		/// A null item (nothing selected) is passed on only to a handler whose parameter defaults to null;
		/// one of another type is not passed on.
		/// </summary>
		private static void Call(IPresenter presenter, MethodInfo method, object item)
		{
			ParameterInfo parameter = method.GetParameters()[0];
			if (parameter.ParameterType.IsInstanceOfType(item) || (item == null && parameter.HasDefaultValue))
				method.Invoke(presenter, BindingFlags.DoNotWrapExceptions, null, new[] {item}, null);
		}

		private static DependencyObject Find(IPresenter presenter, string name)
		{
			return LogicalTreeHelper.FindLogicalNode(presenter.View, name);
		}
	}
}
