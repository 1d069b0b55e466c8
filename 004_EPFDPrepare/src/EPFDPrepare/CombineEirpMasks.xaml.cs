/*
 * Code-behind for the EIRP mask combining window. It makes a CombineEirpMasksViewModel its
 * DataContext, runs that view model's close command while the window is closing, and closes the
 * window when the close button is clicked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using MaskUtils;

namespace EPFDPrepare
{
	// ReSharper disable once UnusedMember.Global
	/// <summary>
	/// Wpf Window to combine EIRP masks
	/// </summary>
	public partial class CombineEirpMasks
    {
        private CombineEirpMasksViewModel cevm = null;
		public CombineEirpMasks()
		{
			InitializeComponent();
			cevm = new CombineEirpMasksViewModel();
			DataContext = cevm;
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is never set, so the window always closes. The command can only offer to
            // save an unsaved combined mask first.
            cevm.CloseMaskCommand.Execute(null);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
