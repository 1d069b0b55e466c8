using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EPFDPrepare.Properties;
using MaskUtils;

namespace EPFDPrepare
{
	// ReSharper disable once UnusedMember.Global
	/// <summary>
	/// Wpf Window to create Summary Report
	/// </summary>
	public partial class GetSummary
	{
		private ViewModelSummary vm = null;
		public GetSummary()
		{
			InitializeComponent();
			// "Ready." is the initial status text bound to the window's status line.
			vm = new ViewModelSummary("Ready.");
			DataContext = vm;
		}

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
