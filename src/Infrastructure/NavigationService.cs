using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Keeps the stack of shown presenters: the top one's view is the Content. The view of a presenter popped off the stack is
	/// closed, which disposes the presenter.
	/// </summary>
	public class NavigationService : INotifyPropertyChanged
	{
		private readonly Stack<IPresenter> presenters = new Stack<IPresenter>();

		public event EventHandler<NavigatingEventArgs> Navigating = delegate { };
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public object Content
		{
			get { return presenters.Count == 0 ? null : presenters.Peek().View; }
		}

		public string Title
		{
			get { return Content is INavigationContent ? ((INavigationContent) Content).Title : null; }
		}

		/// <summary>
		/// Shows the presenter's view on top of the current one, unless the current presenter refuses to be left.
		/// </summary>
		public void Navigate(IPresenter presenter)
		{
			if (presenters.Count > 0 && !presenters.Peek().PreNavigateOut())
			{
				Close(presenter);
				return;
			}
			presenters.Push(presenter);
			Changed();
		}

		/// <summary>
		/// Leaves the current presenter and shows the one below it.
		/// </summary>
		public void GoBack()
		{
			if (presenters.Count == 0 || !presenters.Peek().PreNavigateOut())
				return;
			Close(presenters.Pop());
			Changed();
		}

		/// <summary>
		/// Leaves and disposes every presenter on the stack; false if the current one refuses to be left.
		/// </summary>
		public bool Clear()
		{
			if (presenters.Count > 0 && !presenters.Peek().PreNavigateOut())
				return false;
			while (presenters.Count > 0)
				Close(presenters.Pop());
			Changed();
			return true;
		}

		/// <summary>
		/// Shows the presenter's view in a modal window over the main one; the view is closed when the window closes.
		/// </summary>
		public void ShowDialog(IPresenter presenter)
		{
			Window window = new Window
			                	{
			                		Content = presenter.View,
			                		Title = presenter.View is INavigationContent ? ((INavigationContent) presenter.View).Title : null,
			                		SizeToContent = SizeToContent.WidthAndHeight,
			                		WindowStartupLocation = WindowStartupLocation.CenterOwner,
			                		Owner = Application.Current.MainWindow
			                	};
			window.ShowDialog();
			window.Content = null;
			Close(presenter);
		}

		/// <summary>
		/// Closes the modal window that shows the given view.
		/// </summary>
		public void CloseDialog(DependencyObject view)
		{
			Window window = Window.GetWindow(view);
			if (window != null)
				window.Close();
		}

		private void Changed()
		{
			Navigating(this, new NavigatingEventArgs(Content as INavigationContent));
			PropertyChanged(this, new PropertyChangedEventArgs("Content"));
			PropertyChanged(this, new PropertyChangedEventArgs("Title"));
		}

		private static void Close(IPresenter presenter)
		{
			if (presenter.View is INavigationContent)
				((INavigationContent) presenter.View).Close();
		}
	}
}
