/*
 * Holds the profile data for binding: the selected Perfil, the list of profiles and two observable
 * lists of Tecnica.
 */
using System.Collections.ObjectModel;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.Perfiles
{
    public class Model
    {
        public Perfil SelectedPerfil { get; set; }
        public ObservableCollection<Perfil> Perfiles { get; set; }
        public ObservableCollection<Tecnica> PerfilTecnicas { get; set; }
        public ObservableCollection<Tecnica> TecnicasDisponibles { get; set; }
    }
}
