using Services;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Help = System.Windows.Forms.Help;
using HelpNavigator = System.Windows.Forms.HelpNavigator;
using MessageBox = System.Windows.MessageBox;

namespace EPFDPrepare
{
    /// <summary>
    /// The MVVM variant of Mask. s=screen
    /// </summary>
    public partial class Mask : Window
    {
        private MaskViewModel mvm;
        public Mask()
        {
            InitializeComponent();
            mvm = new MaskViewModel();
            DataContext = mvm;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mvm.ClosingCommand.Execute(null);
        }

        private void CustomDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Inserts a space before each capital letter that does not start a word, so a property
            // name such as SatelliteName becomes the header Satellite Name.
            e.Column.Header = Regex.Replace(e.Column.Header.ToString(), @"(\B[A-Z])", " $1");
        }
    }
}
