using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using System.ComponentModel;

namespace EPFDPrepare
{
	public partial class MaskOrbit
	{
		// columns of the plane grid that are kept but never shown
		private static readonly HashSet<string> HiddenOrbitColumns = new HashSet<string> { "ExistingSats" };

		private MaskOrbitViewModel movm;

		public MaskOrbit(int noticeID, string srsFile, MaskItemDetailed maskItem)
		{
			InitializeComponent();

			movm = new MaskOrbitViewModel(this, noticeID, srsFile, maskItem);
			DataContext = movm;
			movm.PopulateOrbits();
		}

		#region Closing

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (movm != null)
			{
				// Closing is cancelled only when the user picks Cancel in the unsaved-changes
				// prompt.
				e.Cancel = !movm.CanClose();
			}
		}

		/// <summary>
		/// Hides the kept-but-not-shown columns; all other columns are generated automatically.
		/// </summary>
		private void DataGrid_AutoGeneratingColumn(object sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
		{
			// ExistingSats stays on the row item but gets no column.
			if (HiddenOrbitColumns.Contains(e.PropertyName))
			{
				e.Cancel = true;
			}
		}
		#endregion
	}
}
