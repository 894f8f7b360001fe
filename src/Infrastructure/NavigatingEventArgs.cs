/*
 * Hands navigation handlers the content given to the constructor, exposed read-only as NewContent.
 */
using System;

namespace SelriVan.Infrastructure
{
	public class NavigatingEventArgs : EventArgs
	{
		private readonly INavigationContent content;

		public INavigationContent NewContent
		{
			get { return content; }
		}

		public NavigatingEventArgs(INavigationContent content)
		{
			this.content = content;
		}
	}
}
