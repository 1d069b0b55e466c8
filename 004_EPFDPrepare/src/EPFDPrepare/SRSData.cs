/*
 * Code-behind for a window. It creates the SRSViewModel, makes it the DataContext, hands the two
 * validation controls their view models, and installs a callback through which the view model
 * binds the scenario edit control.
 */
using System.Windows;
using System.Windows.Controls;

namespace EPFDPrepare
{
	/// <summary>
	/// Interaction logic for SRSData.xaml
	/// </summary>
	public partial class SRSData : Window
	{
		private SRSViewModel svm;

		public SRSData()
		{
			this.InitializeComponent();
			svm = new SRSViewModel(this);
			DataContext = svm;
			valControl.AssignViewModel(svm.validationViewModel);
			valControlV10.AssignViewModel(svm.validationViewModelV10);


			svm.BindScenarioEditControl = (ScenarioEditViewModel vm) =>
			{
				scenarioEditControl.Bind(vm);
			};
		}

		/// <summary>
		/// The event args are not passed on, so closing is never cancelled here.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (svm != null)
				svm.CheckClose();
		}

		/// <summary>
		/// Any finished cell edit in the mask-link grid marks links as changed, even one that
		/// leaves the value the same.
		/// </summary>
		private void DataGrid_CellEditEnding_MaskLink(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (svm != null)
				svm.bLinkChanged = true;
		}
	}
}
