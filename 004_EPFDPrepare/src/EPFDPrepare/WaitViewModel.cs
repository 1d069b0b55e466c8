using System.ComponentModel;

namespace EPFDPrepare
{
    /// <summary>
    /// Status text of a progress window. Status may be set from a worker thread; WPF carries the
    /// change of a bound property over to the window's thread.
    /// </summary>
    public class WaitViewModel : INotifyPropertyChanged
    {
        private string status;

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public void ChangeStatus(string newStatus)
        {
            Status = newStatus;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
