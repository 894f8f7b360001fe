/*
 * Holds the state the patient editor binds to: the patient under edit, species choices, client and
 * patient search results, and whether the client can change.
 */
using SelriVan.Infrastructure;
using SelriVan.Model;
using System.Collections.ObjectModel;

namespace SelriVan.Features.EditCliente
{

	public class Model
	{
		
		public Paciente Paciente { get; set; }


		public ObservableCollection<Especie> Especies { get; set; }

		
		public ObservableCollection<Cliente> ListaClientes { get; set; }
		public ObservableCollection<Paciente> ListaPacientes { get; set; }

        public Observable<bool> CanChangeCliente { get; set; }

		public Model()
		{
		}
	}

}
