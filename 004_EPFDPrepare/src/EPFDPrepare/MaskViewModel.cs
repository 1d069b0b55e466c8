/*
 * Edits a mask database held in an Access .mdb file. Opening or creating a database copies it to a
 * temporary working file; storing, extracting, reviewing, renumbering and deleting masks all act
 * on that copy through the Epfd wrapper. Saving copies the working file to a path the user picks.
 * dbIsCreatedOrOpened gates most commands, and bFileChanged records unsaved edits, which the
 * closing prompt offers to save. After each edit the mask list is reread, every mask is extracted
 * to a temporary XML file to learn its frequency range, and the grid is rebound. Long loops run on
 * a background task while the UI thread pumps the dispatcher behind a progress window.
 */
using Services;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Dbax32wrapper;

namespace EPFDPrepare
{


    public class MaskViewModel : ViewModelBase
    {
        /// <summary>
        /// maskFile is the path the user opened or last saved to, and is empty after a new
        /// database; tempMaskFile is the working copy every command reads and writes.
        /// </summary>
        string maskFile, tempMaskFile;
        bool bFileChanged, dbIsCreatedOrOpened, bMasksStored;
        /// <summary>
        /// Target notice ID for renumbering; zero is rejected as invalid.
        /// </summary>
        int newNtcID;

