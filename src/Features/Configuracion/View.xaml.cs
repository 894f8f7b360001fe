/*
 * Code-behind for the settings screen, which only loads its XAML and supplies its title.
 */
using System.Windows;
using System.Windows.Controls;
using SelriVan.Infrastructure;
using SelriVan.Properties;

namespace SelriVan.Features.Configuracion {
	/// <summary>
	/// Logica de interacción para View.xaml
	/// </summary>
	public partial class View : BaseView {
		public View() {
			InitializeComponent();
		}

		public override string Title {
			// Looked up in resources on every get rather than stored in a field.
			get { return Properties.Resources.Settings_Title; }
		}
	}
}
