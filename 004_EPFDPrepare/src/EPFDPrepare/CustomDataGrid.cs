using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace EPFDPrepare
{
    /// <summary>
    /// A DataGrid whose multiple selection can be bound: SelectedItemsList is set to the grid's own
    /// SelectedItems list on the first selection change, so a bound view model property then holds
    /// that live list (MaskViewModel.SelectedItems).
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(CustomDataGrid),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemsList = SelectedItems;
        }
    }
}
