using System.Windows;
using System.Windows.Controls;
using SelriVan.Infrastructure;
using System.IO.Ports;
using SelriVan.Properties;
using System.Windows.Controls.Primitives;

namespace SelriVan.Features.Configuracion.Instrumentos {
	/// <summary>
	/// Logica de interacción para View.xaml
	/// </summary>
	public partial class View : BaseView {
		/// <summary>
		/// Only loads the XAML; the instrument list, Enable button and config control get no data
		/// or handlers here.
		/// </summary>
		public View() {
			InitializeComponent();
		}

		/// <summary>
		/// Caption comes from the localized resources, so it follows the UI culture.
		/// </summary>
		public override string Title {
			get { return Properties.Resources.Instruments_Title; }
		}
	}
}
