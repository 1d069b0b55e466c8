/*
 * Runs a step-by-step wizard that prepares an SRS database for EPFD work. The user starts a new
 * database or opens an existing one, imports or picks a non-GSO notice, links masks from a mask
 * database to groups (V9) or scenario bands (V10), validates, and saves. Every step works on a
 * temporary copy held in tempSRSFile, and SaveData copies that copy to a file the user chooses.
 * Next and Prev move SelectedTab and call the Advance helpers that load each step, with IsV10
 * choosing between the V9 and V10 tab sequences. Mask state is shared through the Epfd members
 * MaskFileSelected, MaskData and GlobalApplicableLimits, while fileCreated, fileSaved and
 * bLinkChanged decide when to prompt for saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using EPFDPrepare.Services;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Threading;
using ExtensionMethods;
using System.Windows.Media;
using System.Windows.Forms;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using System.Text.RegularExpressions;

namespace EPFDPrepare
{
    public class SRSViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field of MaskFileName, holding the path of the mask database shown on the
        /// linking step.
        /// </summary>
        private string maskFile;       
        /// <summary>
        /// Path of the user-visible database. It is empty for a new database, set when an existing
        /// one is opened, and replaced by each successful SaveData.
        /// </summary>
        string srsFile;
        /// <summary>
        /// Working copy that every step reads and writes. SelectSource creates it as a fresh temp
        /// file, and only SaveData copies it back out to srsFile.
        /// </summary>
        string tempSRSFile;
        /// <summary>
        /// Becomes true after a successful SaveData, or when the user declines to save in Closing.
        /// The link step sets it back to false, so later changes prompt again.
        /// </summary>
        bool fileSaved;
        /// <summary>
        /// Set once a notice has been imported or selected. Closing only offers to save when this
        /// is true and fileSaved is false.
        /// </summary>
        bool fileCreated;
        /// <summary>
        /// Set by the orbit and earth-station dialogs and cleared after a mask load or SaveLink.
        /// While it is true, leaving the link step or closing asks whether to save the links.
        /// </summary>
        public bool bLinkChanged;

        #region Wizard-related members

        /// <summary>
        /// V9 validation state. It is kept separate from the V10 instance so that each sequence
        /// restarts its own validation pages.
        /// </summary>
        public ValidationViewModel validationViewModel { get; set; }
        public ValidationViewModel validationViewModelV10 { get; set; }

        private string _maskFileName;
        private ObservableCollection<NoticeToSelect> _availableNotices;
        private NoticeToSelect _selectedNotice;
        /// <summary>
        /// Notices found in the working copy for the selection step. ImportOk rebuilds this list
        /// each time it runs.
        /// </summary>
        public ObservableCollection<NoticeToSelect> AvailableNotices
        {
            get => _availableNotices;
            set
            {
                _availableNotices = value;
                OnPropertyChanged("AvailableNotices");
            }
        }

        /// <summary>
        /// Notice that the mask, orbit and earth-station steps and V9 validation use. The V10 steps
        /// copy its id into working_ntc_id.
        /// </summary>
        public NoticeToSelect SelectedNotice
        {
            get => _selectedNotice;
            set
            {
                _selectedNotice = value;
                OnPropertyChanged("SelectedNotice");
            }
        }

        /// <summary>
        /// Radio-button bindings for the source step. SelectSource reads only the backing fields
        /// rbNewDatabase and rbFormatV10, and only when Next leaves the source step.
        /// </summary>
        public bool RBNewDatabase { 
            get { return rbNewDatabase; }
            set { 
                rbNewDatabase = value;
                OnPropertyChanged("RBNewDatabase");
            }
        }
        public bool RBExistingDatabase
        {
            get { return rbExistingDatabase; }
            set
            {
                rbExistingDatabase = value;
                OnPropertyChanged("RBExistingDatabase");
            }
        }
        public bool RBFormatV9
        {
            get { return rbFormatV9; }
            set
            {
                rbFormatV9 = value;
                OnPropertyChanged("RBFormatV9");
            }
        }
        public bool RBFormatV10
        {
            get { return rbFormatV10; }
            set
            {
                rbFormatV10 = value;
                OnPropertyChanged("RBFormatV10");
            }
        }

        /// <summary>
        /// Defaults select a new V9 database, so the source step starts with those choices checked.
        /// </summary>
        private bool rbNewDatabase = true;
        private bool rbFormatV9 = true;
        private bool rbFormatV10;
        /// <summary>
        /// True when the working copy came from an existing file. Next then skips the import step,
        /// and V10 Prev returns to notice selection instead of import.
        /// </summary>
        bool openedExisting;

        /// <summary>
        /// Fixed by SelectSource: from the format radio for a new database, or from the stored
        /// database version for an opened one. Prev, Next, mask loading, tree building and
        /// filtering all branch on it.
        /// </summary>
        public bool IsV10 { get; private set; }

        /// <summary>
        /// The equality guard skips the change notification when the same path is assigned again.
        /// </summary>
        public string MaskFileName {
            get { return maskFile; }
            set {
                if (maskFile == value)
                    return;
                maskFile = value;
                OnPropertyChanged("MaskFileName");
            }
        }

        private bool canContinue;
        private bool canGoBack;
        private int selectedTab;
        private int selectedValTab;
        private bool rbExistingDatabase;
        private Window main;

        /// <summary>
        /// Bound to the Next button. Next and Prev switch it off on the finish page and back on
        /// after returning to validation.
        /// </summary>
        public bool CanContinue {
            get { return canContinue; }
            set {
                if (canContinue == value)
                    return;
                canContinue = value;
                OnPropertyChanged("CanContinue");
            }
        }

        public bool CanGoBack {
            get { return canGoBack; }
            set {
                if (canGoBack == value)
                    return;
                canGoBack = value;
                OnPropertyChanged("CanGoBack");
            }
        }

        public int SelectedTab {
            get { return selectedTab; }
            set {
                if (selectedTab == value)
                    return;
                selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }

        // Tracks notices for which the extraction offer
        // has already been made once this session. Re-entering the Open Notice step
        // for the same notice must not ask again (the masks would otherwise be
        // re-read from the working DB instead of the just-created mask database).
        private readonly System.Collections.Generic.HashSet<int> _embeddedMaskOffered = new System.Collections.Generic.HashSet<int>();

        /// <summary>
        /// Must run on the UI thread, because it captures SynchronizationContext.Current for later
        /// use. The window is kept so that Cancel and Closing can close it.
        /// </summary>
        public SRSViewModel(Window _main)
        {
            uiSynchronizationContext = SynchronizationContext.Current;

            // There are two validation view models. The V10 one is flagged at creation so that its
            // validation logic follows the V10 rules.
            validationViewModel = new ValidationViewModel();
            validationViewModelV10 = new ValidationViewModel { IsV10 = true };

            this.main = _main;
            // Starting state: the welcome tab, Next enabled, Back disabled, and nothing created or
            // saved yet.
            ControlsEnabled = true;
            CanContinue = true;
            CanGoBack = false;
            SelectedTab = Tab.Welcome;
            fileSaved = false;
            fileCreated = false;

            #region Buttons commands
            ImportCommand = new RelayCommand(Import);
            CancelCommand = new RelayCommand(Cancel);
            PrevCommand = new RelayCommand(Prev);
            NextCommand = new RelayCommand(Next);
            // ExitCommand shares Cancel, which closes the window directly. Any save prompt is left
            // to CheckClose or Closing.
            ExitCommand = new RelayCommand(Cancel);
            HelpCommand = new RelayCommand(ShowHelp);
            OpenMaskDBCommand = new RelayCommand(OpenMaskDB);
            AssignOrbitCommand = new RelayCommand(AssignOrbit);
            AssignEarthCommand = new RelayCommand(AssignEarth);
            VisualizeMappingCommand = new RelayCommand(VisualizeMapping);
            SaveLinkCommand = new RelayCommand(SaveLink);
            NavigateSupportCommand = new RelayCommand(NavigateSupport);
            ShowVersionHistoryCommand = new RelayCommand(ShowVersionHistory);

            // Both save buttons run SaveDB, which refuses to save before a working copy exists.
            // The two close commands below share Closing in the same way.
            SaveDatabaseCommand = new RelayCommand(SaveDB);
            SaveFinishCommand = new RelayCommand(SaveDB);
            CloseFinishCommand = new RelayCommand(Closing);
            ClosingCommand = new RelayCommand(Closing);

            #endregion
        }

        #endregion

        #region Import file page

        public ICommand ImportCommand { get; set; }
        /// <summary>
        /// Opens the import wizard on the working copy in the current format.
        /// </summary>
        void Import(object parameter)
        {
            ImportWizard iwiz = new ImportWizard(tempSRSFile, IsV10);
            iwiz.ShowDialog();
            // Only a positive WorkingNoticeID is taken. Otherwise working_ntc_id keeps its earlier
            // value, and Next on the import step keeps demanding an import in V10.
            if (iwiz.WorkingNoticeID > 0)
            {
                working_ntc_id = iwiz.WorkingNoticeID;
                // In V10 a successful import jumps straight to the scenario editor instead of
                // waiting for Next.
                if (IsV10)
                {
                    OnV10Imported(working_ntc_id);
                }
            }
        }


        /// <summary>
        /// Moves one step back. It also reloads the step being returned to, because the data behind
        /// it may have changed.
        /// </summary>
        private void Prev(object parameter)
        {
            //dirty fix for validationViewModel 
            if (selectedTab == Tab.Validation) {
                // On the V9 validation tab the validation view model decides whether leaving is
                // allowed. Returning early keeps the user on the tab.
                if (!validationViewModel.CanGoBackFromValidation()) {
                    return;
                }
            }

            // V10 uses an explicit back-map instead of decrementing, because its tabs are not
            // arranged in order for stepping back.
            if (IsV10)
            {
                switch (SelectedTab)
                {
                    case Tab.Import: SelectedTab = Tab.InputSRS; break;
                    case Tab.SelectNoticeID: SelectedTab = Tab.InputSRS; break;
                    // Returns to whichever step produced the notice: notice selection for an
                    // opened file, import for a new one.
                    case Tab.ScenariosV10: SelectedTab = openedExisting ? Tab.SelectNoticeID : Tab.Import; break;
                    // The editor is rebuilt or reloaded through AdvanceToScenariosV10 before being
                    // shown again.
                    case Tab.LinkV10: SelectedTab = Tab.ScenariosV10; AdvanceToScenariosV10(); break;
                    // Going back from V10 validation is gated like V9. On success the link step
                    // reloads its masks and Next is enabled again.
                    case Tab.ValidationV10:
                        if (validationViewModelV10.CanGoBackFromValidation())
                        {
                            SelectedTab = Tab.LinkV10;
                            AdvanceToLinkV10();
                            CanContinue = true;
                        }
                        break;
                    // From the finish page both buttons are re-enabled, because Next and the
                    // validation gate switched them off on arrival.
                    case Tab.Finish: SelectedTab = Tab.ValidationV10; AdvanceToValidationV10(); CanContinue = true; CanGoBack = true; break;
                }
                // Back is disabled only when the V10 map lands on the source step, which is the
                // first step that still has a way back.
                if (SelectedTab == Tab.InputSRS) CanGoBack = false;
                return;
            }

            // V9 steps back by plain decrement. The guard stops the tab index from going below
            // zero.
            if (SelectedTab > 0)
                SelectedTab--;
            // The switch acts on the tab just reached. Link reloads the mask tree and grid, and
            // Validation restarts validation on the same working copy and notice.
            switch (SelectedTab) {
                case Tab.Welcome:
                    CanGoBack = false;
                    break;
                case Tab.Link:
                    AdvanceToMasks();
                    CanContinue = true;
                    break;
                case Tab.Validation:
                    validationViewModel.ValidationStart(tempSRSFile, SelectedNotice.NoticeID);
                    CanContinue = true;
                    break;
                case Tab.InputSRS: case Tab.Import: case Tab.SelectNoticeID:
                    break;
            }
        }

        public ICommand PrevCommand { get; set; }

        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Advances one step. Each case validates or saves the current step and loads the next one,
        /// and it can stay put by breaking early.
        /// </summary>
        void Next(object parameter)
        {
            // Back is enabled up front, even when the step below refuses to advance.
            CanGoBack = true;
            switch (SelectedTab)
            {
                case Tab.Welcome:
                    ++SelectedTab;
                    break;
                // SelectSource returning false (dialog cancelled or template missing) keeps the
                // user on the source step.
                case Tab.InputSRS:
                    if (!SelectSource()) break;
                    // An opened database already holds notices, so import is skipped and ImportOk
                    // lists them. A new database goes on to the import step.
                    if (openedExisting)
                    {
                        if (!ImportOk()) break;
                        SelectedTab = Tab.SelectNoticeID;
                    }
                    else ++SelectedTab;
                    break;
                case Tab.Import:
                    // V10 only needs a notice id from the import wizard. The V9 path instead
                    // checks that the working copy contains a non-GSO notice.
                    if (IsV10) {
                        if (working_ntc_id <= 0)
                        {
                            MessageBox.Show("Please import a notice before continuing.", "Import required", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        }
                        // From here on working data exists, so Closing offers to save.
                        fileCreated = true;
                        SelectedTab = Tab.ScenariosV10;
                        AdvanceToScenariosV10();
                        break;
                    }
                    if (!ImportOk()) break;
                    ++SelectedTab;
                    break;
                case Tab.SelectNoticeID:
                    // Marks working data as existing for Closing, even when the notice came from
                    // an opened file.
                    fileCreated = true;
                    if (IsV10) {
                        // V10 steps use working_ntc_id. It is copied from the selection here
                        // because an imported notice sets it instead.
                        working_ntc_id = SelectedNotice.NoticeID;
                        // The extraction offer runs before the link step. A mask database it
                        // creates becomes Epfd.MaskFileSelected, which AdvanceToMasks then loads.
                        OfferToExtractEmbeddedMasksV10(working_ntc_id, SelectedNotice.SatName);
                        SelectedTab = Tab.ScenariosV10;
                        AdvanceToScenariosV10();
                        break;
                    }
                    ++SelectedTab;
                    AdvanceToMasks();
                    break;
                case Tab.ScenariosV10:
                    // SaveScenariosV10 returning false (no scenarios, Cancel, or a failed save)
                    // keeps the user in the scenario editor.
                    if (!SaveScenariosV10()) break;
                    SelectedTab = Tab.LinkV10;
                    AdvanceToLinkV10();
                    break;
                // Pending link changes are offered for saving before validation reads the working
                // copy.
                case Tab.LinkV10:
                    if (bLinkChanged)
                    {
                        var res = MessageBox.Show("Link information has been changed. Do you want to save it?", "Confirm", MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                            SaveLink();
                    }
                    SelectedTab = Tab.ValidationV10;
                    AdvanceToValidationV10();
                    CanContinue = true;
                    // Reaching validation counts as new unsaved work, so closing will prompt for
                    // the file again.
                    fileSaved = false;
                    break;
                case Tab.ValidationV10:
                    // The V10 validation view model decides whether the finish page may be
                    // reached. The finish page disables both buttons.
                    if (!validationViewModelV10.CanAdvanceAfterValidation()) break;
                    SelectedTab = Tab.Finish;
                    CanContinue = false;
                    CanGoBack = false;
                    break;
                case Tab.Link:
                    if (bLinkChanged)
                    {
                        var res = MessageBox.Show("Link information has been changed. Do you want to save it?", "Confirm", MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                            SaveLink();
                    }
                    ++SelectedTab;
                    CanContinue = true;
                    CanGoBack = true;
                    // V9 validation is started on entry with the working copy and the selected
                    // notice id.
                    validationViewModel.ValidationStart(tempSRSFile, SelectedNotice.NoticeID);
                    fileSaved = false;
                    break;
                // Leaving V9 validation has the same gate as in V10. Both buttons are switched off
                // on the finish page.
                case Tab.Validation:
                    if (validationViewModel.CanAdvanceAfterValidation()) {
                        ++SelectedTab;
                        CanContinue = false;
                        CanGoBack = false;
                    }
                    break;
                default:
                    break;
            }          
        }

        #endregion

        #region Cancel page

        public ICommand CancelCommand { get; set; }
        public ICommand ExitCommand { get; set; }

        /// <summary>
        /// Closes the window without its own prompt.
        /// </summary>
        void Cancel(object parameter)
        {
            main.Close();
        }

        /// <summary>
        /// Prompts to save before the window closes. Tabs 0 and 1 have no working data. Tabs 4 and 8
        /// first offer to save pending mask links into the working copy, then offer to save the file.
        /// Tabs 6, 7 and 9 are not listed, so they keep canClose false and get the unsaved-file prompt.
        /// </summary>
        public void CheckClose() {
            // Tabs not listed in the switch keep the false default.
            var canClose = false;
            switch (SelectedTab) {
                case Tab.Welcome: case Tab.InputSRS:
                    canClose = true;
                    break;
                case Tab.Import: case Tab.SelectNoticeID:
                    canClose = false;
                    break;
                case Tab.Link: case Tab.LinkV10:
                    if (bLinkChanged)
                    {
                        var res = MessageBox.Show("Link information has been changed. Do you want to save it?", "Confirm", MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                            SaveLink();
                    }
                    canClose = false;
                    break;
                case Tab.Validation: canClose = false;
                    break;
            }
            // Prompts only when the tab has working data and the file has not been saved since the
            // last change.
            if (!canClose && !fileSaved) {
                if (MessageBox.Show("Data file has not been saved. Do you want to save it?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    SaveData();
            }
        }

        public ICommand SaveDatabaseCommand { get; set; }
        public ICommand SaveFinishCommand { get; set; }
        /// <summary>
        /// Saving is only allowed on tabs where a working copy exists. The welcome tab, the source
        /// tab and any unlisted value show a warning instead.
        /// </summary>
        void SaveDB(object parameter)
        {
            bool hasWorkingDB = false;
            switch (SelectedTab) {
                case Tab.Welcome: case Tab.InputSRS:
                    hasWorkingDB = false;
                    break;
                case Tab.Import: case Tab.SelectNoticeID: case Tab.Link: case Tab.Validation: case Tab.Finish: case Tab.ScenariosV10: case Tab.LinkV10: case Tab.ValidationV10:
                    hasWorkingDB = true;
                    break;
            }
            if (!hasWorkingDB) {
                MessageBox.Show("No working SRS database to save!", "Warning", MessageBoxButton.OK);
                return;
            }
            SaveData();
        }

        /// <summary>
        /// Copies the working temp database over the chosen target, overwriting any existing file
        /// there. If the dialog is cancelled (null FileName), nothing changes and fileSaved stays as
        /// it was.
        /// </summary>
        void SaveData() {
            // InitialDirectory is given srsFile, the last opened or saved path, which is empty for
            // a new database.
            var fdvm = new FileDialogViewModel { 
                Extension = ".MDB", 
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Select file name to save",
                RestoreDirectory = true,
                InitialDirectory = srsFile,
                Multiselect = false
            };
            fdvm.SaveCommand.Execute(null);                  
            if (fdvm.FileName == null)
                return;

            // srsFile takes the new path before the copy, so a failed copy still leaves it
            // pointing at the chosen target.
            srsFile = fdvm.FileName;
            try {
                // Overwrites the target with the working copy. Any exception, such as a read-only
                // or locked file, is reported and leaves fileSaved unchanged.
                File.Copy(tempSRSFile, srsFile, true);
            }
            catch {
                MessageBox.Show("Cannot save file. Check if file is read-only or opened in another program.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("File saved succesfully.", "Done");
            fileSaved = true;
        }

        public ICommand ClosingCommand { get; set; }
        public ICommand CloseFinishCommand { get; set; }
        void Closing(object parameter) {
            // Declining the save sets fileSaved, so any later CheckClose call skips its own
            // prompt. If the save dialog is cancelled, fileSaved stays false and the window still
            // closes.
            if (fileCreated && !fileSaved)
            {
                if (MessageBox.Show("Data file has not been saved. Do you want to save it?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    SaveData();
                else
                    fileSaved = true;
            }
            main.Close();
        }
        #endregion

        #region Help
        public ICommand HelpCommand { get; set; }
        /// <summary>
        /// Opens a topic from the compiled help file beside the executable. The topic depends on
        /// the current tab, and on the validation sub-tab for V9 validation.
        /// </summary>
        void ShowHelp(object parameter)
        {
            // Tabs without a case here, such as the finish page, open no help.
            switch (SelectedTab)
            {
                case Tab.Welcome: case Tab.InputSRS: case Tab.Import:
                    // Default SRS-preparation page (open notice is a separate help page, only when file is selected)
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                        HelpNavigator.Topic, "3.SRS-starting data preparation.htm");
                    break;
                case Tab.SelectNoticeID:  // Open notice page (only when file is selected)
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm", 
                        HelpNavigator.Topic, "3.SRS-openingNotice.htm");
                    break;
                case Tab.Link: // Mask linking page
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                        HelpNavigator.Topic, "3.SRS-linkingMasks.htm");
                    break;
                case Tab.Validation:  // Validation page 
                    // V9 validation has several inner pages, so the topic follows
                    // validationViewModel.SelectedValTab.
                    switch (validationViewModel.SelectedValTab)
                    {
                        case ValTab.Start:
                            // Start validation page
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.StartValidation.html");
                            break;
                        case ValTab.Mask:
                            // Mask validation → Database integrity
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationMasks.html");
                            break;
                        case ValTab.Groups:
                            // Mask validation → Group weight validation
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationGroups.html");
                            break;
                        case ValTab.Method:
                            // Validation zones
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationZone.html");
                            break;
                        case ValTab.Density:
                            // Distribution of apparaent azimuth page
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationDistr.html");
                            break;
                        case ValTab.SatOper:
                            // Level of operation margin page
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationOper.html");
                            break;
                        case ValTab.Orbit:
                            // Validation orbits page
                            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                                HelpNavigator.Topic, "4.ValidationOrbits.html");
                            break;
                    }
                    break;
                case Tab.ScenariosV10: // V10 scenarios/frequency page
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                        HelpNavigator.Topic, "5.V10-scenarios.html");
                    break;
                case Tab.LinkV10: // V10 image-link + quantisation page
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                        HelpNavigator.Topic, "5.V10-linking.html");
                    break;
                case Tab.ValidationV10: // V10 validation page
                    System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm",
                        HelpNavigator.Topic, "5.V10-validation.html");
                    break; 
            }
                            
        }
        #endregion

        #region NavigateSupport
        public ICommand NavigateSupportCommand { get; set; }

        private void NavigateSupport(object parameter)
        {
            // Opens the default mail client with a prefilled subject.
            Process.Start("mailto:epfd-support@helpdesk.example?subject=Need%20help%20with%20EPFDPrepare");
        }

        public ICommand ShowVersionHistoryCommand { get; set; }

        private void ShowVersionHistory(object parameter)
        {
            var view = new WhatsNewAnnounce(new WhatsNewAnnounceViewModel());
            // Setting Owner keeps the modal history dialog tied to the main window.
            view.Owner = main;
            view.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Creates the working copy for the source step and fixes IsV10. It returns false to keep
        /// the wizard on this step.
        /// </summary>
        private bool SelectSource() {
            // Clears any mask database remembered from an earlier run, so the link step loads
            // nothing until a mask database is opened or extracted.
            Epfd.MaskFileSelected = "";
            if (rbNewDatabase) {
                IsV10 = rbFormatV10;
                // An empty template path means the bundled empty database was not found, and the
                // step is aborted.
                string temp = IsV10 ? Operations.GetEmptyV10() : Operations.GetEmptySRS();
                if (string.IsNullOrEmpty(temp)) {
                    MessageBox.Show("Cannot find the empty " + (IsV10 ? "SNS v10 (ap4_v10.mdb)" : "SRS") + " database template. Aborting.");
                    return false;
                }
                // The template is copied to a new temp file, so the template itself is never
                // modified.
                tempSRSFile = Epfd.GetTempFileName("mdb");
                File.Copy(temp, tempSRSFile);
                srsFile = "";
                openedExisting = false;
                // Resets the notice id, so V10 Next on the import step demands a fresh import.
                working_ntc_id = 0;
                MessageBox.Show("New " + (IsV10 ? "SNS v10" : "SNS v9") + " database is created.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else {
                var fdvm = new FileDialogViewModel
                {
                    Extension = ".MDB",
                    Filter = "MS Access Files (*.mdb)|*.mdb",
                    FileName = "*.mdb",
                    Title = "Select SRS database",
                    Multiselect = false
                };
                fdvm.OpenCommand.Execute(null);
                if (fdvm.FileName == null)
                    return false;
                // The chosen file is copied and only the copy is edited. The original changes only
                // when SaveData overwrites it.
                srsFile = fdvm.FileName;
                tempSRSFile = Epfd.GetTempFileName("mdb");
                File.Copy(srsFile, tempSRSFile);
                // The format comes from the stored version, not the radio buttons. For example,
                // version 9.5 gives V9 and 10.0 gives V10.
                IsV10 = DB.GetVersionDB(tempSRSFile) >= 10m;
                openedExisting = true;
            }
            return true;
        }

        /// <summary>
        /// Offers once per notice to pull masks embedded in the working copy into a new mask
        /// database. On success that database becomes the one the link step loads.
        /// </summary>
        private void OfferToExtractEmbeddedMasksV10(int ntcId, string satName)
        {
            // HashSet.Add returns false for a notice already offered, so re-entering this step for
            // it never asks again, even after a decline or a failure. Ids of zero or less are
            // skipped without being recorded.
            if (ntcId <= 0 || !_embeddedMaskOffered.Add(ntcId)) return;
            // No embedded masks means no prompt at all.
            int embedded = Epfd.CountEmbeddedEpfdMasks(tempSRSFile, ntcId);
            if (embedded <= 0) return;

            var answer = MessageBox.Show(string.Format(
                "This database contains {0} EPFD mask(s) embedded for notice {1} (captured by SpaceCap / BRSIS).\r\n\r\n", embedded, ntcId) +
                "Do you want to extract them now into a new mask database?",
                "EPFD masks found", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer != MessageBoxResult.Yes) return;

            // The new mask database starts as a copy of the empty mask template.
            string template = Operations.GetEmptyMasksDB();
            if (string.IsNullOrEmpty(template))
            {
                MessageBox.Show("Cannot find the empty mask database template. Aborting extraction.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The suggested name is built from the satellite name, for example "SAT1" gives
            // "SAT1_masks.mdb".
            var fdvm = new FileDialogViewModel
            {
                Extension = ".mdb",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = satName + "_masks.mdb",
                Title = "Save extracted mask database as",
                RestoreDirectory = true,
                Multiselect = false
            };
            fdvm.SaveCommand.Execute(null);
            if (fdvm.FileName == null) return;

            string maskDb = fdvm.FileName;
            try
            {
                // Any existing file at the target is deleted first, because File.Copy without
                // overwrite would fail on it.
                if (File.Exists(maskDb)) File.Delete(maskDb);
                File.Copy(template, maskDb);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot create the mask database: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Defaults for the worker results. If the worker throws, stored stays 0 and the empty
            // error list is shown.
            int stored = 0;
            List<string> errors = new List<string>();
            // wrap in WaitViewModel in order to be able to monitor status, better handling etc...
            var wvm = new WaitViewModel();
            var pb = new ProgressWaitWindow(wvm);
            // The Progress object is created on the UI thread, so status strings reported from the
            // worker update the wait window on that thread.
            var progress = new Progress<string>(s => { wvm.Status = s; });
            pb.Show();
            // Extraction runs on a worker thread, while the loop below keeps pumping the
            // dispatcher at Background priority. The wait window can then repaint and show
            // progress while this method still blocks until the task completes.
            var task = Task.Factory.StartNew(() =>
            {
                var r = Epfd.ExtractEmbeddedEpfdMasks(tempSRSFile, ntcId, maskDb, progress);
                stored = r.imported;
                errors = r.errors;
            });
            while (!task.IsCompleted)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
            }
            // The worker's writes to stored and errors are read only after the task has completed.
            pb.Close();
            // When nothing was extracted, the empty database is deleted and MaskFileSelected is
            // left unchanged.
            if (stored == 0)
            {
                MessageBox.Show("No masks could be extracted." + (errors.Any() ? "\r\n\r\n" + string.Join("\r\n", errors) : ""),
                    "Extraction failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                WrapperUtils.SafeDelete(maskDb);
                return;
            }

            // point the mask-linking step at the new database (only chosen when links are explicitly made)
            Epfd.MaskFileSelected = maskDb;
            // For example, 3 of 5 masks extracted gives "Extracted 3 of 5 mask(s)", plus the error
            // lines and a warning icon.
            string msg = string.Format("Extracted {0} of {1} mask(s) into:\r\n{2}", stored, embedded, maskDb);
            if (errors.Any()) msg += "\r\n\r\nThe following could not be extracted:\r\n" + string.Join("\r\n", errors);
            MessageBox.Show(msg, "Extraction complete", MessageBoxButton.OK, errors.Any() ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }

        /// <summary>
        /// Checks that the working copy holds at least one non-GSO notice and fills
        /// AvailableNotices from it. It returns false, keeping the current step, when none is
        /// found.
        /// </summary>
        private bool ImportOk() {
            // A null or empty result is treated the same, whether the query failed or found no
            // rows.
            IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetNonGEO, tempSRSFile, out bool success);
            if (result == null || !result.Any()) {
                MessageBox.Show("There is no non-GSO filing present in the working database. Please try importing (again).", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // The backing field is rebuilt directly, and a single change notification follows once
            // all notices are added.
            _availableNotices = new ObservableCollection<NoticeToSelect>();
            foreach (DataRow record in result)
                _availableNotices.Add(new NoticeToSelect { NoticeID = record.Field<int>("ntc_id"), SatName = record.Field<string>("sat_name") });
            OnPropertyChanged("AvailableNotices");
            // An existing selection is kept. Otherwise the first notice is selected, so later
            // steps always have a SelectedNotice.
            if (SelectedNotice == null)
                SelectedNotice = AvailableNotices.First();
            return true;
        }

        #region Validation page

        #endregion

       

        #region Masks / Mask linking

        /// <summary>
        /// Clears the link step's mask file, tree and grid, then reloads from the remembered mask
        /// database if there is one. As an async void method it returns to its caller before the
        /// load finishes.
        /// </summary>
        async void AdvanceToMasks() {
            // The reset runs first, so a step with no mask database shows empty views instead of
            // stale data.
            MaskFileName = "";
            TvDirections = new List<TvDirection>();
            MaskGroupGridView = null;
            if (!String.IsNullOrEmpty(Epfd.MaskFileSelected))
            {
                MaskFileName = Epfd.MaskFileSelected;
                await ReadMaskFile(MaskFileName, false);
            }
        }

        private MaskItemDetailed _selectedMaskItem;
        /// <summary>
        /// ReferenceEquals compares instances, so selecting a different row holding equal data
        /// still raises the notification.
        /// </summary>
        public MaskItemDetailed SelectedMaskItem
        {
            get { return _selectedMaskItem; }
            set {
                if (ReferenceEquals(_selectedMaskItem, value))
                    return;
                _selectedMaskItem = value;
                OnPropertyChanged("SelectedMaskItem");
            }
        }

        /// <summary>
        /// Rows of the limit panel. PopulateLimitInfo replaces the whole view and raises the
        /// notification itself.
        /// </summary>
        private CollectionView _limit_info_entries;
        public CollectionView LimitInfoEntries {
            get { return _limit_info_entries; }
        }

        private GroupTVItem _selectedTvItem;
        /// <summary>
        /// Selecting a tree item re-filters the mask grid and fills the limit panel. A null
        /// selection only raises the notifications.
        /// </summary>
        public GroupTVItem SelectedTvItem {
            get { return _selectedTvItem; }
            set {
                _selectedTvItem = value;
                OnPropertyChanged("SelectedTvItem");
                // Raised before the refresh so bindings re-read the grid view for the new
                // selection.
                OnPropertyChanged("MaskGroupGridView");
                if (value == null)
                    return;
                PopulateLimitInfo();
                // Refresh re-runs OnFilterMaskGroupData, which reads _selectedTvItem, already set
                // above.
                MaskGroupGridView.Refresh();
            }
        }

        /// <summary>
        /// Tree roots, one per direction that has at least one group or band.
        /// </summary>
        private List<TvDirection> tvDirections;
        public List<TvDirection> TvDirections {
            get { return tvDirections; }
            set {
                tvDirections = value;
                OnPropertyChanged("TvDirections");
            }
        }

        public ICommand OpenMaskDBCommand { get; set; }

        /// <summary>
        /// Lets the user pick a mask database and loads it for the selected notice.
        /// </summary>
        async void OpenMaskDB(object parameter) {
            var ofvm = new FileDialogViewModel
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Select mask database",
                Multiselect = false
            };
            ofvm.OpenCommand.Execute(null);
            if (ofvm.FileName == null)
                return;
            MaskFileName = ofvm.FileName;
            // Remembered in Epfd.MaskFileSelected, so later returns to the link step reload the
            // same file through AdvanceToMasks.
            Epfd.MaskFileSelected = MaskFileName;
            await ReadMaskFile(MaskFileName, false);
        }

        /// <summary>
        /// Loads a mask database for the selected notice, reports its problems unless silent is
        /// true, and rebuilds the grid and tree when nothing is fatal. It returns the problem list.
        /// </summary>
        private async Task<List<ValErrorItem>> ReadMaskFile(string maskFileName, bool silent) {
            // Controls stay disabled during the load and are re-enabled at the end.
            ControlsEnabled = false;
            var _readMasksTask = Epfd.ReadMaskData(maskFileName, SelectedNotice.NoticeID, false);
            await _readMasksTask;
            var result = _readMasksTask.Result;
            // Only entries with severity "Fatal" and "Error" add text to the message, fatal ones
            // first. The comparison is case-sensitive.
            if (result.Count != 0 && !silent)
            {
                string messageText = "";
                if (result.Any(r => r.Severity.Equals("Fatal")))
                    messageText = "Fatal errors were found in the mask database which prevents its openning:\r\n\r\n" + String.Join("\r\n", result.Where(r => r.Severity.Equals("Fatal")).Select(r => r.Message).ToList()) + "\r\n\r\n";
                if (result.Any(r => r.Severity.Equals("Error")))
                    messageText += "Less severe errors were found. Please use 'Prepare Mask data' dialog to review these errors:\r\n\r\n" + String.Join("\r\n", result.Where(r => r.Severity.Equals("Error")).Select(r => r.Message).ToList());
                MessageBox.Show(messageText, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Any fatal entry skips both reading the working copy's mask tables and building the
            // views, which keeps the earlier grid and tree.
            if (!result.Any(r => r.Severity.Equals("Fatal")))
                Epfd.ReadMaskTables(tempSRSFile, SelectedNotice.NoticeID, IsV10);
            if (!result.Any(r => r.Severity.Equals("Fatal")))
            {
                AssignMaskGroupDataGrid(new ObservableCollection<MaskItemDetailed>(Epfd.MaskData));
                PopulateTreeViewGroups();
                // An empty tree after a load is reported, with the wording for the current format.
                if (!silent)
                {
                    if (TvDirections == null || TvDirections.Count == 0)
                        MessageBox.Show(
                            IsV10
                                ? "The mask database was opened, but none of its masks overlap any scenario frequency record. Check that each scenario's frequency ranges and directions (Earth-space / space-Earth) match the masks in the database."
                                : "The mask database was opened, but no applicable EPFD limits could be matched to the groups in the working database, so there are no directions to select for mask linking.\r\n\r\nThis usually means the frequency band of one or more groups does not correspond to any Article 22 / Resolution 85 limit for its transmission direction. Please verify that the link direction (Earth-space / space-Earth) of the frequency ranges is correct (for example, an uplink band such as 27.5-28.6 GHz must be marked as Earth-space / 'R').",
                            "No applicable limits found", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            ControlsEnabled = true;
            // The grid now matches the stored links, so no save prompt is pending.
            bLinkChanged = false;
            return result;
        }

        /// <summary>
        /// Builds the direction tree in the fixed order "is", "down", "up" and leaves out
        /// directions with no entries.
        /// </summary>
        private void PopulateTreeViewGroups()
        {
            TvDirections = new List<TvDirection>();
            if (IsV10)
            {
                // V10: the scenario defines the frequency band (no groups); offer a mask
                // link for every scenario band that a loaded mask overlaps.
                var bands = Epfd.GetScenarioBands(tempSRSFile, SelectedNotice.NoticeID);
                // V10 lists a scenario band only when a loaded mask has its scenario and type and
                // overlaps it. The overlap test is strict, so a band of 10.7–12.75 and a mask of
                // 12.75–13 do not match.
                foreach (string type in new List<string> { "is", "down", "up" })
                {
                    var tv = new TvDirection(type);
                    foreach (var b in bands.Where(x => x.Direction == type))
                    {
                        bool any = Epfd.MaskData.Any(m => m._scen_id == b.ScenId && m.Type == b.Type &&
                                   b.FreqMin < m.HighFrequency && b.FreqMax > m.LowFrequency);
                        if (any)
                            tv.Groups.Add(new GroupTVItem(b));
                    }
                    if (tv.Groups.Count > 0)
                        TvDirections.Add(tv);
                }
                return;
            }
            // V9 builds one item per group id within each direction from the applicable limits.
            // For example, two "down" limits for group 5 give one group-5 item.
            foreach (string type in new List<string> { "is", "down", "up" })
            {
                var tv = new TvDirection(type);
                foreach (var limit in Epfd.GlobalApplicableLimits.Where(row => row.direction.Equals(type)))
                {
                    if (tv.Groups.Count == 0 || !tv.Groups.Any(r => r.GroupID == limit.grp_id))
                        tv.Groups.Add(new GroupTVItem(limit.grp_id, type, limit.grp_min, limit.grp_max));
                }
                if (tv.Groups.Count > 0)
                    TvDirections.Add(tv);
            }
        }

        /// <summary>
        /// Selects the first tree item, in any direction, whose ScenId matches. It returns false
        /// when the tree is not built or nothing matches.
        /// </summary>
        public bool SelectById(short scenId)
        {
            if (TvDirections == null)
                return false;
            GroupTVItem item = TvDirections.SelectMany(d => d.Groups).FirstOrDefault(g => g.ScenId == scenId);
            if (item == null)
                return false;
            // Goes through the setter, so the grid filter and the limit panel update as for a user
            // selection.
            SelectedTvItem = item;
            return true;
        }

        /// <summary>
        /// Fills the limit panel for the selected tree item. Each matching limit adds five rows:
        /// its reference, then direction, low and high frequency, and reference bandwidth, so two
        /// limits give ten rows.
        /// </summary>
        private void PopulateLimitInfo() {
            var listEntries = new List<ListItemVM>();
            // V10 matches a limit by direction, scenario id and exact band bounds against the
            // selected scenario band.
            if (_selectedTvItem != null && IsV10)
            {
                // V10: the scenario itself defines the frequency band.
                foreach (var row in Epfd.GlobalApplicableLimits.Where(row => row.direction.Equals(_selectedTvItem.Direction) && row.scen_id == _selectedTvItem.ScenId && row.grp_min == _selectedTvItem.FreqMin && row.grp_max == _selectedTvItem.FreqMax))
                {
                    listEntries.Add(new ListItemVM(row.rr_reference, Colors.White, Colors.Black, true));
                    listEntries.Add(new ListItemVM("Direction:\t\t" + row.direction, Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("Low frequency:\t\t{0}", row.lim_freq_min), Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("High frequency:\t\t{0}", row.lim_freq_max), Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("Reference bandwidth:\t{0}", row.rf_band_wdth), Colors.DarkBlue, Colors.White, false));
                }
                _limit_info_entries = new CollectionView(listEntries);
                OnPropertyChanged("LimitInfoEntries");
                return;
            }
            // V9 matches a limit by direction and group id only. With no selection the panel
            // becomes empty.
            if (_selectedTvItem != null)
            {
                foreach (var row in Epfd.GlobalApplicableLimits.Where(row => row.direction.Equals(_selectedTvItem.Direction) && row.grp_id.Equals(_selectedTvItem.GroupID)))
                {
                    listEntries.Add(new ListItemVM(row.rr_reference, Colors.White, Colors.Black, true));
                    listEntries.Add(new ListItemVM("Direction:\t\t" + row.direction, Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("Low frequency:\t\t{0}", row.lim_freq_min), Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("High frequency:\t\t{0}", row.lim_freq_max), Colors.DarkBlue, Colors.White, false));
                    listEntries.Add(new ListItemVM(string.Format("Reference bandwidth:\t{0}", row.rf_band_wdth), Colors.DarkBlue, Colors.White, false));
                }
                
            }
            _limit_info_entries = new CollectionView(listEntries);
            OnPropertyChanged("LimitInfoEntries");
        }

        public ICommand AssignOrbitCommand { get; set; }

        /// <summary>
        /// Opens the orbit assignment dialog for the selected mask, then rebuilds the grid from
        /// Epfd.MaskData so the dialog's changes appear.
        /// </summary>
        void AssignOrbit(object parameter) {
            if (SelectedMaskItem == null) {
                MessageBox.Show("Please select group/mask row first", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }            
            var wnd = new MaskOrbit(SelectedNotice.NoticeID, tempSRSFile, SelectedMaskItem);
            wnd.ShowDialog();
            AssignMaskGroupDataGrid(new ObservableCollection<MaskItemDetailed>(Epfd.MaskData));
            // Marks the links as changed, so leaving the step or closing offers SaveLink.
            bLinkChanged = true;
        }

        public ICommand AssignEarthCommand { get; set; }

        /// <summary>
        /// Opens the earth-station assignment dialog for the selected mask and marks the links as
        /// changed.
        /// </summary>
        void AssignEarth(object parameter)
        {
            // The direction check applies only when a tree item is selected, and only the "up"
            // direction passes it.
            if (SelectedTvItem != null && !SelectedTvItem.Direction.Equals("up")) {
                MessageBox.Show("Assigning earth station is only possible for uplink EIRP masks.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (SelectedMaskItem == null) {
                MessageBox.Show("Please select group/mask row first", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The V10 dialog is keyed by the notice. The V9 dialog is keyed by the mask's group
            // id, cast to int.
            if (IsV10) {
                var wnd10 = new MaskEsV10(SelectedNotice.NoticeID, tempSRSFile, SelectedMaskItem);
                wnd10.ShowDialog();
            }
            else {
                var wnd = new MaskES((int) SelectedMaskItem._grp_id, tempSRSFile, SelectedMaskItem);
                wnd.ShowDialog();
            }
            bLinkChanged = true;
        }
        public ICommand VisualizeMappingCommand { get; set; }

        /// <summary>
        /// Shows a map of assigned masks by orbital plane and satellite for the selected tree item.
        /// </summary>
        void VisualizeMapping(object parameter)
        {
            if (_selectedTvItem == null)
            {
                MessageBox.Show("Please select a group first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Uses the same filter as the grid, so only the assigned masks the user currently sees
            // are mapped.
            var assigned = MaskGroupGridEntries == null
                ? new List<MaskItemDetailed>()
                : MaskGroupGridEntries.Where(m => m.Assigned && OnFilterMaskGroupData(m)).ToList();
            if (assigned.Count == 0)
            {
                MessageBox.Show("No masks are assigned in the selected group. Assign masks to orbits/satellites first.", "Nothing to visualize", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var orbits = OrbitItem.GetOrbitsCollection(tempSRSFile, SelectedNotice.NoticeID);
            if (orbits == null || orbits.Count == 0)
            {
                MessageBox.Show("No orbital planes were found for this notice.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The caption names a scenario in V10 and a group in V9, together with the direction.
            string target = IsV10
                ? string.Format("scenario {0} ({1})", _selectedTvItem.ScenId, _selectedTvItem.Direction)
                : string.Format("group {0} ({1})", _selectedTvItem.GroupID, _selectedTvItem.Direction);
            string info = string.Format("Notice {0}  -  {1}  -  ", SelectedNotice.NoticeID, target) +
                          string.Format("{0} assigned mask(s). Y = orbital plane, X = satellite.", assigned.Count);
            // For example, notice 1234, group 7 and direction "down" give
            // "1234_grp7_down_maskmap.png". In V10, scenario 3 "up" gives
            // "1234_scen3_up_maskmap.png".
            string bandTag = IsV10 ? string.Format("scen{0}", _selectedTvItem.ScenId) : string.Format("grp{0}", _selectedTvItem.GroupID);
            string suggestedFile = string.Format("{0}_{1}_{2}_maskmap.png",
                SelectedNotice.NoticeID, bandTag, _selectedTvItem.Direction);

            var wnd = new MaskMapWindow(orbits, assigned, info, suggestedFile);
            wnd.ShowDialog();
        }

        public ICommand SaveLinkCommand { get; set; }
        /// <summary>
        /// Writes the current mask links to the working copy. In V9 it first warns when one
        /// frequency range has several masks of the same type.
        /// </summary>
        async void SaveLink(object parameter = null) {
            ControlsEnabled = false;
            // For V9: check if there is intersecting frequency ranges where multiple 
            // masks are assigned, and warn the user
            if (!IsV10 && Epfd.ValidateMultipleMasks(SelectedNotice.NoticeID, out var identicalMasksRanges))
            {
                // The message lists each mask type, then each overlapping range with the ids of
                // the masks assigned to it.
                string message = "";
                foreach (var keyVal in identicalMasksRanges)
                {
                    message += "For type of masks " + Epfd.MaskTypeName[keyVal.Key] + ":\r\n";
                    foreach (var innerKeyVal in keyVal.Value)
                    {
                        message += String.Format("\t Frequency range {0} - {1} has following several masks assigned (mask ID): {2} \r\n",
                            innerKeyVal.Key.min, innerKeyVal.Key.max, String.Join(", ", innerKeyVal.Value));
                    }
                }
                var res = MessageBox.Show("Several masks of the same type are assigned to same frequency range. " +
                                          "It is allowed to assign several masks for the same frequency range only if they have different reference bandwidth (40 or 1000 kHz) or " +
                                          "when they are assigned to different orbits or satellites.\r\n" + message +
                                          "\r\nClick 'Yes' if you still wish to continue. However, results will represent only arbitary mask being calculated. Click 'No' to go back and review.",
                                          "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                // No and Cancel abort the save, re-enable controls and leave bLinkChanged set, so
                // the prompt comes back.
                if (res == MessageBoxResult.No || res == MessageBoxResult.Cancel)
                {
                    ControlsEnabled = true;
                    return;
                }
            }
            
            // Saves the links for the selected notice, using V9 or V10 tables according to IsV10.
            var _saveMasksTask = Epfd.SaveMaskData(tempSRSFile, SelectedNotice.NoticeID, IsV10);
            await _saveMasksTask;
            bool result = _saveMasksTask.Result;
            ControlsEnabled = true;
            string strMessage = "Changes have been saved succesfully.";
            if (!result)
                strMessage = "One or several tables have not been updated.";
            MessageBox.Show(strMessage);
            // Cleared even when some tables failed, so the failure is reported once and not
            // prompted again.
            bLinkChanged = false;
        }

        /// <summary>
        /// Replaces the grid's source list and view, then reapplies the selection filter.
        /// </summary>
        public void AssignMaskGroupDataGrid(ObservableCollection<MaskItemDetailed> lst) {
            // The raw list is kept so VisualizeMapping can apply the same filter without going
            // through the view.
            MaskGroupGridEntries = lst;
            // The default view belongs to this collection instance, so each new list gets its own
            // view.
            MaskGroupGridView = GetMaskGroupGridCollectionView(lst);
            // The filter must be reassigned because the view is new. Without it, every mask would
            // show.
            MaskGroupGridView.Filter = OnFilterMaskGroupData;
            OnPropertyChanged("MaskGroupGridView");
        }

        /// <summary>
        /// Grid filter that shows only masks belonging to the selected tree item. With no item
        /// selected, all rows are hidden.
        /// </summary>
        bool OnFilterMaskGroupData(object obj)
        {
            MaskItemDetailed p = (MaskItemDetailed)obj;
            if (p == null)
                return true;
            if (_selectedTvItem == null)
                return false;
            // V10 matches by scenario id, mask type and a strict band overlap. For example, a
            // 10.7–12.75 band shows a 12.5–13 mask, but not one at 12.75–13.
            if (IsV10)
            {
                // V10: show masks belonging to the selected scenario with the matching type
                // and an overlapping frequency band.
                if (p._scen_id == _selectedTvItem.ScenId &&
                    p.Type.Equals(_selectedTvItem.Type) &&
                    _selectedTvItem.FreqMin < p.HighFrequency && _selectedTvItem.FreqMax > p.LowFrequency)
                    return true;
                return false;
            }
            // V9 maps direction to mask type: "up" gives EIRP_ES, "is" gives EIRP_SS, and anything
            // else, such as "down", gives PFD. The group id must also match.
            Epfd.MaskType maskType = Epfd.MaskType.PFD;
            if (_selectedTvItem.Direction.Equals("up"))
                maskType = Epfd.MaskType.EIRP_ES;
            if (_selectedTvItem.Direction.Equals("is"))
                maskType = Epfd.MaskType.EIRP_SS;
            if (p.Type.Equals(maskType) && p._grp_id == _selectedTvItem.GroupID)
                return true;
            return false;
        }

        public CollectionView MaskGroupGridView { get; private set; }
        /// <summary>
        /// Returns the WPF default view of the collection, cast to CollectionView.
        /// </summary>
        public CollectionView GetMaskGroupGridCollectionView(ObservableCollection<MaskItemDetailed> gridEntries) {
            return CollectionViewSource.GetDefaultView(gridEntries) as CollectionView;
        }

        public ObservableCollection<MaskItemDetailed> MaskGroupGridEntries { get; private set; }

        #endregion

        #region V10 scenario editor wiring

        /// <summary>
        /// After a V10 import, builds SelectedNotice from the working copy and opens the scenario
        /// editor without waiting for Next.
        /// </summary>
        private void OnV10Imported(int noticeId)
        {
            var res = DB.QueryFile_IENumerableWrapper(DB.GetNotice, tempSRSFile, out bool ok, noticeId);
            var row = res.FirstOrDefault();
            // The satellite name falls back to empty when the query fails or finds no row. It is
            // used to suggest the extraction file name.
            SelectedNotice = new NoticeToSelect
            {
                NoticeID = noticeId,
                SatName = ok && row != null ? row.GetString("sat_name") : ""
            };
            // The import counts as working data, so Closing now offers to save.
            fileCreated = true;
            CanGoBack = true;
            CanContinue = true;
            SelectedTab = Tab.ScenariosV10;
            AdvanceToScenariosV10();
        }

        /// <summary>
        /// Counts the epfd_param rows of a notice. It returns 0 when the query fails or yields no
        /// row.
        /// </summary>
        private static int CountScenarios(string db, int ntcId)
        {
            // The notice id is an int, so it is formatted into the SQL as digits.
            var res = DB.QueryFile_IENumerableWrapper(_ => string.Format(
                "SELECT COUNT(*) AS cnt FROM epfd_param WHERE ntc_id={0}", ntcId), db, out bool ok);
            if (!ok || res == null) return 0;
            var row = res.FirstOrDefault();
            return row != null ? Convert.ToInt32(row[0]) : 0;
        }

        /// <summary>
        /// Notice id used by the V10 steps. It comes from the import wizard or the selection step
        /// and is reset to 0 for a new database.
        /// </summary>
        private int working_ntc_id;
        /// <summary>
        /// File and notice that the current editor view model was built for. AdvanceToScenariosV10
        /// compares them to decide between rebuilding and reloading.
        /// </summary>
        private string scenarioEditFile;
        private int scenarioEditNtcId;
        /// <summary>
        /// V10 scenario editor view model, exposed so the view can bind the editor control.
        /// </summary>
        public ScenarioEditViewModel ScenarioEditVM { get; private set; }
        /// <summary>
        /// Optional callback from the view that attaches an editor view model to the scenario
        /// control. It is skipped when not set.
        /// </summary>
        public Action<ScenarioEditViewModel> BindScenarioEditControl;

        /// <summary>
        /// The editor view model is created once per working copy and notice, and reloaded on later
        /// visits to the same one, because Reload receives no file or id.
        /// </summary>
        private void AdvanceToScenariosV10()
        {
            // Rebuilt when there is no editor yet or the working copy or notice has changed.
            // Otherwise the existing one reloads its data.
            if (ScenarioEditVM == null || scenarioEditFile != tempSRSFile || scenarioEditNtcId != working_ntc_id)
            {
                scenarioEditFile = tempSRSFile;
                scenarioEditNtcId = working_ntc_id;
                ScenarioEditVM = new ScenarioEditViewModel(tempSRSFile, working_ntc_id);
            }
            else
                ScenarioEditVM.Reload();

            // An empty notice is only reported. Leaving the step is blocked later by
            // SaveScenariosV10.
            if (ScenarioEditVM.Scenarios.Count == 0)
                MessageBox.Show("This notice has no scenarios yet. Use 'Add' to create one.", "No scenarios", MessageBoxButton.OK, MessageBoxImage.Information);

            BindScenarioEditControl?.Invoke(ScenarioEditVM);
        }

        /// <returns>True if we can proceed (saved or user explicitly discarded). False — stay.</returns>
        private bool SaveScenariosV10()
        {
            // Without an editor there is nothing to save, so the step may be left.
            if (ScenarioEditVM == null) return true;
            // At least one scenario is required before moving on to linking.
            if (ScenarioEditVM.Scenarios.Count == 0)
            {
                MessageBox.Show("Create at least one scenario before continuing.", "No scenarios", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            // Only scenarios marked dirty are named in the prompt, for example "3 Uplink A, 5
            // Downlink".
            var dirty = ScenarioEditVM.Scenarios.Where(s => s.IsDirty).ToList();
            if (dirty.Count > 0)
            {
                string names = string.Join(", ", dirty.Select(s => string.Format("{0} {1}", s.ScenarioId, s.ScenarioName)));
                var res = MessageBox.Show(
                    "The following scenario(s) have unsaved changes:\r\n\r\n" + names +
                    "\r\n\r\nSave them before continuing?\r\n\r\n" +
                    "Yes - save and continue   |   No - discard changes and continue   |   Cancel - stay here",
                    "Unsaved changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                // Cancel stays, Yes saves all and stays only on failure, and No reloads from the
                // working copy to discard the edits.
                if (res == MessageBoxResult.Cancel) return false;
                if (res == MessageBoxResult.Yes)
                {
                    // On failure the editor's error text is shown when available, with a generic
                    // message otherwise.
                    if (!ScenarioEditVM.SaveAll())
                    {
                        MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenarios.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    ScenarioEditVM.Reload();
                }
            }
            return true;
        }

        /// <summary>
        /// V10 reuses the mask-linking load, because ReadMaskFile and PopulateTreeViewGroups branch
        /// on IsV10.
        /// </summary>
        private void AdvanceToLinkV10()
        {
            AdvanceToMasks();
        }

        /// <summary>
        /// Starts V10 validation on the working copy for working_ntc_id, then loads that notice's
        /// scenarios into the validation view model, in that order.
        /// </summary>
        private void AdvanceToValidationV10()
        {
            validationViewModelV10.ValidationStart(tempSRSFile, working_ntc_id);
            validationViewModelV10.InitV10Scenarios();
        }

        #endregion
    }
}
