/*
 * Adapts an Action and an optional Fact to WPF's ICommand. CanExecute reads the Fact's Value, a
 * missing Fact means the command is always enabled, and the parameter is ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelriVan.Infrastructure
{
	public class DelegatingCommand : ICommand
	{
		private readonly Action action;
		private readonly Fact canExecute;

		public event EventHandler CanExecuteChanged = delegate { };

		public DelegatingCommand(Action action, Fact canExecute)
		{
			this.action = action;
			this.canExecute = canExecute;

			// Captured here so that CanExecuteChanged is raised on the creating thread's
			// dispatcher, whichever thread changes the Fact.
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

			if (canExecute != null)
				this.canExecute.PropertyChanged += delegate
				                                   	{
				                                   		dispatcher.Invoke(CanExecuteChanged, this, EventArgs.Empty);
				                                   	};
		}

		public void Execute(object parameter)
		{
			action();
		}

		public bool CanExecute(object parameter)
		{
			if (canExecute == null)
				return true;

			return canExecute.Value;
		}
	}
}
