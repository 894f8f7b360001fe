using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.Perfiles
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : BaseView
    {
        private Point startPoint;

        public View()
        {
            InitializeComponent();
        }

        public override string Title
        {
            get { return Properties.Resources.Profiles_Title; }
        }

        private void TecnicasDisponibles_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Dragging the selected available tests carries them as a List of Tecnica in "TecnicaFormat", which a drop on
        /// TecnicasPerfil adds to the profile.
        /// </summary>
        private void TecnicasDisponibles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = startPoint - e.GetPosition(null);
            if (e.LeftButton != MouseButtonState.Pressed || TecnicasDisponibles.SelectedItems.Count == 0
                || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                return;

            List<Tecnica> tecnicas = TecnicasDisponibles.SelectedItems.Cast<Tecnica>().ToList();
            DragDrop.DoDragDrop(TecnicasDisponibles, new DataObject("TecnicaFormat", tecnicas), DragDropEffects.Move);
        }
    }
}