        /// <summary>
        /// Holds the grid's selected rows; commands cast each entry to MaskItem.
        /// </summary>
        private IList _selectedItems = new ArrayList();
        public IList SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
            }
        }

        public int NewNtcID
        {
            get
            {
                return newNtcID;
            }
            set
            {
                // Skips the notification when the value is unchanged.
                if (newNtcID == value)
                    return;
                newNtcID = value;
                OnPropertyChanged("NewNtcID");
            }
        }

        public MaskViewModel()
        {
            uiSynchronizationContext = SynchronizationContext.Current;
            ControlsEnabled = true;

            HelpCommand = new RelayCommand(new Action<object>(ShowHelp));
            OpenDBCommand = new RelayCommand(new Action<object>(OpenDB));
            DeleteMaskDBCommand = new RelayCommand(new Action<object>(DeleteMask));            
            NavigateSupportCommand = new RelayCommand(new Action<object>(NavigateSupport));
            
            NewDBCommand = new RelayCommand(new Action<object>(NewDB));
            SaveChangesCommand = new RelayCommand(new Action<object>(SaveChanges));
            ExtractMaskDBCommand = new RelayCommand(new Action<object>(ExtractMaskDB));
            StoreMaskDBCommand = new RelayCommand(new Action<object>(StoreMask));
            RenumberNtcCommand = new RelayCommand(new Action<object>(RenumberNtc));
            CombineEirpMasksCommand = new RelayCommand(new Action<object>(CombineEirpMasks));
            ClosingCommand = new RelayCommand(new Action<object>(Closing));
            ReviewMaskCommand = new RelayCommand(new Action<object>(ReviewMask));
        }

        public ICommand ClosingCommand { get; set; }
        /// <summary>
        /// Prompts only when there are unsaved edits. Answering No, or cancelling the save dialog,
        /// does nothing here to stop the close.
        /// </summary>
        private void Closing(object parameter)
        {
            if(bFileChanged)
            {
                if(MessageBox.Show("Mask file has been changed. Do you want to save it?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SaveMask();
                }
            }
        }

        public ICommand RenumberNtcCommand { get; set; }
        /// <summary>
        /// Moves each selected mask to the notice ID in NewNtcID inside the working file. A failure
        /// is reported and the loop goes on; the counter counts only successes.
        /// </summary>
        private void RenumberNtc(object parameter)
        {
            if(newNtcID == 0)
            {
                MessageBox.Show("Invalid notice ID entered.");
                return;
            }
            if (SelectedItems.Count == 0)
            {
                MessageBox.Show("No mask(s) have been selected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var vm = new WaitViewModel();
            var ret = new ProgressWaitWindow(vm);
            ret.Show();
            int renumbered = 0;
            var task = Task.Factory.StartNew(() =>
            {
                // SelectedItems is enumerated on the background thread, so the selection must not
                // change while the task runs.
                foreach (MaskItem mask in SelectedItems)
                {
                    vm.ChangeStatus(string.Format("Renumbering mask {0}", mask.MaskId));
                    bool result = Epfd.RenumberNtc(tempMaskFile,
                        (uint)mask.NoticeId,
                        (uint)mask.MaskId,
                        newNtcID);
                    if (!result)
                    {
                        MessageBox.Show(string.Format("Error renumbering mask with Mask_id={0} of ntc_id={1}",
                            mask.MaskId, mask.NoticeId), "Error");
                        continue;
                    }
                    renumbered++;
                }
            });
            // The UI thread spins here, pushing an empty Background-priority dispatcher call on
            // each pass. This lets the progress window repaint and take status updates until the
            // task ends; a plain Wait would freeze the window.
            while (!task.IsCompleted)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { }));
            }
            ret.Close();
            MessageBox.Show(string.Format("Successfully renumbered {0} mask(s)", renumbered), "Done");
            // Marked changed even when no mask was renumbered.
            bFileChanged = true;
            // Rereads the list so the grid shows the new notice IDs.
            PopulateMaskListView();
        }

        public ICommand SaveChangesCommand { get; set; }
        private void SaveChanges(object parameter)
        {
            if (!dbIsCreatedOrOpened)
            {
                MessageBox.Show("Create new or open an existing mask database first." ,
                    "No database is opened", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            SaveMask();
        }

        /// <summary>
        /// Asks for a target path and copies the working file over it, overwriting. The working
        /// file stays in use afterwards, so later edits still need another save.
        /// </summary>
        private void SaveMask()
        {
            FileDialogViewModel fedVM = new FileDialogViewModel();
            fedVM.Extension = ".MDB";
            fedVM.Filter = "MS Access Files (*.mdb)|*.mdb";
            fedVM.FileName = "*.mdb";
            fedVM.Title = "Select mask database name to save";
            fedVM.RestoreDirectory = true;
            fedVM.InitialDirectory = maskFile;
            fedVM.Multiselect = false;
            fedVM.SaveCommand.Execute(null);
            // A null file name is how the dialog reports a cancel here.
            if (fedVM.FileName == null)
                return;
            // maskFile takes the new path before the copy, so it stays changed even when the copy
            // fails.
            maskFile = fedVM.FileName;
            try
            {
                File.Copy(tempMaskFile, maskFile, true);
            }
            catch
            {
                MessageBox.Show("Cannot save file. Check if file is read-only or opened in another program", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("Succesfully saved mask database", "Done");
            // The unsaved flag is cleared only after a successful copy.
            bFileChanged = false;

        }

        public ICommand ReviewMaskCommand { get; set; }
        /// <summary>
        /// For each selected mask: extract it to a temporary XML file, open it in MaskDialog, then
        /// store it back under the notice and mask IDs the dialog ends with. If either ID changed,
        /// the old record is deleted so the mask moves rather than being duplicated. For example,
        /// editing notice 100 mask 5 into notice 200 stores 200/5 and then deletes 100/5.
        /// </summary>
        private void ReviewMask(object parameter)
        {
            if (!dbIsCreatedOrOpened)
            {
                MessageBox.Show("First create new or open an existing mask database" , "No database is opened",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (SelectedItems.Count == 0)
            {
                MessageBox.Show("No mask(s) have been selected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            foreach (MaskItem mask in SelectedItems)
            {
                uint ntc_id = (uint)mask.NoticeId;
                uint mask_id = (uint)mask.MaskId;
                string file = Epfd.GetTempFileName("xml");
                var err = Epfd.EPFD_Masks_Wrapper(ntc_id, mask_id, tempMaskFile, file, MaskOperation.Extract);
                if(err != stEpfdStatus.EPFD_OKAY)
                {
                    Epfd.ShowMaskError(err, string.Format("Error extracting mask with Mask_id={0} of ntc_id={1}",
                            mask.MaskId, mask.NoticeId));
                    File.Delete(file);
                    continue;
                }
                var diag = new MaskDialog(file);
                // A dialog that hit a fatal error while loading is never shown; its temporary file
                // is removed and the next mask follows.
                if (diag.mvm.FatalError)
                {
                    File.Delete(file);
                    continue;
                }
                diag.ShowDialog();
                // Перегенерируем данные, может быть все редактируется
                uint modifyNtcID = (uint)diag.mvm.NoticeID;
                uint modifyMaskID = (uint)diag.mvm.MaskID;
                err = Epfd.EPFD_Masks_Wrapper(modifyNtcID, modifyMaskID, tempMaskFile, file, MaskOperation.Store);
                if (err != stEpfdStatus.EPFD_OKAY)
                {
                    Epfd.ShowMaskError(err, string.Format("Error saving mask with Mask_id={0} of ntc_id={1}",
                            mask.MaskId, mask.NoticeId));
                }
                else
                {
                    // The old record is deleted only after the store under the new IDs has
                    // succeeded.
                    if((ntc_id != modifyNtcID) || (mask_id != modifyMaskID))
                        Epfd.EPFD_Masks_Wrapper((uint)mask.NoticeId, (uint)mask.MaskId, tempMaskFile, string.Empty, MaskOperation.Delete);
                }
                File.Delete(file);
            }
            // Marked changed even if every mask was left as it was.
            bFileChanged = true;
            PopulateMaskListView();
        }

        public ICommand CombineEirpMasksCommand { get; set; }
        private void CombineEirpMasks(object parameter)
        {
            // Opens modally and needs no open database.
            CombineEirpMasks cem = new CombineEirpMasks();
            cem.ShowDialog();
        }

        public ICommand StoreMaskDBCommand { get; set; }
        /// <summary>
        /// Lets the user pick several XML mask files and stores each one through StoreMasks.
        /// </summary>
        private void StoreMask(object parameter)
        {
            if(!dbIsCreatedOrOpened)
            {
                MessageBox.Show("Create new or open an existing mask database first.",
                    "No database is opened", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            FileDialogViewModel fedVM = new FileDialogViewModel();
            fedVM.Extension = ".xml";
            fedVM.Filter = "XML-format files (*.xml)|*.xml";
            fedVM.FileName = "*.xml";
            fedVM.Title = "Select mask files to store in database";
            fedVM.RestoreDirectory = true;
            fedVM.Multiselect = true;
            fedVM.OpenCommand.Execute(null);
            if (fedVM.FileName == null)
                return;
            // The null check above is on FileName, while the list stored is FileNames.
            int maskCounter = StoreMasks(fedVM.FileNames);
            // StoreMasks sets this flag when at least one mask went in, so the changed flag, the
            // message and the refresh depend on that.
            if(bMasksStored)
            {
                bFileChanged = true;
                MessageBox.Show(string.Format("Successfully stored {0} masks in mask database", maskCounter), "Done");
                PopulateMaskListView();
            }
        }

        /// <summary>
        /// Shows each file in MaskDialog and skips it on a fatal load error or when the user
        /// declines to store it. When a record with the same notice and mask IDs already exists, it
        /// asks before overwriting. The return value counts only files stored without error.
        /// </summary>
        private int StoreMasks(string[] files)
        {
            bMasksStored = false;
            int maskCounter = 0;
            foreach (string file in files)
            {
                var diag = new MaskDialog(file);
                if (diag.mvm.FatalError)
                    continue;
                diag.ShowDialog();
                // The IDs are read after the dialog closes, so the user's edits to them decide
                // where the mask is stored.
                uint ntc_id = (uint)diag.mvm.NoticeID;
                uint mask_id = (uint)diag.mvm.MaskID;
                if (!diag.mvm.toStore)
                    continue;
                var result = DB.QueryFile_IENumerableWrapper(DB.GetMask, tempMaskFile, out bool ok,
                    (int)ntc_id, (int)mask_id);
                if (result != null && result.Any())
                {
                    if (MessageBox.Show(
                        string.Format("Mask with ntc_id={0} and mask_id={1} already exist. Overwrite?", ntc_id, mask_id),
                        "Confirmation", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        continue;
                }
                var err = Epfd.EPFD_Masks_Wrapper(ntc_id, mask_id, tempMaskFile, file, MaskOperation.Store);
                if(err != stEpfdStatus.EPFD_OKAY)
                {
                    int maskCount = 0;
                    if(err == stEpfdStatus.EPFD_EC_UNKNOWN)
                    {
                        // Runs only for the unknown error code. It counts lines holding an ES
                        // EIRP, SS EIRP or PFD mask opening tag, and a line with two tags counts
                        // once. For example, a file with an eirp_mask_es line and a pfd_mask line
                        // gives 2, and the user is asked to split the file.
                        maskCount = File.ReadLines(file).Count(line => line.Contains("<eirp_mask_es") || line.Contains("<eirp_mask_ss") || line.Contains("<pfd_mask"));
                    }
                    if (maskCount > 1)
                    {
                        Epfd.ShowMaskError(err, string.Format("Error storing the mask\r\nThere are {0} masks in the file.\r\nPlease put each mask in a separate file before storing it.", maskCount));
                    }
                    else
                    {
                        Epfd.ShowMaskError(err, string.Format("Error storing the mask with Mask_id={0} of ntc_id={1}", mask_id, ntc_id));
                    }
                    continue;
                }
                maskCounter++;
                bMasksStored = true;
            }
            return maskCounter;
        }

        public ICommand NewDBCommand { get; set; }
        /// <summary>
        /// Copies the empty template database to a new working file. maskFile is cleared, so the
        /// first save has no starting directory, and the new database counts as unchanged.
        /// </summary>
        private void NewDB(object parameter)
        {
            string maskEmpty = Operations.GetEmptyMasksDB();
            if(String.IsNullOrEmpty(maskEmpty))
            {
                MessageBox.Show("Cannot find empty mask database. Aborting.");
                return;
            }
            tempMaskFile = Epfd.GetTempFileName("mdb");
            File.Copy(maskEmpty, tempMaskFile, true);
            maskFile = "";
            bFileChanged = false;
            dbIsCreatedOrOpened = true;
            PopulateMaskListView();
            MessageBox.Show("Successfully created new database", "Done");

        }

        public ICommand ExtractMaskDBCommand { get; set; }
        /// <summary>
        /// Writes each selected mask to its own XML file in a folder the user picks, which starts
        /// at the folder of the current mask file. Extraction does not change the database, so
        /// bFileChanged is left alone.
        /// </summary>
        private void ExtractMaskDB(object parameter)
        {
            if (!dbIsCreatedOrOpened)
            {
                MessageBox.Show("Create new or open an existing mask database first.",
                    "No database is opened", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (SelectedItems.Count == 0)
            {
                MessageBox.Show("No mask(s) have been selected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var opendlg = new System.Windows.Forms.FolderBrowserDialog()
            {
                SelectedPath = string.IsNullOrEmpty(maskFile) ? "" : Path.GetDirectoryName(maskFile),
                Description = "Select folder to save the masks"
            };
            var result = opendlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string folder = opendlg.SelectedPath;
                var vm = new WaitViewModel();
                var ret = new ProgressWaitWindow(vm);
                ret.Show();
                int extracted = 0;
                var task = Task.Factory.StartNew(() =>
                {
                    foreach (MaskItem mask in SelectedItems)
                    {
                        vm.ChangeStatus(string.Format("Extracting mask {0}", mask.MaskId));
                        // The range suffix is added only when both limits are known. For example,
                        // notice 100, mask 3 and 10700 to 12750 gives "mask ntc_id 100 mask_id 3
                        // 10700-12750 MHz.xml" in the chosen folder.
                        string freq_range = mask.FreqMin.HasValue && mask.FreqMax.HasValue ?
                            string.Format(" {0}-{1} MHz", mask.FreqMin.Value, mask.FreqMax.Value) : "";
                        string fullFileName = string.Format ("{0}\\mask ntc_id {1} mask_id {2}{3}.xml",
                            folder, mask.NoticeId, mask.MaskId, freq_range);
                        if (File.Exists(fullFileName))
                        {
                            if (MessageBox.Show(
                                "File already exist with the name " + fullFileName + ". Overwrite?", "Confirmation",
                                MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                continue;
                        }
                        var err = Epfd.EPFD_Masks_Wrapper((uint)mask.NoticeId, (uint)mask.MaskId, tempMaskFile,
                            fullFileName, MaskOperation.Extract);
                        if (err != stEpfdStatus.EPFD_OKAY)
                        {
                            Epfd.ShowMaskError(err, string.Format("Error extracting mask with Mask_id={0} of ntc_id={1}",
                                mask.MaskId, mask.NoticeId));
                            continue;
                        }
                        extracted++;
                    }
                });
                while (!task.IsCompleted)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(delegate { }));
                }
                ret.Close();
                MessageBox.Show(string.Format("Successfully extracted {0} mask(s)", extracted), "Done");
            }
        }

        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Opens the compiled help file from the application's base directory at the main mask
        /// topic.
        /// </summary>
        private void ShowHelp(object parameter)
        {
            System.Windows.Forms.Help.ShowHelp(null,
                AppDomain.CurrentDomain.BaseDirectory + "\\" + "EPFDPrepare.chm",
                System.Windows.Forms.HelpNavigator.Topic, "2.Mask-Main.htm");
        }

        public ICommand NavigateSupportCommand { get; set; }

        /// <summary>
        /// Starts the default mail client with a support message and its subject filled in.
        /// </summary>
        private void NavigateSupport(object parameter)
        {
            Process.Start("mailto:epfd-support@support.example?subject=Need%20help%20with%20EPFDPrepare");
        }

        public ICommand OpenDBCommand { get; set; }
        /// <summary>
        /// Lets the user pick an .mdb file; ReadDB then loads it into a fresh working copy.
        /// </summary>
        private void OpenDB(object parameter)
        {
            FileDialogViewModel fedVM = new FileDialogViewModel();
            fedVM.Extension = ".MDB";
            fedVM.Filter = "MS Access Files (*.mdb)|*.mdb";
            fedVM.FileName = "*.mdb";
            fedVM.Title = "Select mask database";
            fedVM.Multiselect = false;
            fedVM.OpenCommand.Execute(null);
            if (fedVM.FileName == null)
                return;
            maskFile = fedVM.FileName;
            ReadDB();
        }

        public ICommand DeleteMaskDBCommand { get; set; }
        /// <summary>
        /// Asks once, showing the number of selected masks, and then deletes each from the working
        /// file. Failures are reported and skipped.
        /// </summary>
        private void DeleteMask(object parameter)
        {
            if (!dbIsCreatedOrOpened)
            {
                MessageBox.Show("Create new or open an existing mask database first.",
                    "No database is opened", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            int deleteCandidates = SelectedItems.Count;
            if (deleteCandidates == 0)
            {
                MessageBox.Show("No mask(s) have been selected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            int deleted = 0;
            if (MessageBox.Show(string.Format("Are you sure want to delete {0} mask(s)", deleteCandidates), "Confirmation",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var vm = new WaitViewModel();
                var ret = new ProgressWaitWindow(vm);
                ret.Show();
                var task = Task.Factory.StartNew(() =>
                {
                    foreach (MaskItem mask in SelectedItems)
                    {
                        vm.ChangeStatus(string.Format("Removing mask {0}", mask.MaskId));
                        var err = Epfd.EPFD_Masks_Wrapper((uint)mask.NoticeId, (uint)mask.MaskId, tempMaskFile, string.Empty, MaskOperation.Delete);
                        if (err != stEpfdStatus.EPFD_OKAY)
                        {
                            Epfd.ShowMaskError(err, string.Format("Error deleting mask with Mask_id={0} of ntc_id={1}",
                                mask.MaskId, mask.NoticeId));
                            continue;
                        }
                        deleted++;
                    }
                });
                while (!task.IsCompleted)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                        new Action(delegate { }));
                }
                ret.Close();
                MessageBox.Show(string.Format("Successfully deleted {0} mask(s)", deleted), "Done");
                bFileChanged = true;
                PopulateMaskListView();
            }
        }

        /// <summary>
        /// Builds the working file name by turning the ".tmp" of a new temporary file name into
        /// ".mdb". It copies the chosen file there, then sets the flags after the list is filled.
        /// </summary>
        private void ReadDB()
        {
            tempMaskFile = Path.GetTempFileName().Replace(".tmp", ".mdb");
            File.Copy(maskFile, tempMaskFile, true);
            PopulateMaskListView();
            bFileChanged = false;
            dbIsCreatedOrOpened = true;
        }

        /// <summary>
        /// Reads every mask row from the working file. On a query failure it shows an error and
        /// leaves the grid as it was.
        /// </summary>
        private void PopulateMaskListView()
        {
            var result = DB.QueryFile_IENumerableWrapper(DB.GetAllMasks, tempMaskFile, out var ok);
            if (!ok || result == null)
            {
                MessageBox.Show("Error opening database. Check if it has a correct mask database format.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The rows are materialized on the UI thread before the task starts, so their count is
            // known for the "x of y" status.
            var rows = result.ToList();
            var lst = new ObservableCollection<MaskItem>();
            var vm = new WaitViewModel();
            var ret = new ProgressWaitWindow(vm);
            ret.Show();
            var task = Task.Factory.StartNew(() =>
            {
                int count = 0;
                foreach (DataRow row in rows)
                {
                    MaskItem mask = new MaskItem()
                    {
                        
                        NoticeId = row.Field<int>("ntc_id"),
                        MaskId = row.Field<int>("mask_id"),
                        SatelliteName = row.Field<string>("sat_name"),
                        MaskType =  row.Field<string>("f_mask"),
                        TypeOfPfdMask = row.Field<string>("f_mask_type"),
                    };
                    vm.ChangeStatus(string.Format("Reading mask {0} ({1} of {2})", mask.MaskId, ++count, rows.Count));
                    string xmlFile = Epfd.GetTempFileName("xml");
                    try
                    {
                        // Frequencies are known only through a full extraction; when it fails they
                        // stay null and the mask is still listed.
                        var err = Epfd.EPFD_Masks_Wrapper((uint)mask.NoticeId, (uint)mask.MaskId, tempMaskFile, xmlFile, MaskOperation.Extract);
                        if (err == stEpfdStatus.EPFD_OKAY)
                        {
                            var (freq_min, freq_max) = Epfd.GetMaskFrequencies(xmlFile);
                            mask.FreqMin = freq_min;
                            mask.FreqMax = freq_max;
                        }
                    }
                    catch (Exception e)
                    {
                        // The mask is still listed, without frequencies, and the loop goes on.
                        MessageBox.Show(string.Format("Error reading frequencies of mask with Mask_id={0} of ntc_id={1}: {2}",
                            mask.MaskId, mask.NoticeId, e.Message), "Error");
                    }
                    finally
                    {
                        // The temporary XML file is removed on every path.
                        WrapperUtils.SafeDelete(xmlFile);
                    }
                    lst.Add(mask);
                }
            });
            while (!task.IsCompleted)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(delegate { }));
            }
            ret.Close();
            // Runs after the task has ended, so lst is complete before it is bound.
            AssignDataGrid(lst);
        }

        /// <summary>
        /// Replaces the entries, takes the default view of the new collection, attaches the filter
        /// and raises GridView. Grid_entries raises no notification of its own.
        /// </summary>
        public void AssignDataGrid(ObservableCollection<MaskItem> lst)
        {
            Grid_entries = lst;
            GridView = GetGridCollectionView(lst);
            GridView.Filter = new Predicate<object>(OnFilterSNSData);
            OnPropertyChanged("GridView");
        }

        private bool OnFilterSNSData(object obj)
        {
            MaskItem d = (MaskItem)obj;
            // Accepts every row, so the filter hides nothing.
            return true;
        }

        public CollectionView GridView { get; private set; }

        public CollectionView GetGridCollectionView(ObservableCollection<MaskItem> gridEntries)
        {
            // A new collection is passed on each refresh, so a new default view is returned each
            // time.
            return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
        }
        public ObservableCollection<MaskItem> Grid_entries { get; private set; }
    }

}
