/*
 * Lets the user pick an Access .mdb file and runs Operations.ChangeNotice on it with the bound old
 * ntc_id, increase and new satellite name. The work runs on a background task while a wait window
 * stays open, and the window's data context exposes the command that starts it.
 */
using System;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace EPFDPrepare
{
	public class ChangeNoticeViewModel : Services.ViewModelBase
	{
		private int oldNtcID;
		private string newSatName;
		private int increase;

		public int OldNtcID
		{
			get => oldNtcID;
			set
			{
				oldNtcID = value;
				OnPropertyChanged("OldNtcID");
			}
		}
		public string NewSatName
		{
			get => newSatName;
			set
			{
				newSatName = value;
				OnPropertyChanged("NewSatName");
			}
		}
		public int Increase
		{
			get => increase;
			set
			{
				increase = value;
				OnPropertyChanged("Increase");
			}
		}

		public ChangeNoticeViewModel()
		{
			uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
			ControlsEnabled = true;
			ChangeCommand = new Services.RelayCommand(Change);
		}

		public System.Windows.Input.ICommand ChangeCommand
		{ get; set; }

		private void Change(object parameter)
		{
			Services.FileDialogViewModel fdvm = new Services.FileDialogViewModel
			{
				Extension = ".MDB",
				Filter = "MS Access Files (*.mdb)|*.mdb",
				FileName = "*.mdb",
				Title = "Choose database containing notice to change",
				Multiselect = false
			};

			fdvm.OpenCommand.Execute(null);

			if (fdvm.FileName == null) return;
			// Both values must be nonzero: with OldNtcID 0 or Increase 0 the user gets an error
			// message and no task starts.
			if (OldNtcID == 0 || Increase == 0) MessageBox.Show("Incorrect ntc_ids");
			else
			{
				WaitViewModel pvm = new WaitViewModel();

				ProgressWaitWindow pwain = new ProgressWaitWindow(pvm);

				pwain.Show();

				var task = System.Threading.Tasks.Task.Factory.StartNew(() => Operations.ChangeNotice(pvm, fdvm.FileName, OldNtcID, Increase, NewSatName));

				// Invoking an empty delegate at Background priority lets queued higher-priority
				// dispatcher work, such as rendering, run first, so the wait window keeps
				// updating.
				while (!task.IsCompleted)
					System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));

				pwain.Close();

				// If ChangeNotice threw, reading Result rethrows the exception wrapped in an
				// AggregateException.
				MessageBox.Show(string.Format("Tables updated:{0}", task.Result));
			}
		}
	}

	public partial class ChangeNtcID : Window
	{
		private ChangeNoticeViewModel chvm;

		public ChangeNtcID()
		{
			InitializeComponent();

			chvm = new ChangeNoticeViewModel();
			// Binding to this view model exposes ChangeCommand and the three input properties to
			// the window.
			DataContext = chvm;
		}
	}
}
