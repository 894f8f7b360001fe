using System;
using System.Windows.Controls;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// Base of every screen: a UserControl the NavigationService shows, with the Title written in the header.
	/// </summary>
	public class BaseView : UserControl, INavigationContent
	{
		public event EventHandler<EventArgs> Closed = delegate { };

		public virtual string Title
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Called when the screen leaves for good; its presenter disposes itself on Closed.
		/// </summary>
		public void Close()
		{
			Closed(this, EventArgs.Empty);
		}
	}
}
