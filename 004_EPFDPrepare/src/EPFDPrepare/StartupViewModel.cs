/*
 * Backs the main window: it holds the shared RunOptions, the selected tab index and a status
 * label, and wires each UI command to a handler. The handlers pick database files into the
 * options, open dialog windows, start external programs with arguments built from the options,
 * import earth-station data on a background task, or close the window after writing chosen paths
 * to an ini file. MainWindow replaces the options object after construction and saves it on close,
 * and StartWithEPFD also saves it before launching.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Services;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;


namespace EPFDPrepare
{
    public class StartupViewModel : ViewModelBase
    {
        private string _label;
        private int selectedTab;
        private string optionsFile;
        /// <summary>
        /// Owner window: it is set as the Owner of the version dialog and closed by the close and
        /// return commands.
        /// </summary>
        private Window main;

        public RunOptions Options { get; set; }

        /// <summary>
        /// Folders of the last target and source files picked in ImportLES, offered as the initial
        /// folders next time; both are empty until a file is picked.
        /// </summary>
        string LastTargetDirectory;
        string LastSourceDirectory;

        public StartupViewModel(string Label, Window _main, string _optionsFile)
        {
            main = _main;
            optionsFile = _optionsFile;
            // Captured from the thread that creates this object; it may be null if that thread has
            // none.
            uiSynchronizationContext = SynchronizationContext.Current;
            ControlsEnabled = true;

            _label = Label;
            // Default options; MainWindow overwrites this property when a saved options file
            // exists.
            Options = new RunOptions();

            GetSummaryCommand = new RelayCommand(CreateSummary);
            SRSOperationCommand = new RelayCommand(StartSRSOperation);
            MaskOperationCommand = new RelayCommand(StartMaskOperation);

            SelectSRSDBCommand = new RelayCommand(SelectSRSDB);
            SelectLimitsDBCommand = new RelayCommand(SelectLimitsDB);
            SelectMaskDBCommand = new RelayCommand(SelectMaskDB);

            ReturnToGIBCCommand = new RelayCommand(ReturnToGIBC);
            BackToPrepareCommand = new RelayCommand(BackToPrepare);
            NavigateSupportCommand = new RelayCommand(NavigateSupport);

            CloseCommand = new RelayCommand(CloseMain);
            ImportLESCommand = new RelayCommand(ImportLES);
            SwitchToLauncherCommand = new RelayCommand(SwitchToLauncher);
            ViewResultsDBCommand = new RelayCommand(ViewResultsDB);

            StartWithEPFDCommand = new RelayCommand(StartWithEPFD);
            EPFDLogCommand = new RelayCommand(EPFDLog);
            ShowVersionHistoryCommand = new RelayCommand(ShowVersionHistory);

        }

        public ICommand ShowVersionHistoryCommand { get; set; }
        private void ShowVersionHistory(object parameter)
        {
            WhatsNewAnnounce wna = new WhatsNewAnnounce(new WhatsNewAnnounceViewModel())
            {
                Owner = main
            };
            wna.ShowDialog();
        }
        public ICommand EPFDLogCommand { get; set; }
        private void EPFDLog(object parameter)
        {
            // Each of the two recognised SelectedSoftware values opens its own fixed log file
            // path; any other value does nothing.
            if (Options.SelectedSoftware.Equals("Transfinite"))
            {
                Process p = new Process();
                p.StartInfo.FileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                    "Transfinite Systems", "S1503_2Analysis", "logfile.txt");
                p.StartInfo.Arguments = "";
                p.Start();
            }

            if (Options.SelectedSoftware.Equals("Agenium"))
            {
                Process p = new Process();
                p.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\EPFDValidation\EPFDlog.txt";
                p.StartInfo.Arguments = "";
                p.Start();
            }
        }

        public ICommand StartWithEPFDCommand { get; set; }
        private void StartWithEPFD(object parameter)
        {
            // Stops silently when AllOptionsAreSet reports a gap. The v10 check also comes before
            // the save, so a rejected run leaves the options file unchanged.
            if (!Options.AllOptionsAreSet()) return;

            if (IsV10Database(Options.SRSDB))
            {
                MessageBox.Show(
                    "The selected SRS database is in the SNS v10 format.\r\n\r\n" +
                    "Running the examination on a v10 filing requires a new version of the " +
                    "EPFD validation software, which is coming soon.",
                    "SNS v10 not yet supported",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            RunOptions.WriteOptions(Options, optionsFile);

            if (Options.SelectedSoftware.Equals("Transfinite"))
            {

                // Gets a results record id for the code "T", which the run then receives as
                // --runDefID.
                int resultId = Options.GetResultsRecord("T");

                Process p = new Process();
                p.StartInfo.FileName = Options.PathToEPFDT;
                // Bools are passed as 1 or 0, and TimestepOption maps TS1 to 1, TS2 to 2 and
                // anything else to 0; e.g. dual step on, 4 cores, limits off, full check on and
                // TS2 give --dualTimestep=1 --numHardwareThreads=4 --selectRuns=0 --fullWCGCheck=1
                // --timeStepCalculation=2.
                p.StartInfo.Arguments =  String.Format(
                    "--resultsDB=\"{0}\" " +
                    "--runDefID={1} " +
                    "--dualTimestep={2} " +
                    "--numHardwareThreads={3} " +
                    "--selectRuns={4} " +
                    "--fullWCGCheck={5} " +
                    " --timeStepCalculation={6}",
                    Options.ResultsDB, resultId,
                    Options.DualTimeStep ? 1 : 0,
                    Options.NumberOfCPUCoresToUse,
                    Options.SelectLimits ? 1 : 0,
                    Options.FullWCGDownCheck ? 1 : 0,
                    Options.TimestepOption.Equals("TS1") ? 1 : (Options.TimestepOption.Equals("TS2") ? 2 : 0)
                );

                p.Start();

            }

            if (Options.SelectedSoftware.Equals("Agenium"))
            {
                
                // Same results-record lookup, with the code "A"; this program takes the quoted
                // results path and the id as positional arguments.
                int resultId = Options.GetResultsRecord("A");

                Process p = new Process();
                p.StartInfo.FileName = Options.PathToEPFDA;
                p.StartInfo.Arguments = String.Format("\"{0}\" {1}", Options.ResultsDB, resultId);

                // Flags are appended only for options that ask for them: -noDualTime when
                // DualTimeStep is off, and each of the others when its option is on. For example,
                // dual step off with TS1 gives the path, the id, -noDualTime and -useTS1.
                if (!Options.DualTimeStep)
                    p.StartInfo.Arguments += " -noDualTime";

                if (Options.FullWCGDownCheck)
                    p.StartInfo.Arguments += " -fullLatRes";

                if (Options.SelectLimits)
                    p.StartInfo.Arguments += " -GUI";

                if (Options.TimestepOption.Equals("TS1"))
                    p.StartInfo.Arguments += " -useTS1";

                if (Options.TimestepOption.Equals("TS2"))
                    p.StartInfo.Arguments += " -useTS2";

                p.Start();
            }
        }

        /// <summary>True iff the file is a readable SNS v10 database. Used to
        /// gate dead-end paths until the v10 backend is ready.</summary>
        private static bool IsV10Database(string srsDb)
        {
            // An empty or missing path, or any exception while reading the version, counts as not
            // v10, so the caller goes on as usual. Versions of 10 and above, e.g. 10.1, count as
            // v10.
            if (string.IsNullOrEmpty(srsDb) || !File.Exists(srsDb)) return false;
            try
            {
                return DB.GetVersionDB(srsDb) >= 10m;
            }
            catch
            {
                return false;
            }
        }

        public ICommand ViewResultsDBCommand { get; set; }
        private void ViewResultsDB(object parameter)
        {

            Process p = new Process();
            
            // The viewer is looked up in this program's base directory. The results path is quoted
            // so that a path with spaces arrives as one argument.
            p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\EPFDResultsView.exe";
            p.StartInfo.Arguments = "\"" + Options.ResultsDB + "\"";
            p.Start();


        }



        public ICommand ImportLESCommand { get; set; }
        private void ImportLES(object parameter)
        {

            // MDB with earth stations
            FileDialogViewModel fdvm_t = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                RestoreDirectory = string.IsNullOrEmpty(LastTargetDirectory),
                InitialDirectory = LastTargetDirectory,
                Title = "Select target EPFD database",
                Multiselect = false
            };
            // The dialog is shown here; a null FileName afterwards ends the import before anything
            // has changed.
            fdvm_t.OpenCommand.Execute(null);

            if (fdvm_t.FileName == null) return;
            // The target folder is remembered only after a successful pick, for the next import's
            // dialog.
            LastTargetDirectory = Path.GetDirectoryName(fdvm_t.FileName);


            // MDB with source earth stations
            FileDialogViewModel fdvm_s = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Select source EPFD database",
                Multiselect = false,
                RestoreDirectory = string.IsNullOrEmpty(LastSourceDirectory),
                InitialDirectory = LastSourceDirectory
            };
            fdvm_s.OpenCommand.Execute(null);

            // Both files must be chosen, target first and then source, before any work starts.
            if (fdvm_s.FileName == null) return;
            LastSourceDirectory = Path.GetDirectoryName(fdvm_s.FileName);



            WaitViewModel pvm = new WaitViewModel();
            ProgressWaitWindow pp = new ProgressWaitWindow(pvm);
            pp.Show();

            // The import runs on a thread-pool task and receives the wait window's view model.
            var task = Task<bool>.Factory.StartNew(() => Epfd.ImportLES(pvm, fdvm_s.FileName, fdvm_t.FileName));

            // Each Invoke at Background priority lets pending UI work run first, which keeps the
            // windows drawn while this method waits. The loop ends once the task finishes, whether
            // or not it faulted.
            while (!task.IsCompleted)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            pp.Close();

            // A failed or faulted import is reported instead of the done message.
            if (task.IsFaulted || !task.Result)
            {
                // IsFaulted is tested first, so Result is read only from a task that ran to
                // completion; a fault shows the innermost exception's message.
                System.Windows.MessageBox.Show("Import of LES failed." + (task.IsFaulted ? " " + task.Exception.GetBaseException().Message : ""), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            System.Windows.MessageBox.Show("Import of LES is done!", "Done");

        }

        public ICommand SwitchToLauncherCommand { get; set; }
        private void SwitchToLauncher(object parameter)
        {
            SelectedTab = 2;
        }

        public ICommand CloseCommand { get; set; }
        private void CloseMain(object parameter)
        {
            main.Close();
        }

        public ICommand NavigateSupportCommand { get; set; }
        private void NavigateSupport(object parameter)
        {
            Process.Start("mailto:epfd-support@support.example?subject=Need%20help%20with%20EPFDPrepare");
        }

        public ICommand ReturnToGIBCCommand { get; set; }
        private void ReturnToGIBC(object parameter)
        {

            // Both the mask and the SRS paths are required here; the limits database is not
            // checked.
            if (string.IsNullOrEmpty(Options.MaskDB) ||
                string.IsNullOrEmpty(Options.SRSDB))
            {
                System.Windows.MessageBox.Show("Please select all databases.", "Try again", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (IsV10Database(Options.SRSDB))
            {
                MessageBox.Show(
                    "The selected SRS database is in the SNS v10 format.\r\n\r\n" +
                    "Running the examination on a v10 filing requires a new version of the " +
                    "EPFD validation software, which is coming soon.",
                    "SNS v10 not yet supported",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The chosen paths go to the Settings section of the given ini file. Any write failure
            // is ignored, and the window still closes.
            if (!string.IsNullOrEmpty(Options.GIBCIni))
            {
                Ini.IniFile ini = new Ini.IniFile(Options.GIBCIni);
                try
                {
                    ini.IniWriteValue("Settings", "EPFD_SRS_DB", Options.SRSDB);
                    ini.IniWriteValue("Settings", "EPFD_MASKS_DB", Options.MaskDB);
                }
                catch
                {
                }
            }
            
            main.Close();
        }

        public ICommand BackToPrepareCommand { get; set; }
        private void BackToPrepare(object parameter)
        {
            SelectedTab = 1;
        }

        public ICommand SelectLimitsDBCommand { get; set; }
        private void SelectLimitsDB(object parameter)
        {

            FileDialogViewModel fdvm = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Choose Article 22 limits database",
                Multiselect = false
            };

            fdvm.OpenCommand.Execute(null);

            // A cancelled dialog leaves the current path unchanged.
            if (fdvm.FileName == null) return;

            Options.LimitsDB = fdvm.FileName;
        }
        public ICommand SelectSRSDBCommand { get; set; }
        private void SelectSRSDB(object parameter)
        {
            FileDialogViewModel fdvm = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Choose source SRS database",
                Multiselect = false
            };

            fdvm.OpenCommand.Execute(null);

            if (fdvm.FileName == null) return;


            try
            {
                // Both reads happen before the path is stored, so an unreadable file lands in the
                // catch and SRSDB keeps its old value.
                var notices = DB.QueryFile_IENumerableWrapper(DB.GetNonGEO, fdvm.FileName, out _);
                decimal dbver = DB.GetVersionDB(fdvm.FileName);

                // Versions 0, 8.0, 9.0 and 9.1 pass without a message. Any other version, e.g. 10,
                // only shows a warning, and the file is still accepted below.
                if (!dbver.Equals(decimal.Zero)
                    && !dbver.Equals(8.0m) 
                    && !dbver.Equals(9.0m) 
                    && !dbver.Equals(9.1m))
                {
                    MessageBox.Show("Database not in SNS format version 8 / 9 / 9.1. The version of the database may not be supported.",
                        "Warning");
                }


                // NoticeID is filled only when that query returns exactly one row; otherwise the
                // previous value stays.
                if (notices != null && notices.Count() == 1)
                    Options.NoticeID = notices.First().Field<int>("ntc_id");


                Options.SRSDB = fdvm.FileName;
            }
            catch (Exception)
            {
                MessageBox.Show("Error opening notice database. Please, check if it is a correct database", "Error");
            }

        }

        public ICommand SelectMaskDBCommand { get; set; }
        private void SelectMaskDB(object parameter)
        {
            FileDialogViewModel fdvm = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Choose mask database",
                Multiselect = false
            };

            fdvm.OpenCommand.Execute(null);

            if (fdvm.FileName == null) return;

            Options.MaskDB = fdvm.FileName;
        }

        public ICommand SRSOperationCommand { get; set; }
        private void StartSRSOperation(object parameter)
        {
            // This command and the next two each open a modal window and return when it closes.
            SRSData srsop = new SRSData();            
            srsop.ShowDialog();
        }

        public ICommand MaskOperationCommand { get; set; }
        private void StartMaskOperation(object parameter)
        {
            Mask maskop = new Mask();
            maskop.ShowDialog();
        }

        public ICommand GetSummaryCommand { get; set; }
        private void CreateSummary(object parameter)
        {
            GetSummary GS = new GetSummary();
            GS.ShowDialog();
        }

        public void Update(string Label)
        {
            // Goes through ProgressStatus, which raises a change notification only when the text
            // differs.
            ProgressStatus = Label;
        }
        /// <summary>
        /// Tab indexes set in this program: 0 at startup in GIBC mode, 1 otherwise and through
        /// BackToPrepare, and 2 through SwitchToLauncher. Setting an equal value returns early, so
        /// no notification fires.
        /// </summary>
        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (selectedTab == value) return;
                selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }
        public string ProgressStatus
        {
            get
            {
                return _label;
            }

            set
            {
                if (_label == value) return;
                _label = value;
                OnPropertyChanged("ProgressStatus");
            }
        }

    }
}
