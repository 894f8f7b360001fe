using System;
using System.Windows;
using NHibernate;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Base of every screen's presenter. The view is created with the presenter, setting the Model makes it the view's
	/// DataContext, and the sessions are opened on first use. Presenters declare their own BasicInitialization and
	/// Initialize* methods, which Presenters calls.
	/// </summary>
	public abstract class AbstractPresenter<TModel, TView> : IPresenter, IDisposable
		where TView : FrameworkElement, new()
	{
		private TModel model;
		private ISessionFactory sessionFactory;
		private ISession session;
		private IStatelessSession statelessSession;

		public event Action Disposed = delegate { };

		protected AbstractPresenter()
		{
			View = new TView();
			if (View is INavigationContent)
				((INavigationContent) View).Closed += delegate { Dispose(); };
		}

		protected TView View { get; private set; }

		DependencyObject IPresenter.View
		{
			get { return View; }
		}

		protected TModel Model
		{
			get { return model; }
			set
			{
				model = value;
				View.DataContext = value;
			}
		}

		protected ISession Session
		{
			get { return session ?? (session = sessionFactory.OpenSession()); }
		}

		protected IStatelessSession StatelessSession
		{
			get { return statelessSession ?? (statelessSession = sessionFactory.OpenStatelessSession()); }
		}

		public NavigationService NavigationService { get; set; }

		public object Result { get; protected set; }

		public void SetSessionFactory(ISessionFactory theSessionFactory)
		{
			sessionFactory = theSessionFactory;
		}

		public void Show()
		{
			NavigationService.Navigate(this);
		}

		public void ShowDialog()
		{
			NavigationService.ShowDialog(this);
		}

		public virtual bool PreNavigateOut()
		{
			return true;
		}

		/// <summary>
		/// Closes the sessions and raises Disposed, which unregisters the presenter's event handlers.
		/// </summary>
		public virtual void Dispose()
		{
			if (session != null)
				session.Dispose();
			if (statelessSession != null)
				statelessSession.Dispose();
			Disposed();
		}
	}
}
