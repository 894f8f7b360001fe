/*
 * Holds two bindable Report lists: the presenter fills Cabeceras with reports whose IsMaster is
 * true and Informes with all the others.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SelriVan.Model;

namespace SelriVan.Features.Configuracion.Informes
{
    public class Model
    {
        public ObservableCollection<Report> Cabeceras { get; set; }
        public ObservableCollection<Report> Informes { get; set; }
    }
}
