// Stands in for WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager, Josh Smith's
// drag-and-drop reordering helper for the WPF ListView.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WPF.JoshSmith.ServiceProviders.UI
{
    /// <summary>
    /// Lets the user reorder the items of a ListView bound to an ObservableCollection by dragging
    /// them with the mouse.
    /// </summary>
    public class ListViewDragDropManager<ItemType> where ItemType : class
    {
        private readonly ListView listView;
        private Point dragStart;
        private int dragIndex = -1;

        public ListViewDragDropManager(ListView listView)
        {
            this.listView = listView;
            DragAdornerOpacity = 0.7;
            listView.AllowDrop = true;
            listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            listView.PreviewMouseMove += ListView_PreviewMouseMove;
            listView.DragOver += (s, e) => e.Effects = dragIndex < 0 ? DragDropEffects.None : DragDropEffects.Move;
            listView.Drop += ListView_Drop;
        }

        /// <summary>
        /// Opacity of the dragged row while it is being dragged.
        /// </summary>
        public double DragAdornerOpacity { get; set; }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(listView);
            dragIndex = IndexUnder(e.GetPosition);
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dragIndex < 0)
                return;
            Vector moved = e.GetPosition(listView) - dragStart;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var row = (UIElement)listView.ItemContainerGenerator.ContainerFromIndex(dragIndex);
            double opacity = row.Opacity;
            // Josh Smith's manager draws a translucent adorner copy of the row that follows the
            // mouse at this opacity. This stub instead dims the row itself for the length of the
            // drag.
            row.Opacity = DragAdornerOpacity;
            DragDrop.DoDragDrop(listView, listView.Items[dragIndex], DragDropEffects.Move);
            row.Opacity = opacity;
            dragIndex = -1;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            var items = listView.ItemsSource as ObservableCollection<ItemType>;
            int target = IndexUnder(e.GetPosition);
            if (items == null || dragIndex < 0)
                return;
            // The library's manager ignores a drop from its own list that lands on no row. This
            // stub moves the item to the end instead.
            if (target < 0)
                target = items.Count - 1;
            if (target != dragIndex)
                items.Move(dragIndex, target);
            e.Handled = true;
        }

        private int IndexUnder(System.Func<IInputElement, Point> position)
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                var row = listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (row != null && VisualTreeHelper.GetDescendantBounds(row).Contains(position(row)))
                    return i;
            }
            return -1;
        }
    }
}
