using System.Windows;
using System.Windows.Controls;
using SelriVan.Infrastructure;
using SelriVan.Logic;
using SelriVan.Domain;
using SelriVan.Domain.Instrumentos;
using SelriVan.Domain.Instrumentos.EA4i;
using SelriVan.Domain.Instrumentos.EV3220;
using SelriVan.Domain.Instrumentos.EV4500;
using SelriVan.Domain.Instrumentos.HK288;
using SelriVan.Domain.Instrumentos.SelriVanScan;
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
		/// or handlers here, so none of the imported instrument namespaces are used in this class.
		/// </summary>
		public View() {
			InitializeComponent();
		}

		/// <summary>
		/// Caption comes from the localized resources, so it follows the UI culture.
		/// </summary>
		public override string Title {
			get { return Resources.Instruments_Title; }
		}
	}
}
