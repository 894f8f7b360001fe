using System;
using System.ComponentModel;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// A boolean worked out by a rule, raising PropertyChanged("Value") each time the source it rests on changes.
	/// </summary>
	public class Fact : INotifyPropertyChanged
	{
		private readonly Func<bool> rule;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public Fact(INotifyPropertyChanged source, Func<bool> rule)
		{
			this.rule = rule;
			source.PropertyChanged += delegate { PropertyChanged(this, new PropertyChangedEventArgs("Value")); };
		}

		public bool Value
		{
			get { return rule(); }
		}
	}
}
