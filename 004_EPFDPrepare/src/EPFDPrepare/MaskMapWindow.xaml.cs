/*
 * Window for a map of orbits and masks: the constructor hands its arguments, with itself as owner,
 * to a MaskMapViewModel and binds to it.
 */
using System.Collections.Generic;
using System.Windows;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for MaskMapWindow.xaml
    /// </summary>
    public partial class MaskMapWindow : Window
    {
        public MaskMapViewModel vm;

        public MaskMapWindow(IList<OrbitItem> orbits, IList<MaskItemDetailed> masks, string header, string defaultFileName = null)
        {
            InitializeComponent();
            vm = new MaskMapViewModel(this, orbits, masks, header, defaultFileName);
            this.DataContext = vm;
        }
    }
}
