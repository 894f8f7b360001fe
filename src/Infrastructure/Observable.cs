using System.ComponentModel;

namespace SelriVan.Infrastructure
{
	/// <summary>
	/// A value that raises PropertyChanged("Value") when it changes; bind to its Value.
	/// </summary>
	public class Observable<T> : INotifyPropertyChanged
	{
		private T value;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public Observable()
		{
		}

		public Observable(T value)
		{
			this.value = value;
		}

		public T Value
		{
			get { return value; }
			set
			{
				this.value = value;
				PropertyChanged(this, new PropertyChangedEventArgs("Value"));
			}
		}

		public static implicit operator T(Observable<T> observable)
		{
			return observable.Value;
		}
	}
}
