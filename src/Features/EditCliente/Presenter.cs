/*
 * Drives a dialog that edits one patient and the client it belongs to. Initialize loads the
 * patient by id, or builds a blank one, and creates a fresh Model that every other handler reads,
 * so it must run first. Typing a surname searches clients, and picking one locks the client and
 * lists that client's patients by name prefix. Picking a patient replaces the one under edit and
 * refreshes the form fields. OnGuardar saves the patient through the shared Session, announces it
 * with PacienteSelectedChanged and closes the dialog, while an EspecieUpdated event at any time
 * reloads the species list.
 */
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NHibernate.Criterion;
using SelriVan.Events;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SelriVan.Features.EditCliente
{



	public class Presenter : AbstractPresenter<Model, View>
	{
		#region Attributes

        private readonly IPacientesRepository _reposPacientes;
        /// <summary>
        /// Set when a patient is picked from the list, so the next OnNombrePacienteTextChanged call
        /// skips its search and clears the flag again.
        /// </summary>
        private bool listaPacientesSelectedItem;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public Presenter() : base()
		{
            _reposPacientes = ResolveType.Of<IPacientesRepository>();
            // Each published EspecieUpdated makes BindEspecies re-query the species list.
            EventPublisher.Register<EspecieUpdated>(BindEspecies);
		}
		#endregion Constructors

		#region Events
		#endregion Events

		#region Methods

		public void BasicInitialization()
		{
           
		}

		/// <summary>
		/// The view calls this function when it needs to 
		/// initialize itself
		/// </summary>
		public void Initialize(long pacienteId)
		{
            Paciente paciente;
            using (var tx = Session.BeginTransaction())
            {
                paciente = Session.Get<Paciente>(pacienteId);
                tx.Commit();
            };

            // An id with no stored row gives a blank patient of the "not specified" species, so
            // saving creates a new one. The species is this session's instance, the one the
            // species list holds.
            if (paciente == null)
            {
                using (var reposEspecies = ResolveType.Of<IEspeciesRepository>())
                {
                    paciente = new Paciente() { Especie = Session.Get<Especie>(reposEspecies.GetUnknownEspecie(Session).EspecieId) };
                }
            }
			
			// Initialize replaces the whole Model, so the client starts unlocked and both search
			// lists start empty.
			Model = new Model {
                Paciente = paciente,
                CanChangeCliente =  new Observable<bool>(true),
                ListaClientes = new ObservableCollection<Cliente>(),
                ListaPacientes = new ObservableCollection<Paciente>(),
				Especies = new ObservableCollection<Especie>()
			};
            // Fills the species combo for the newly loaded patient.
            BindEspecies(null);
		}


        /// <summary>
        /// Searches clients whose Apellidos starts with the typed text (typing "Gar" gives LIKE
        /// 'Gar%' and matches "García"), at most 50, and shows that list in place of the patient
        /// list.
        /// </summary>
        public void OnClienteApellidosTextChanged()
        {
            // Only when no client is attached yet does the patient get a new unsaved Cliente built
            // from the typed surname and name; later calls leave it as is, and after
            // OnChangeCliente this branch no longer runs.
            if (Model.Paciente.Cliente == null)
            {
                Cliente c = new Cliente();
                c.Apellidos = View.ClienteApellidos.Text;
                c.Nombre = View.ClienteNombre.Text;
                Model.Paciente.Cliente = c;
            }
            using (var tx = StatelessSession.BeginTransaction())
            {
                IList<Cliente> clientes = StatelessSession.CreateCriteria<Cliente>()
                    .Add(Restrictions.Like("Apellidos", View.ClienteApellidos.Text + "%"))
                    .SetMaxResults(50)
                    .List<Cliente>();
                tx.Commit();
                // The collection is cleared and refilled rather than replaced, so whatever is
                // bound to ListaClientes keeps seeing the same instance.
                Model.ListaClientes.Clear();
                foreach (Cliente c in clientes)
                {
                    Model.ListaClientes.Add(c);
                }
            }
            View.ListaClientes.Visibility = Visibility.Visible;
            View.ListaPacientes.Visibility = Visibility.Collapsed;
        }

        public void OnListaClientesSelected(object selectedItem)
        {
           Cliente c =  null;
           using (var tx = Session.BeginTransaction())
           {
               // The list items came from the stateless session, which does not track them, so the
               // client is reloaded by id in the main Session that later saves the patient.
               c = Session.Get<Cliente>((selectedItem as Cliente).ClienteId);
                tx.Commit();
           };
           Model.Paciente.Cliente = c;
           
           // Locks the client choice; OnChangeCliente is what unlocks it.
           Model.CanChangeCliente.Value = false;
            // Runs the patient search at once with the current name text, so the chosen client's
            // patients appear without further typing.
            OnNombrePacienteTextChanged();
        }


		public void OnNombrePacienteTextChanged()
		{
            // Consumes the flag set by OnListaPacientesSelected: the first call after a patient is
            // picked returns without searching or switching lists.
            if (listaPacientesSelectedItem)
            {
                listaPacientesSelectedItem = false;
                return;
            }
            // Without a client there is no search, but the patient list is still shown with
            // whatever it held before.
            if (Model.Paciente.Cliente != null)
            {
                using (var tx = Session.BeginTransaction())
                {
                    // Prefix match on Nombre limited to the current client's id, at most 50;
                    // loading through Session means a picked patient is already attached to the
                    // Session that OnGuardar saves with.
                    IList<Paciente> pacientes = Session.QueryOver<Paciente>()
                        .Where(Restrictions.Like("Nombre", View.NombrePaciente.Text + "%"))
                        .And(Restrictions.Eq("Cliente.ClienteId", this.Model.Paciente.Cliente.ClienteId))
                        .Take(50)
                        .List<Paciente>();
                    tx.Commit();
                    Model.ListaPacientes.Clear();
                    foreach (Paciente p in pacientes)
                    {
                        Model.ListaPacientes.Add(p);
                    }
                }
            }
            View.ListaClientes.Visibility = Visibility.Collapsed;
            View.ListaPacientes.Visibility = Visibility.Visible;
		}


        public void OnListaPacientesSelected(object selectedItem)
        {
            listaPacientesSelectedItem = true;
            Paciente selected = selectedItem as Paciente;
            var pacientes = Model.ListaPacientes;
            Model.Paciente = selected;
            // Picking an existing patient also locks its client.
            Model.CanChangeCliente.Value = false;
            Model.ListaPacientes = pacientes;
            Model.ListaClientes.Clear();
            // Pull the new patient's fields into the controls.
            View.NombrePaciente.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            View.EspeciesCombo.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
            View.Chip.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            View.datePicker1.GetBindingExpression(DatePicker.SelectedDateProperty).UpdateTarget();
            View.Peso.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// The combo's SelectedValue binding is detached while the species items are emptied and
        /// refilled, so selection changes during the refill don't travel through the binding;
        /// reattaching the same Binding object makes it read the model value again.
        /// </summary>
        private void BindEspecies(EspecieUpdated especieUpdated)
		{
			//Unbind the SelectedValue property
			Binding binding = BindingOperations.GetBinding(View.EspeciesCombo, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(View.EspeciesCombo, Selector.SelectedValueProperty);

			Model.Especies.Clear();
			// Loaded through Session, so each species is the same instance that Session.Get gives
			// for the patient's Especie.
			IList<Especie> fetchedList = Session.QueryOver<Especie>().List<Especie>();
			foreach (Especie e in fetchedList)
			{
				Model.Especies.Add(e);
			}

			//Rebind SelectedValue
			BindingOperations.SetBinding(View.EspeciesCombo, Selector.SelectedValueProperty, binding);
		}
		
        /// <summary>
        /// Gives the patient a blank new Cliente and unlocks the client fields; since Cliente is no
        /// longer null, surname typing afterwards searches without building another one.
        /// </summary>
        public void OnChangeCliente()
        {
            Model.Paciente.Cliente = new Cliente();
            Model.CanChangeCliente.Value = true;
        }

		/// <summary>
		/// Saves and commits the patient, publishes it to other listeners, then closes the dialog
		/// through OnCancelar.
		/// </summary>
		public void OnGuardar()
		{
			using (var tx = Session.BeginTransaction())
			{
				Session.Save(Model.Paciente);
				tx.Commit();
			}

            EventPublisher.Publish(new PacienteSelectedChanged { PacienteSelected = Model.Paciente}, this);

			OnCancelar();
		}

		public void OnCancelar()
		{
			NavigationService.CloseDialog(View);
		}
		
		
		public void OnEditEspecie()
		{
			// The dialog is closed before the species configuration screen is shown.
			NavigationService.CloseDialog(View);
			Presenters.Show(NavigationService, "Configuracion.Especies");
		}

		#endregion
	}
}
