using System.Windows;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for ProgressWaitWindow.xaml: shows the Status of its WaitViewModel while
    /// work runs elsewhere. Status may be set from any thread.
    /// </summary>
    public partial class ProgressWaitWindow : Window
    {
        private readonly WaitViewModel vm;

        public ProgressWaitWindow() : this(new WaitViewModel())
        {
        }

        public ProgressWaitWindow(WaitViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            DataContext = vm;
        }

        public string Status
        {
            get { return vm.Status; }
            set { vm.Status = value; }
        }
    }
}
