/*
 * Code-behind for a view whose DataContext is set only through AssignViewModel; until then, the
 * grid handler does nothing. When a MinElevation cell edit ends, the typed text is parsed and
 * handed to the view model's FillElevationAngle.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using MessageBox = System.Windows.MessageBox;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for Validation.xaml
    /// </summary>
    public partial class Validation : System.Windows.Controls.UserControl
    {
        private ValidationViewModel vvm;

        public Validation()
        {
            InitializeComponent();
        }

        public void AssignViewModel(ValidationViewModel _vvm)
        {
            vvm = _vvm;
            DataContext = vvm;
        }

        private void DataGrid_CellEditEndingGroups(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            if (e.Column.Header.Equals("MinElevation") && vvm != null && vvm.groupsEntries != null)
            {
                var textBox = (System.Windows.Controls.TextBox)e.EditingElement;
                // The text is read from the editing TextBox because the edit has not yet been
                // committed to the row. Empty or non-numeric text is ignored.
                if (!string.IsNullOrEmpty(textBox.Text))
                    if (float.TryParse(textBox.Text, out float v))
                        vvm.FillElevationAngle(v);
            }
        }
        private void DataGrid_CellEditEndingGroupsOper(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
        }

    }
}
