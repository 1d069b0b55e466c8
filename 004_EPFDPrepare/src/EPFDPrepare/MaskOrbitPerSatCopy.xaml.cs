using ExtensionMethods;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace EPFDPrepare
{
	/// <summary>
	/// Interaction logic for MaskOrbitPerSatCopy.xaml
	/// </summary>
	public partial class MaskOrbitPerSatCopy
	{
		/// <summary>
		/// the dialog's view model
		/// </summary>
		public PerSatCopyViewModel vm;
        
		public MaskOrbitPerSatCopy(int _current_orb_id, int _nbr_planes)
		{
			InitializeComponent();
			vm = new PerSatCopyViewModel(this, _current_orb_id, _nbr_planes);
			DataContext = vm;
		}
	}
}
