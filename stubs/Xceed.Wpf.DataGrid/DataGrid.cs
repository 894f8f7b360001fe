// Stand-in for Xceed.Wpf.DataGrid: the grid members the program uses, handed on to WPF's own DataGrid.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]

namespace Xceed.Wpf.DataGrid
{
	/// <summary>
	/// Only two flags exist here; Xceed's enum also has others, such as RowIsBeingEdited and
	/// MouseOverCell.
	/// </summary>
	[Flags]
	public enum CellEditorDisplayConditions
	{
		None = 0,
		CellIsCurrent = 1
	}

	public class DataGridItemEventArgs : EventArgs
	{
		public DataGridItemEventArgs(object item)
		{
			Item = item;
		}

		public object Item { get; private set; }
	}

	/// <summary>
	/// A CollectionViewSource that raises EditCommitted when a grid showing its view commits an edited row.
	/// </summary>
	public class DataGridCollectionViewSource : CollectionViewSource
	{
		private static readonly ConditionalWeakTable<object, DataGridCollectionViewSource> Sources = new ConditionalWeakTable<object, DataGridCollectionViewSource>();

		/// <summary>
		/// Here it fires only when a DataGridControl whose ItemsSource is this source's view
		/// commits a row, and only on a later dispatcher turn; Xceed raises it from its collection
		/// view's own commit, whatever started the commit.
		/// </summary>
		public event EventHandler<DataGridItemEventArgs> EditCommitted = delegate { };

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == ViewProperty && e.NewValue != null)
				Sources.AddOrUpdate(e.NewValue, this);
		}

		internal static void Committed(object view, object item)
		{
			DataGridCollectionViewSource source;
			if (view != null && Sources.TryGetValue(view, out source))
				source.EditCommitted(source, new DataGridItemEventArgs(item));
		}
	}

	public class DataGridControl : System.Windows.Controls.DataGrid
	{
		public bool ReadOnly
		{
			get { return IsReadOnly; }
			set { IsReadOnly = value; }
		}

		public new Column CurrentColumn
		{
			get { return base.CurrentColumn == null ? null : new Column(Columns.IndexOf(base.CurrentColumn)); }
		}

		public DependencyObject GetContainerFromItem(object item)
		{
			return ItemContainerGenerator.ContainerFromItem(item);
		}

		public object GetItemFromContainer(DependencyObject container)
		{
			return ItemContainerGenerator.ItemFromContainer(container);
		}

		public void BringItemIntoView(object item)
		{
			ScrollIntoView(item);
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DataRow();
		}

		protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
		{
			base.OnRowEditEnding(e);
			if (e.EditAction == DataGridEditAction.Commit && !e.Cancel)
			{
				object item = e.Row.Item;
				// Raised once the row's edit has been written to the item.
				Dispatcher.BeginInvoke(new Action(() => DataGridCollectionViewSource.Committed(ItemsSource, item)));
			}
		}
	}

	public class Column
	{
		public Column(int index)
		{
			Index = index;
		}

		public int Index { get; private set; }
	}

	public class Row : DataGridRow
	{
		/// <summary>
		/// WPF's own row template without row details, and with a cells presenter that makes each cell a DataCell.
		/// </summary>
		private static readonly ControlTemplate RowTemplate = (ControlTemplate) XamlReader.Parse(
			@"<ControlTemplate TargetType='DataGridRow' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
			                   xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:xcdg='clr-namespace:Xceed.Wpf.DataGrid;assembly=Xceed.Wpf.DataGrid'>
				<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' SnapsToDevicePixels='True'>
					<SelectiveScrollingGrid>
						<SelectiveScrollingGrid.ColumnDefinitions>
							<ColumnDefinition Width='Auto' />
							<ColumnDefinition Width='*' />
						</SelectiveScrollingGrid.ColumnDefinitions>
						<xcdg:DataCellsPresenter Grid.Column='1' SnapsToDevicePixels='{TemplateBinding SnapsToDevicePixels}' />
						<DataGridRowHeader SelectiveScrollingGrid.SelectiveScrollingOrientation='Vertical'
						                   Visibility='{Binding HeadersVisibility, ConverterParameter={x:Static DataGridHeadersVisibility.Row}, Converter={x:Static DataGrid.HeadersVisibilityConverter}, RelativeSource={RelativeSource AncestorType=DataGrid}}' />
					</SelectiveScrollingGrid>
				</Border>
			</ControlTemplate>");

		public Row()
		{
			Template = RowTemplate;
		}

		public CellCollection Cells
		{
			get { return new CellCollection(this); }
		}
	}

	public class DataRow : Row
	{
	}

	public class CellCollection
	{
		private readonly Row row;

		internal CellCollection(Row row)
		{
			this.row = row;
		}

		public Cell this[int index]
		{
			get
			{
				var grid = ItemsControl.ItemsControlFromItemContainer(row) as System.Windows.Controls.DataGrid;
				FrameworkElement content = grid == null ? null : grid.Columns[index].GetCellContent(row);
				return content == null ? null : new Cell(content.Parent as UIElement ?? content);
			}
		}
	}

	/// <summary>
	/// One cell of a row.
	/// </summary>
	public class Cell
	{
		private readonly UIElement element;

		internal Cell(UIElement element)
		{
			this.element = element;
		}

		public bool MoveFocus(TraversalRequest request)
		{
			return element.MoveFocus(request);
		}
	}

	public class DataCellsPresenter : DataGridCellsPresenter
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DataCell();
		}
	}

	/// <summary>
	/// A grid cell and the row it sits in.
	/// </summary>
	public class DataCell : DataGridCell
	{
		public Row ParentRow
		{
			get
			{
				DependencyObject parent = VisualTreeHelper.GetParent(this);
				while (parent != null && !(parent is Row))
					parent = VisualTreeHelper.GetParent(parent);
				return (Row) parent;
			}
		}
	}
}
