/*
 * Code-behind for a results view built around a third-party data grid. It exposes that grid and
 * the cell that has focus, moves focus down a row when Return is pressed, and selects the row
 * under a right-click. It raises EntityValueChanged with the edited item each time an edit is
 * committed. It also blocks mouse-move and key input on sliders and cancels the context menu when
 * the grid has no items.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SelriVan.Infrastructure;
using SelriVan.Properties;
using Xceed.Wpf.DataGrid;
using ContextMenuEventArgs = System.Windows.Controls.ContextMenuEventArgs;

namespace SelriVan.Features.Resultados {
	/// <summary>
	///     Interaction logic for View.xaml
	/// </summary>
	public partial class View {
		#region Events

		/// <summary>
		/// Raised once per committed edit, with the edited item in the event arguments.
		/// </summary>
		public event EventHandler<EntityValueChangedArgs> EntityValueChanged;

		#endregion

		#region Properties

		public DataGridControl Grid {
			get { return gridResultados; }
		} // Grid

		public override string Title {
			get { return Properties.Resources.Results_Title; }
		} // Title

		#endregion

		#region Constructors

		public View() {
			InitializeComponent();
		} // View() 

		#endregion

		#region Event Handling

		/// <summary>
		/// Marks the preview mouse move as handled so it never reaches the slider's own handling,
		/// which keeps mouse moves from changing the slider.
		/// </summary>
		private void Slider_PreviewMouseMove(object sender, MouseEventArgs e) {
			e.Handled = true;
		} // Slider_PreviewMouseMove() 

		/// <summary>
		/// Swallows every key during preview, so keyboard input never changes the slider.
		/// </summary>
		private void Slider_PreviewKeyDown(object sender, KeyEventArgs e) {
			e.Handled = true;
		} // Slider_PreviewKeyDown() 

		#endregion

		private void gridResultados_PreviewKeyDown(object sender, KeyEventArgs e) {
			if(e.Key == Key.Return) {
				// if we hit return move the focus down - otherwise end of result set will be one
				// off the end of  results
                if (ActiveCell != null)
                    ActiveCell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
			} // if
		} // gridResultados_PreviewKeyDown() 

		/// <summary>
		/// Returns null when there is no current column, or when the current item has no Row
		/// container, for example because nothing is selected. Otherwise it returns the cell at the
		/// current column's index in that row.
		/// </summary>
		public Cell ActiveCell {
			get {
				if(gridResultados.CurrentColumn == null) {
					return null;
				} // if

				// no selection
				if (!(gridResultados.GetContainerFromItem(gridResultados.CurrentItem) is Row))
					return null;

                return ((Row)gridResultados.GetContainerFromItem(gridResultados.CurrentItem)).Cells[gridResultados.CurrentColumn.Index];
			} // get
		} // ActiveCell

		/// <summary>
		/// Only a DataCell sender is handled. Right-clicking a cell of the third item makes IndexOf
		/// return 2, so SelectedIndex becomes 2 before any context menu opens.
		/// </summary>
		private void previewMouseRightButtonDown(object sender, MouseButtonEventArgs e){
			DataCell cell = sender as DataCell;
			if(cell == null) {
				return;
			} // if

			Row row = cell.ParentRow;
			DataGridControl dataGrid = gridResultados;
			object item = dataGrid.GetItemFromContainer(row);
			// The cast requires the grid's ItemsSource to be a CollectionView.
			int index = ((CollectionView)dataGrid.ItemsSource).IndexOf(item);
            gridResultados.SelectedIndex = index;
			e.Handled = true;
		} // previewMouseRightButtonDown() 

		private void resultadosViewSource_EditCommitted(object sender, DataGridItemEventArgs e){
			OnEntityValueChanged(e.Item);
		} // resultadosViewSource_EditCommitted() 

		private void OnEntityValueChanged(object item){
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			EventHandler<EntityValueChangedArgs> handler = EntityValueChanged;
			if(handler != null) {
				handler(this, new EntityValueChangedArgs(item));
			} // if
		} // OnEntityValueChanged() 

		private void calendarControl_SelectedDatesChanged(object sender, SelectionChangedEventArgs e){
            // Capturing and then releasing the mouse on this view takes mouse capture away from
            // the calendar after a date is picked.
            CaptureMouse();
            ReleaseMouseCapture();
		} // calendarControl_SelectedDatesChanged() 

		private void gridResultados_ContextMenuOpening(object sender, ContextMenuEventArgs e){
			if(gridResultados.Items.IsEmpty) {
				// Marking the event handled stops the context menu from opening when there are no
				// rows.
				e.Handled = true;
			} 
		} // gridResultados_ContextMenuOpening() 
	} // class View 
} // namespace SelriVan.Features.Resultados 
