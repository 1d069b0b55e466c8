using System.Windows;
using System.Windows.Controls;

namespace EPFDPrepare
{
	public partial class ImportWizard : Window
	{
		private ImportWizardViewModel iwvm;

		/// <summary>
		/// Passes false for isV10.
		/// </summary>
		public ImportWizard(string target_mdb) : this(target_mdb, false){ }
		
		public ImportWizard(string target_mdb, bool isV10)		
		{
			InitializeComponent();

			iwvm = new ImportWizardViewModel(this, target_mdb, isV10);
			DataContext = iwvm;
		}
		/// <summary>
		/// Read live from the view model on each access.
		/// </summary>
		public int WorkingNoticeID { get { return iwvm.NoticeID; } }


		private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			// Header match is exact and case-sensitive, so any other header stays visible.
			if (e.Column.Header.ToString().Equals("Assigned"))
			{
				e.Column.Visibility = Visibility.Collapsed;
			}
		}
		
		

		private void DataGrid_AutoGeneratingColumn_NewGen(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			if (e.Column.Header.ToString().Equals("Import"))
			{
				e.Column.Visibility = Visibility.Collapsed;
			}
		}

		private void DataGrid_AutoGeneratingColumn_Orbits(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			if (e.Column.Header.ToString().Equals("AllSatellites") || e.Column.Header.ToString().Equals("SatNumber"))
			{
				e.Column.Visibility = Visibility.Collapsed;
			}
		}
	}
}
