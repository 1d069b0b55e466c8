using System.Windows;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for WhatsNewAnnounce.xaml: the version announcement, shown as a dialog
    /// and closed by its OK button.
    /// </summary>
    public partial class WhatsNewAnnounce : Window
    {
        public WhatsNewAnnounce(WhatsNewAnnounceViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
