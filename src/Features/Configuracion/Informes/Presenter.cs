/*
 * Manages stored reports, keeping header reports (IsMaster true) and ordinary reports in two
 * separate lists. Load reads every Report row and splits them between the two lists. Selection
 * handlers set two Observable flags, and the Fact properties built on those flags enable the
 * view's commands. Add, copy, delete and design each write through the NHibernate session in their
 * own transactions. After a change, SetDefault marks exactly one item of the affected list as
 * default and refreshes that list control. PreNavigateOut saves both lists before leaving if the
 * session holds pending changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using PerpetuumSoft.Reporting.Components;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Infrastructure;
using SelriVan.Model;
using NHibernate;
using System.Windows.Forms;
using NHibernate.Linq;
using SelriVan.Model.Services;

namespace SelriVan.Features.Configuracion.Informes
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        /// <summary>
        /// Set from the Informes selection; it is the single flag behind both CanDeleteInforme and
        /// CanDefaultInforme.
        /// </summary>
        public Observable<bool> AllowDeletingReport { get; set; }
        /// <summary>
        /// Set from the Cabeceras selection; it gates the delete, default, copy and design header
        /// commands together.
        /// </summary>
        public Observable<bool> AllowDeletingHeader { get; set; }

        /// <summary>
        /// Each read builds a new Fact from the observable and a lambda that reads it back.
        /// </summary>
        public Fact CanDeleteInforme
        {
            get
            {
               return new Fact(AllowDeletingReport, ()=>AllowDeletingReport);
            }
        }

		public Fact CanDeleteCabecera
		{
			get
			{
				return new Fact(AllowDeletingHeader, () => AllowDeletingHeader);
			}
		}

		/// <summary>
		/// Shares the header flag, so default, copy and design become available as soon as any
		/// header is selected.
		/// </summary>
		public Fact CanDefaultCabecera
		{
			get
			{
				return new Fact(AllowDeletingHeader, () => AllowDeletingHeader);
			}
		}
	

		public Fact CanCopyCabecera
		{
			get
			{
				return new Fact(AllowDeletingHeader, () => AllowDeletingHeader);
			}
		}


		public Fact CanDesignCabecera
		{
			get
			{
				return new Fact(AllowDeletingHeader, () => AllowDeletingHeader);
			}
		}


		public Fact CanDefaultInforme
		{
			get
			{
				return new Fact(AllowDeletingReport, () => AllowDeletingReport);
			}
		}


		#region Constructors

		/// <summary>
		/// The lists are created empty here so that Load and SaveReport can append to them. Both
		/// flags start false, so no command is enabled until something is selected.
		/// </summary>
		public Presenter()
        {
            Model = new Model
                        {
                            Cabeceras = new ObservableCollection<Report>(), 
                            Informes = new ObservableCollection<Report>()
                        };
            AllowDeletingReport = new Observable<bool>(false);
            AllowDeletingHeader = new Observable<bool>(false);
        }

        #endregion

        #region Methods Overrides

        public void BasicInitialization()
        {
            Load();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads all reports in one transaction and then partitions them by IsMaster. Because items
        /// are appended to the existing collections, a second call would list every report twice.
        /// </summary>
        private void Load()
        {
            IList<Report> informes;
            using (var tx = Session.BeginTransaction())
            {
                informes = Session.CreateCriteria<Report>().List<Report>();
                tx.Commit();
            }


            foreach (var informe in informes)
            {
                if (informe.IsMaster)
                {
                    Model.Cabeceras.Add(informe);
                }
                else
                {
                    Model.Informes.Add(informe);
                }
            }
        }
        #endregion

        #region Events Triggered

        public void OnInformesSelected(object item)
        {
            // Any selection, of one item or several, enables the report commands.
            AllowDeletingReport.Value = View.Informes.SelectedItems.Count > 0;
        }

        public void OnCabecerasSelected(object item)
        {
            AllowDeletingHeader.Value = View.Cabeceras.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The dialog returns an empty string on cancel, which stops the method here before any
        /// file is read.
        /// </summary>
        public void Add()
        {
            string fileName = GetFileName();

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            var newReport = ReportsService.GetReportFromFile(fileName);

            SaveReport(newReport);
        }

        /// <summary>
        /// Saves and commits first, then adds the report to the list that matches its IsMaster.
        /// SetDefault then makes it the default of that list, so every added or copied report
        /// becomes the default. Exceptions are logged rather than rethrown, so callers get no
        /// failure signal.
        /// </summary>
        private void SaveReport(Report newReport)
        {
            using (ITransaction tx = Session.BeginTransaction())
            {
                try
                {
                    Session.Save(newReport);
                    tx.Commit();
                    if (newReport.IsMaster)
                    {
                        Model.Cabeceras.Add(newReport);
                    }
                    else
                    {
                        Model.Informes.Add(newReport);
                    }

                    SetDefault(newReport);
                }
                catch (Exception ex)
                {
                    // A failure after the commit (in SetDefault) has nothing left to roll back.
                    if (!tx.WasCommitted)
                    {
                        tx.Rollback();
                    }
                    LoggingService.Error("Informes.OnAdd Exception" + ex.Message + Environment.NewLine + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                }
            }
        }

        /// <summary>
        /// Refuses to act when the list holds fewer than two items, so each list always keeps at
        /// least one report. The item is removed from memory and the first remaining item becomes
        /// the default, whether or not the deleted one was the default. The database row is deleted
        /// last. For example, deleting B from headers [A, B, C] leaves [A, C] with A as the
        /// default.
        /// </summary>
        public void Delete(Report selectedReport)
        {
            if (selectedReport.IsMaster)
            {
                if (Model.Cabeceras.Count < 2)
                {
                    return;
                }
                Model.Cabeceras.Remove(selectedReport);
                SetDefault(Model.Cabeceras[0]);
                AllowDeletingHeader.Value = false;
            }
            else
            {
                if (Model.Informes.Count < 2)
                {
                    return;
                }
                Model.Informes.Remove(selectedReport);
                SetDefault(Model.Informes[0]);
                AllowDeletingReport.Value = false;
            }

            // This delete runs after SetDefault has already saved the remaining items in its own
            // transaction.
            using (var tx = Session.BeginTransaction())
            {
                Session.Delete(selectedReport);
                tx.Commit();
            }
        }

        /// <summary>
        /// Both add handlers call the same Add. Whether the new report lands among headers or
        /// reports depends on the IsMaster value of the loaded file, not on which button was used.
        /// </summary>
        public void OnAddInforme()
        {
            Add();
        }


        public void OnDeleteInforme()
        {
            var selectedReport =  View.Informes.SelectedItem as Report;
            Delete(selectedReport);
        }

        public void OnAddCabecera()
        {
            Add();
        }


        public void OnDeleteCabecera()
        {
            var selectedReport = View.Cabeceras.SelectedItem as Report;
            Delete(selectedReport);
        }


	    /// <summary>
	    /// Passes the stored template to InlineReportSlot and opens its designer. The edited stream
	    /// is then read back and saved. The wait cursor is restored in finally even if the designer
	    /// or the save fails, and failures are only logged.
	    /// </summary>
	    public void OnDesignCabecera()
	    {
			var selectedReport = View.Cabeceras.SelectedItem as Report;
			try
			{
				View.Cursor = System.Windows.Input.Cursors.Wait;
				using (var slot = new InlineReportSlot())
				{
					slot.DocumentStream = selectedReport.ReportData;
					slot.DesignTemplate();
					selectedReport.ReportData = slot.DocumentStream;

					using (var tx = Session.BeginTransaction())
					{
						Session.Save(selectedReport);
						tx.Commit();
					}
				}
			}
			catch (Exception exception)
			{
				LoggingService.Error("Error al diseñar la plantilla", exception);
			}
			finally
			{
				View.Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		/// <summary>
		/// Builds a new header that takes the selected header's ReportData and prefixes its name
		/// with "Copia de ". It is saved through SaveReport, so the copy becomes the default
		/// header.
		/// </summary>
		public void OnCopyCabecera()
		{
			var selectedReport = View.Cabeceras.SelectedItem as Report;
			var newReport = new Report
						{
							IsMaster = true,
							Nombre = "Copia de " + selectedReport.Nombre,
							ReportData = selectedReport.ReportData
						};

			SaveReport(newReport);
		}

		public void OnDefaultCabecera()
		{
			var selectedReport = View.Cabeceras.SelectedItem as Report;
			SetDefault(selectedReport);

		}


		public void OnDefaultInforme()
		{
			var selectedReport = View.Informes.SelectedItem as Report;
			SetDefault(selectedReport);
		}

		/// <summary>
		/// Picks the list by report.IsMaster and sets IsDefault to true only on the item whose
		/// ReportId matches. Every item is saved in one transaction, and the list control is then
		/// refreshed so the changed flags show. For example, for Informes with ids 3, 5 and 8,
		/// SetDefault on 5 leaves only 5 true. If the report is not in the list, every item ends up
		/// false.
		/// </summary>
		private void SetDefault(Report report)
		{
			if (report.IsMaster)
			{
				using (var tx = Session.BeginTransaction())
				{
					foreach (var item in Model.Cabeceras)
					{
						item.IsDefault = item.ReportId == report.ReportId;
						Session.Save(item);
					}
					tx.Commit();
				}
				View.Cabeceras.Items.Refresh();
			}
			else
			{
				using (var tx = Session.BeginTransaction())
				{
					foreach (var item in Model.Informes)
					{
						item.IsDefault = item.ReportId == report.ReportId;
						Session.Save(item);
					}
					tx.Commit();
				}

				View.Informes.Items.Refresh();
			}
		}
	
		#endregion

        /// <summary>
        /// Saves every report in both lists only when the session has pending changes, such as
        /// edited names. It always returns true, so navigation is never blocked.
        /// </summary>
        public override bool PreNavigateOut()
        {
            if (Session.IsDirty())
            {
                using (var tx = Session.BeginTransaction())
                {
                    foreach (var item in Model.Cabeceras)
                    {
                        Session.Save(item);
                    }
                    foreach (var item in Model.Informes)
                    {
                        Session.Save(item);
                    }
                    tx.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled; Add treats that as "do nothing".
        /// The filter limits the dialog to .prt files.
        /// </summary>
        private string GetFileName()
        {
            string fileName = string.Empty;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.RestoreDirectory = true;
                dialog.DefaultExt = ".prt";
                dialog.Filter = "SelriVan informes (.prt)|*.prt";
                if ((DialogResult.OK == dialog.ShowDialog()))
                {
                    fileName = dialog.FileName;
                }
            }
            return fileName;
        }
    }
}
