/*
 * Drives a WPF step-by-step validation of one notice in an SRS database file before EPFD
 * preparation, holding the summary text, grid views and edit flags that each validation screen
 * binds to. ValidationStart must run first to store the file and notice ID that every Epfd call
 * receives. Each AdvanceTo* method runs one Epfd check, fills its grid and summary, and sets
 * val_error_page, and each Update* method saves edits and re-runs that check. When IsV10 is false,
 * screens follow the numeric tab order; when it is true, checks run per scenario loaded by
 * InitV10Scenarios and navigation follows V10Order. The slowest V10 checks run once in a modal
 * progress window and stay cached until the scenarios are reloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using EPFDPrepare.Services;
using Microsoft.Win32;
using System.Data;
using System.Threading;
using System.Text.RegularExpressions;

namespace EPFDPrepare
{

    public class ValidationViewModel : ViewModelBase
    {
        #region Boilerplate
        /// <summary>
        /// Status colours for the scenario buttons, picked by StatusBrushFor. Frozen brushes are
        /// read-only, so these static instances can be shared by every button and thread.
        /// </summary>
        private static readonly System.Windows.Media.Brush OkBrush =
            Frozen(System.Windows.Media.Color.FromRgb(46, 160, 67));
        private static readonly System.Windows.Media.Brush WarnBrush =
            Frozen(System.Windows.Media.Color.FromRgb(224, 160, 0));
        private static readonly System.Windows.Media.Brush BadBrush =
            Frozen(System.Windows.Media.Color.FromRgb(192, 32, 32));
        /// <summary>
        /// Used for buttons whose scenario is no longer loaded and for screens that have no
        /// per-scenario status.
        /// </summary>
        private static readonly System.Windows.Media.Brush NeutralBrush =
            System.Windows.Media.Brushes.Transparent;

        // Screen visiting order for V10 navigation; index into it by the stored tab number.
        private static readonly int[] V10Order = { Tab_Notice_Selection, Tab_Groups, Tab_Method, Tab_Pop, Tab_Nco, Tab_MASK, Tab_Frequencies, Tab_Coverage, Tab_Orbits, Tab_Summary };

        /// <summary>
        /// Set only by ValidationStart and passed to every Epfd call, so all screens validate the
        /// same file and notice.
        /// </summary>
        private string SRSFile;
        private int noticeID;
        /// <summary>
        /// NaN here means no value has been loaded; UpdatePop refuses to save while AverageDistance
        /// or Density is still NaN.
        /// </summary>
        private double avg_dist = double.NaN;
        private double density = double.NaN;
        /// <summary>
        /// Filled by Epfd.ValidatePopulation and used only in the PopulationUnrealistic warning
        /// text.
        /// </summary>
        private double num_es_ex = double.NaN;
        /// <summary>
        /// int.MinValue means not loaded; UpdatePop rejects any value below 1, so this must be
        /// replaced before a save.
        /// </summary>
        private int nbr_sat_td = int.MinValue;


        public ValidationViewModel()
        {
            uiSynchronizationContext = SynchronizationContext.Current;

            // Each command forwards to an Update* method, which itself picks the V10 or non-V10
            // branch at call time.
            UpdateGroupsCommand = new RelayCommand(
                action => this.UpdateGroups(action));

            UpdateMethodCommand = new RelayCommand(
                action => this.UpdateMethod(action));

            UpdatePopCommand = new RelayCommand(
                action => this.UpdatePop(action));

            UpdateOperCommand = new RelayCommand(
                action => this.UpdateOper(action));

            // Only these two method types exist; a stored method that matches neither leaves
            // SelectedMethod null, because of the lookups by Type in both method screens.
            allMethods = new ObservableCollection<MethodItem> { new MethodItem("Y"), new MethodItem("N") };
            OnPropertyChanged("AllMethods");
        }

        #endregion Boilerplate

        #region Tabs

        // Resource based named constants with indexes for managing Validation tab contents
        const int Tab_Notice_Selection = 0;
        /// <summary>
        /// Values double as positions on the non-V10 path, which steps with SelectedValTab++: 0
        /// notice, 1 mask, 2 groups, 3 method, 4 population, 5 NCO, 6 orbits, 7 summary.
        /// Frequencies (8) and Coverage (9) sit after Summary, so they are reached only through
        /// V10Order.
        /// </summary>
        const int Tab_MASK = 1;
        const int Tab_Groups = 2;
        const int Tab_Method = 3;
        const int Tab_Pop = 4;
        const int Tab_Nco = 5;
        const int Tab_Orbits = 6;
        const int Tab_Summary = 7;
        const int Tab_Frequencies = 8;
        const int Tab_Coverage = 9;
        #endregion Tabs

        #region Validation Groups
        /// <summary>
        /// Replaced with a new collection on every non-V10 groups validation; after
        /// AssignGroupViewDataGrid, GroupGridEntries refers to the same collection.
        /// </summary>
        public ObservableCollection<GroupItemElev> groupsEntries;
        private string groupErrorSummary;
        /// <summary>
        /// Set when the user declines to copy an elevation to the remaining groups, which stops
        /// further prompts until AdvanceToGroupsValidation clears it.
        /// </summary>
        private bool elevEntered = false;

        #region Properties
        public String GroupErrorSummary
        {
            get { return groupErrorSummary; }
            set
            {
                if (groupErrorSummary != value)
                {
                    groupErrorSummary = value;
                    OnPropertyChanged("GroupErrorSummary");
                }
            }
        }

        /// <summary>
        /// True when any row carries the edited flag; a list that was never loaded counts as having
        /// no edits.
        /// </summary>
        private bool GroupsEdited
        {
            get { return groupsEntries != null ? groupsEntries.Any(r => r.edited == true) : false; }
        }


        #endregion Properties

        #region Get/Set Group Resources
        /// <summary>
        /// Swaps the grid's source; only GroupsView raises a change notification, so bindings
        /// should go through the view, not GroupGridEntries.
        /// </summary>
        public void AssignGroupViewDataGrid(ObservableCollection<GroupItemElev> lst)
        {
            GroupGridEntries = lst;
            GroupsView = GetGroupGridCollectionView(lst);
            OnPropertyChanged("GroupsView");
        }

        public CollectionView GroupsView { get; private set; }

        public CollectionView GetGroupGridCollectionView(ObservableCollection<GroupItemElev> gridEntries)
        {
            // GetDefaultView returns the one shared default view for the collection, so every
            // caller that passes the same collection gets the same view object.
            return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
        }

        public ObservableCollection<GroupItemElev> GroupGridEntries { get; private set; } // Gets method linked to the underlying collection
        #endregion Get/Set Group Resources

        #region Group Validation
        /// <summary>
        /// Non-V10 groups screen. Epfd.ValidateGroups fills the new collection in place, and only
        /// its default outcome counts as a clean page.
        /// </summary>
        private void AdvanceToGroupsValidation()
        {
            if (isV10)
            {
                AdvanceToGroupsValidationV10();
                return;
            }
            // Validate Groups
            groupsEntries = new ObservableCollection<GroupItemElev>();
            Epfd.ValErrors valResult = Epfd.ValidateGroups(SRSFile, noticeID, groupsEntries);

            AssignGroupViewDataGrid(groupsEntries);
            // The page is marked as having errors first and is cleared only in the default case,
            // so every listed failure leaves the flag set.
            val_error_page = true;
            elevEntered = false;

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    GroupErrorSummary = "Fatal Error with the database. Problem reading groups table. Please, run SpaceCap to see the data is complete.";
                    break;
                case Epfd.ValErrors.GroupsMinElevationMissing:
                    GroupErrorSummary = "Error Found. Minimum elevation angle is missing for one or several records.";
                    break;
                default:
                    GroupErrorSummary = "Frequency groups are Ok. Press 'Continue'. You may also change elevation angle.";
                    val_error_page = false;
                    break;
            }
        }


        /// <summary>
        /// Offers to copy the first elevation the user enters to every group still missing one.
        /// Example: three rows with no MinElevation give a count of 3, so the question is asked and
        /// Yes fills all three; with one empty row left, nothing is asked.
        /// </summary>
        internal void FillElevationAngle(float elevation)
        {
            if (elevEntered)
                return;
            if (groupsEntries.Where(r => r.MinElevation == null).Count() > 1) //more than one row left, otherwise do not ask the question.
            {
                if (MessageBox.Show(String.Format("You have entered {0} for elevation angle. Do you want to use the same angle for the remaining groups?", elevation), "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    foreach (var row in GroupGridEntries.Where(r => r.MinElevation == null))
                        row.MinElevation = elevation;
                    // Rebuilding the view lets the grid show the values filled in above.
                    AssignGroupViewDataGrid(groupsEntries);
                }
                else
                {
                    // Remembers the refusal so that later edits on this screen do not ask again.
                    elevEntered = true;
                }
            }
        }

        public ICommand UpdateGroupsCommand { get; set; }

        /// <summary>
        /// Saves the group rows, clears their edit flags so GroupsEdited is false again, then
        /// re-runs validation so the summary reflects what was written.
        /// </summary>
        private void UpdateGroups(object parameter)
        {
            if (isV10)
            {
                UpdateGroupsV10();
                return;
            }
            Epfd.GroupsUpdate(SRSFile, groupsEntries);

            // Reset edits counters
            foreach (var grp in groupsEntries)
            {
                grp.edited = false;
            }

            AdvanceToGroupsValidation();
        }
        #endregion Group Validation

        #endregion Validation Groups

        #region Validation Mask
        /// <summary>
        /// Summary text for the mask screen, set from the status ValidateMask returns or, on the
        /// V10 path, from the per-scenario counts.
        /// </summary>
        private string maskErrorSummary;
        /// <summary>
        /// Replaced by the result of Epfd.ValidateMask on every non-V10 mask validation.
        /// </summary>
        private ObservableCollection<ValErrorItem> maskErrors;

        #region Properties
        public String MaskErrorSummary
        {
            get { return maskErrorSummary; }
            set
            {
                if (maskErrorSummary != value)
                {
                    maskErrorSummary = value;
                    OnPropertyChanged("MaskErrorSummary");
                }
            }
        }

        #endregion Properties

        #region Get/Set V8 Mask Error Resources

        /// <summary>
        /// Swaps the mask grid's source; only MaskErrorGridView raises a change notification.
        /// </summary>
        public void AssignMaskErrorDataGrid(ObservableCollection<ValErrorItem> lst)
        {
            MaskErrorGridEntries = lst;
            MaskErrorGridView = GetMaskErrorGridCollectionView(lst);
            OnPropertyChanged("MaskErrorGridView");
        }

        public CollectionView MaskErrorGridView { get; private set; }

        public CollectionView GetMaskErrorGridCollectionView(ObservableCollection<ValErrorItem> gridEntries)
        {
            return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
        }

        public ObservableCollection<ValErrorItem> MaskErrorGridEntries { get; private set; } // Gets method linked to the underlying collection
        #endregion Get/Set V8 Mask Error Resources

        #region Mask Validation
        /// <summary>
        /// Because this is async void, callers such as AdvanceV9Once carry on as soon as the await
        /// is reached, and the summary, grid and val_error_page are set only when ValidateMask
        /// finishes. The non-V10 skip loop always stops on Tab_MASK, so it does not depend on those
        /// values.
        /// </summary>
        async private void AdvanceToMaskValidation()
        {
            if (isV10)
            {
                AdvanceToMaskValidationV10();
                return;
            }
            maskErrors = new ObservableCollection<ValErrorItem>();
            bool maskCheckEnabled = false;
            Epfd.ValErrors valResult;


            // Yes checks the mask database too, No checks only the linking information. If a
            // database was opened before, Yes keeps it, No clears it so a new one is picked, and
            // Cancel turns the database check off.
            if (MessageBox.Show("Starting the validation of masks linking information. Do you want also to check mask database?", "Quesiton", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                maskCheckEnabled = true;
                if (!String.IsNullOrEmpty(Epfd.MaskFileSelected))
                {
                    MessageBoxResult res = MessageBox.Show("Mask database '" + Epfd.MaskFileSelected + "' was previously opened.\r\n\r\nDo you want to proceed with this database (Yes) or select another mask database (No)?", "Quesiton", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Cancel)
                        maskCheckEnabled = false;
                    if (res == MessageBoxResult.No)
                        Epfd.MaskFileSelected = String.Empty;
                }

                if (maskCheckEnabled && String.IsNullOrEmpty(Epfd.MaskFileSelected))
                {
                    // A null FileName after the dialog is treated as a cancelled selection, which
                    // turns the mask database check off instead of failing.
                    var dialog = new FileDialogViewModel { Extension = ".MDB", Filter = "MS Access Files (*.mdb)|*.mdb", FileName = "*.mdb", Title = "Select mask database", Multiselect = false };
                    dialog.OpenCommand.Execute(null);
                    if (dialog.FileName == null)
                        maskCheckEnabled = false;
                    else
                        Epfd.MaskFileSelected = dialog.FileName;
                }
            }

            // Switch the UI so that the user cannot try to re-run validation while it is already running
            // Restore UI control state after validation has completed
            this.ControlsEnabled = false;
            (maskErrors, valResult) = await Epfd.ValidateMask(SRSFile, noticeID, maskCheckEnabled);
            // Controls come back only after the awaited result is in, so the user cannot start a
            // second run while one is in progress.
            this.ControlsEnabled = true;

            // Assumed to be an error page until the switch below proves otherwise.
            val_error_page = true;

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    MaskErrorSummary = "Fatal Error with the database. Problem reading mask tables. Please, go back and establish mask tables.";
                    break;
                case Epfd.ValErrors.MaskNoMaskInfo:
                    MaskErrorSummary = "Fatal Error. No mask_info table is present. Please, go back and establish mask tables.";
                    break;
                case Epfd.ValErrors.MaskFatalerror:
                    MaskErrorSummary = "Fatal Error(s) found. Please see the messages below for details.";
                    break;
                case Epfd.ValErrors.MaskError:
                    MaskErrorSummary = "Error(s) found. These errors maybe reviewed in 'PFD/EIRP Mask Operations' Dialog. Please see the messages below for details.";
                    break;
                case Epfd.ValErrors.MaskWarning:
                    MaskErrorSummary = "Please see the warning messages below.";
                    break;
                default:
                    // An unknown status with messages still counts as an error page; only an empty
                    // list clears the flag.
                    if (maskErrors.Count > 0)
                        MaskErrorSummary = "Please see the messages below for issues found.";
                    else
                    {
                        MaskErrorSummary = "Masks tables are Ok. Press 'Continue'";
                        val_error_page = false;
                    }
                    break;
            }

            // Assigned last, so the grid shows the list returned by the completed validation.
            AssignMaskErrorDataGrid(maskErrors);
        }
        #endregion Mask Validation

        #endregion Validation Mask

        #region Validation Method

        private ObservableCollection<MethodItem> allMethods;
        /// <summary>
        /// Always the Y and N items created in the constructor; replacing the collection would
        /// break the lookups by Type.
        /// </summary>
        public ObservableCollection<MethodItem> AllMethods
        {
            get { return allMethods; }
            set { allMethods = value; OnPropertyChanged("AllMethods"); }
        }

        private MethodItem selectedMethod;
        /// <summary>
        /// The reference check means selecting the same item again does nothing and shows no
        /// warning. Any new assignment of the N item shows the message, including the one made when
        /// a stored method of N is loaded onto the screen.
        /// </summary>
        public MethodItem SelectedMethod { 
            get {
                return selectedMethod;
            }
            set {
                if (object.ReferenceEquals(selectedMethod, value))
                    return;

                if (value != null && value.Type.Equals("N")) // Warn if user selects satellite-based exclusion
                    MessageBox.Show("Please note that satellite-based exclusion method is not widely used.");

                selectedMethod = value; OnPropertyChanged("SelectedMethod");
            } }

        private string methodErrorSummary;
        public string MethodErrorSummary
        {
            get { return methodErrorSummary; }
            set { if (methodErrorSummary == value) return; methodErrorSummary = value; OnPropertyChanged("MethodErrorSummary"); }
        }

        /// <summary>
        /// Starts at 0; UpdateMethod refuses to save while this is NaN.
        /// </summary>
        private float exclusionAngle;
        public float ExclusionAngle
        {
            get { return exclusionAngle; }
            set { if (exclusionAngle == value) return; exclusionAngle = value; OnPropertyChanged("ExclusionAngle"); }
        }

        #region Method Validation
        /// <summary>
        /// Non-V10 method screen. The empty method and NaN angle tell apart the values that
        /// ValidateMethod did not fill through its ref parameters.
        /// </summary>
        private void AdvanceToMethodValidation()
        {
            if (isV10)
            {
                AdvanceToMethodValidationV10();
                return;
            }
            string method = "";
            float angle = float.NaN;
            Epfd.ValErrors valResult = Epfd.ValidateMethod(SRSFile, noticeID, ref method, ref angle);

            SelectedMethod = allMethods.Where(r => r.Type.Equals(method)).FirstOrDefault();
            // A NaN angle means none is stored, so the previous ExclusionAngle stays on screen for
            // the user to edit.
            if (!float.IsNaN(angle))
                ExclusionAngle = angle;

            val_error_page = true;

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    MethodErrorSummary = "Fatal Error with the database. Problem reading Non_geo table. Please, run SpaceCap to see the data is complete.";
                    break;
                case Epfd.ValErrors.Non_Geo_Not_exist:
                    MethodErrorSummary = "Fatal Error. No record is present in Non_geo table for the selected Notice ID. Please, run SpaceCap to see the data is complete.";
                    break;
                case Epfd.ValErrors.MethodInvalid:
                    MethodErrorSummary = "Error Found. Invalid exclusion zone method or no exclusion zone method is indicated. Flag should indicate the type of zone: if the exclusion zone angle is the angle alpha [Y] or the angle X [N]. If other exclusion zone method is used, please indicate [Y] for exclusion zone method and 0 for exclusion zone angle.";
                    break;
                case Epfd.ValErrors.MethodNoExclusionAngle:
                    MethodErrorSummary = "Error Found. No exclusion angle is provided. Please provide exclusion angle below.";
                    break;
                default:
                    MethodErrorSummary = "Exclusion zone method is Ok. Press 'Continue'";
                    val_error_page = false;
                    break;
            }
        }

        public ICommand UpdateMethodCommand { get; set; }

        /// <summary>
        /// The NaN check runs before the V10 branch, so both paths refuse an invalid angle;
        /// afterwards the screen is re-validated from what was saved.
        /// </summary>
        private void UpdateMethod(object parameter)
        {
            if (float.IsNaN(ExclusionAngle))
            {
                MessageBox.Show("Invalid angle value.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (isV10)
            {
                UpdateMethodV10();
                return;
            }
            // With no method selected, Y is stored, as on the V10 path.
            Epfd.MethodUpdate(SRSFile, noticeID, SelectedMethod?.Type ?? "Y", ExclusionAngle);
            AdvanceToMethodValidation();
        }

        #endregion Method Validation

        #endregion Validation Method

        #region Validation NCO        
        /// <summary>
        /// Bound to whether the NCO grid can be edited; switched off only when the table cannot be
        /// read.
        /// </summary>
        private bool allowOperEdit;
        public bool AllowOperEdit
        {
            get { return allowOperEdit; }
            set { if (allowOperEdit == value) return; allowOperEdit = value; OnPropertyChanged("AllowOperEdit"); }
        }

        private string operErrorSummary;
        public String OperErrorSummary
        {
            get { return operErrorSummary; }
            set
            {
                if (operErrorSummary != value)
                {
                    operErrorSummary = value;
                    OnPropertyChanged("OperErrorSummary");
                }
            }
        }

        /// <summary>
        /// Used only by V10 navigation to offer saving NCO edits before leaving the screen.
        /// </summary>
        private bool OperEdited
        {
            get { return operEntries != null ? operEntries.Any(r => r.edited == true) : false; }
        }

        /// <summary>
        /// Rebuilt on every NCO validation; the grid and the save routines work on whatever
        /// collection is current.
        /// </summary>
        public ObservableCollection<OperItem> operEntries;

        #region Get/Set Oper Resources
        /// <summary>
        /// Swaps the NCO grid's source; only OperView raises a change notification.
        /// </summary>
        public void AssignOperViewDataGrid(ObservableCollection<OperItem> lst)
        {
            OperGridEntries = lst;
            OperView = GetOperGridCollectionView(lst);
            OnPropertyChanged("OperView");
        }

        public CollectionView OperView { get; private set; }

        public CollectionView GetOperGridCollectionView(ObservableCollection<OperItem> gridEntries)
        {
            return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
        }

        public ObservableCollection<OperItem> OperGridEntries { get; private set; } // Gets method linked to the underlying collection

        #endregion Get/Set Oper Resources

        #region Oper Validation

        /// <summary>
        /// Non-V10 NCO screen. Editing is allowed by default so the user can fix or enter ranges; a
        /// missing table still allows entry, while a database failure turns it off.
        /// </summary>
        private void AdvanceToOperValidation()
        {
            if (isV10)
            {
                AdvanceToOperValidationV10();
                return;
            }
            operEntries = new ObservableCollection<OperItem>();
            Epfd.ValErrors valResult = Epfd.ValidateOper(SRSFile, noticeID, operEntries);
            val_error_page = true;
            AssignOperViewDataGrid(operEntries);
            AllowOperEdit = true;

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    OperErrorSummary = "Fatal Error with the database. Problem reading sat_oper table. Please, run SpaceCap to see the data is complete.";
                    AllowOperEdit = false;
                    break;
                case Epfd.ValErrors.OperNoRecords:
                    OperErrorSummary = "Fatal Error. No record is present in sat_oper table for the selected Notice ID. Please, enter the data below.";
                    break;
                case Epfd.ValErrors.OperMissingSat:
                    OperErrorSummary = "Error Found. No number of satellites are given for one or several records.";
                    break;
                case Epfd.ValErrors.OperOverlap:
                    OperErrorSummary = "Error Found. Overlapping latitude ranges found. Latitude ranges should not overlap.";
                    break;
                case Epfd.ValErrors.OperWrongOrder:
                    OperErrorSummary = "Error Found. Lat_fr should be less than Lat_to.";
                    break;
                case Epfd.ValErrors.OperWhiteRanges:
                    OperErrorSummary = "Error Found. White spaces found in latitude range -90 to 90. Table should cover whole latitude range.";
                    break;
                default:
                    OperErrorSummary = "Operational latitudes are Ok. Press 'Continue'";
                    val_error_page = false;
                    break;
            }
        }

        public ICommand UpdateOperCommand { get; set; }

        /// <summary>
        /// Saves the NCO rows, clears their edit flags, then re-validates so the summary matches
        /// the saved table.
        /// </summary>
        private void UpdateOper(object parameter)
        {
            if (isV10)
            {
                UpdateOperV10();
                return;
            }
            Epfd.OperUpdate(SRSFile, noticeID, operEntries);

            // Reset edits counters
            foreach (var op in operEntries)
            {
                op.edited = false;
            }
            AdvanceToOperValidation();
        }
        #endregion Oper Validation

        #endregion Validation NCO

        #region Validation Orbit and Phase
        /// <summary>
        /// Summary text for the orbit and phase screen on both paths.
        /// </summary>
        private string orbitErrorSummary;
        public String OrbitErrorSummary
        {
            get { return orbitErrorSummary; }
            set
            {
                if (orbitErrorSummary != value)
                {
                    orbitErrorSummary = value;
                    OnPropertyChanged("OrbitErrorSummary");
                }
            }
        }

        /// <summary>
        /// Replaced by each non-V10 orbit validation and filled in place by Epfd.ValidateOrbit.
        /// </summary>
        private ObservableCollection<OrbitErrorItem> orbitErrors;

        #region Get/Set Orbit Error Resources
        /// <summary>
        /// Swaps the orbit grid's source; only OrbitErrorGridView raises a change notification.
        /// </summary>
        public void AssignOrbitErrorDataGrid(ObservableCollection<OrbitErrorItem> lst)
        {
            OrbitErrorGridEntries = lst;
            OrbitErrorGridView = GetOrbitErrorGridCollectionView(lst);
            OnPropertyChanged("OrbitErrorGridView");
        }

        public CollectionView OrbitErrorGridView { get; private set; }

        public CollectionView GetOrbitErrorGridCollectionView(ObservableCollection<OrbitErrorItem> gridEntries)
        {
            return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
        }

        public ObservableCollection<OrbitErrorItem> OrbitErrorGridEntries { get; private set; } // Gets method linked to the underlying collection
        #endregion Get/Set Orbit Error Resources

        #region Orbit and Phase Validation
        /// <summary>
        /// Non-V10 orbit and phase screen; the grid is assigned before the switch so messages show
        /// whatever the outcome.
        /// </summary>
        private void AdvanceToOrbitValidation()
        {
            if (isV10)
            {
                AdvanceToOrbitValidationV10();
                return;
            }
            orbitErrors = new ObservableCollection<OrbitErrorItem>();
            Epfd.ValErrors valResult = Epfd.ValidateOrbit(SRSFile, noticeID, orbitErrors);
            val_error_page = true;

            AssignOrbitErrorDataGrid(orbitErrors);

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    OrbitErrorSummary = "Fatal Error with the database. Problem reading sat_oper table. Please, run SpaceCap to see the data is complete.";
                    break;
                case Epfd.ValErrors.OrbitNoOrbitRecords:
                    OrbitErrorSummary = "Fatal Error. No records is present in Orbit table for the selected Notice ID. Please, run SpaceCap to check the data is complete.";
                    break;
                case Epfd.ValErrors.OrbitNoPhaseRecords:
                    OrbitErrorSummary = "Fatal Error. No records is present in Phase table for the selected Notice ID. Please, run SpaceCap to check the data is complete.";
                    break;
                case Epfd.ValErrors.OrbitErrors:                    
                    OrbitErrorSummary = "Error(s) Found (see below). Please, run the SpaceCap to check the data is complete.";                    
                    break;
                default:
                    OrbitErrorSummary = "Orbit and Phase tables are Ok. Press 'Continue'";
                    val_error_page = false;                                     
                    break;
            }
        }

        #endregion Orbit and Phase Validation

        #endregion Validation Orbit and Phase

        #region Validation Population
        private string populationErrorSummary;		
		/// <summary>
		/// Population fields can be edited unless the non-geo record is unreadable or missing, or
		/// the filing has no uplink.
		/// </summary>
		private bool allowPopEdit;
        public bool AllowPopEdit
        {
            get { return allowPopEdit; }
            set { if (allowPopEdit == value) return; allowPopEdit = value; OnPropertyChanged("AllowPopEdit"); }
        }

        public String PopulationErrorSummary
        {
            get { return populationErrorSummary; }
            set
            {
                if (populationErrorSummary != value)
                {
                    populationErrorSummary = value;
                    OnPropertyChanged("PopulationErrorSummary");
                }
            }
        }

        /// <summary>
        /// Backs the avg_dist field that ValidatePopulation and PopulationUpdate read and write
        /// directly.
        /// </summary>
        public double AverageDistance {
            get {
                return avg_dist;
            }
            set
            {
                if (avg_dist != value)
                {
                    avg_dist = value;
                    OnPropertyChanged("AverageDistance");
                }
            } }

        public double Density
        {
            get
            {
                return density;
            }
            set
            {
                if (density != value)
                {
                    density = value;
                    OnPropertyChanged("Density");
                }
            }
        }

        public int NbrSatTd
        {
            get
            {
                return nbr_sat_td;
            }
            set
            {
                if (nbr_sat_td != value)
                {
                    nbr_sat_td = value;
                    OnPropertyChanged("NbrSatTd");
                }
            }
        }

        #region Population Validation
        /// <summary>
        /// Non-V10 population screen. ValidatePopulation writes the backing fields through ref
        /// parameters, which skips the property setters, so change notifications are raised by hand
        /// after the call. The values are reset to 0 first so that values left from earlier do not
        /// remain when nothing is written.
        /// </summary>
        private void AdvanceToPopulationValidation()
        {
            if (isV10)
            {
                AdvanceToPopulationValidationV10();
                return;
            }
            avg_dist = 0;
            density = 0;
            num_es_ex = Double.NaN;
            nbr_sat_td = 0;
            Epfd.ValErrors valResult = Epfd.ValidatePopulation(SRSFile, noticeID, ref avg_dist, ref density, ref nbr_sat_td, ref num_es_ex);
            AllowPopEdit = true;
            OnPropertyChanged("AverageDistance");
            OnPropertyChanged("Density");
            OnPropertyChanged("NbrSatTd");
            val_error_page = true;

            switch (valResult)
            {
                case Epfd.ValErrors.DBFailure:
                    PopulationErrorSummary = "Fatal Error with the database. Problem reading Non_geo table. Please, run SpaceCap to see the data is complete.";
                    AllowPopEdit = false;
                    break;
                case Epfd.ValErrors.Non_Geo_Not_exist:
                    PopulationErrorSummary = "Fatal Error. No record is present in Non_geo table for the selected Notice ID. Please, run SpaceCap to see the data is complete.";
                    AllowPopEdit = false;
                    break;
                // No uplink means nothing to validate, so this is neither an error page nor
                // editable.
                case Epfd.ValErrors.PopulationNoUplink:
                    PopulationErrorSummary = "It appears no uplink is present in the filing. No validation is needed.";
                    AllowPopEdit = false;
                    val_error_page = false;
                    break;
                case Epfd.ValErrors.PopulationNoDensity:
                    PopulationErrorSummary = "Error Found. Density is not provided.";
                    AllowPopEdit = true;
                    break;
                case Epfd.ValErrors.PopulationDensityHigh:
                    PopulationErrorSummary = "For given value of avg_dist=0 only density of 1 is accepted. However indicated density is greater than 1. If you want to indicate a special case of single earth station located in GSO boresight, please set density to 1.";
                    AllowPopEdit = true;
                    val_error_page = true;
                    break;
                case Epfd.ValErrors.PopulationNoAvgDist:
                    PopulationErrorSummary = "Error Found. Average distance is not provided.";
                    AllowPopEdit = true;
                    break;
                case Epfd.ValErrors.PopulationNoNbrSatTD:
                    PopulationErrorSummary = "Error Found. No Maximum number of co-frequency tracked non-geostationary satellites receiving simultaneously - nbr_sat_td (A.4.b.7.a) is not provided.";
                    AllowPopEdit = true;
                    break;                    
                // Reported as a warning: val_warning_page stops the show-only-issues loop here
                // without counting as an error. num_es_ex supplies the example count in the
                // message.
                case Epfd.ValErrors.PopulationUnrealistic:
                    PopulationErrorSummary = "The number of earth stations transmitting at the same time on the same frequency appears to be too high. In example area of the circle with R=1000km the number is " + num_es_ex.ToString() + ". You may wish to review the figure.";
                    AllowPopEdit = true;
                    val_error_page = false;
                    val_warning_page = true;                    
                    break;
                default:
                    PopulationErrorSummary = "Population data is Ok. Press 'Continue'";
                    AllowPopEdit = true;
                    val_error_page = false;
                    break;
            }
        }

        public ICommand UpdatePopCommand { get; set; }

        /// <summary>
        /// Checks run in order and stop at the first failure. Example: after a validation that left
        /// NbrSatTd at its reset value of 0, the satellites check rejects the save. The checks come
        /// before the V10 branch, so both paths enforce them.
        /// </summary>
        private void UpdatePop(object parameter)
        {
            if (Double.IsNaN(AverageDistance))
            {
                MessageBox.Show("Invalid avg_dist value.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (Double.IsNaN(Density))
            {
                MessageBox.Show("Invalid density value.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (NbrSatTd< 1)
            {
                MessageBox.Show("Invalid number of satellites value.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (isV10)
            {
                UpdatePopulationV10();
                return;
            }
            Epfd.PopulationUpdate(SRSFile, noticeID, avg_dist, density, nbr_sat_td);
            AdvanceToPopulationValidation();
        }
        #endregion Population Validation
		#endregion Validation Population

        /// <summary>
        /// Chooses between the per-scenario V10 branch and the single-notice branch in every
        /// AdvanceTo* and Update* method and in navigation.
        /// </summary>
        private bool isV10;
        public bool IsV10
        {
            get { return isV10; }
            set { if (isV10 == value) return; isV10 = value; OnPropertyChanged("IsV10"); }
        }

        #region V10 frequency display
        /// <summary>
        /// On by default, so the forward navigation on both paths skips screens that have nothing
        /// to report.
        /// </summary>
        private bool onlyShowIssues = true;
        public bool OnlyShowIssues {
            get { return onlyShowIssues; }
            set { if (onlyShowIssues == value) return; onlyShowIssues = value; OnPropertyChanged("OnlyShowIssues"); }
        }

        /// <summary>True if the given screen has anything to show in limited mode - a bad status, a
        /// warning, or items on a summary screen - so "show only issues" works everywhere.</summary>
        private bool ScreenHasIssues(int valTab)
        {
            switch (valTab)
            {
                case Tab_Groups:   return v10Scenarios.Any(s => Epfd.ValidateScenarioFreqElev(s).Items.Count > 0);
                case Tab_Method:   return v10Scenarios.Any(s => Epfd.ValidateScenarioMethod(s).Items.Count > 0);
                case Tab_Pop:      return v10Scenarios.Any(s => Epfd.ValidateScenarioPopulation(s).Items.Count > 0);
                case Tab_Nco:      return v10Scenarios.Any(s => Epfd.ValidateScenarioNco(s).Items.Count > 0);
                case Tab_MASK:     return MaskResult().Any(kv => kv.Value.Items.Count > 0);
                case Tab_Frequencies: return OverlapResult().Any(kv => kv.Value.Items.Count > 0);
                case Tab_Coverage: return CoverageResult().Count > 0;
                case Tab_Orbits: return Epfd.ValidateOrbitsV10Status(SRSFile, noticeID).Items.Count > 0;
                default:           return true;   // Notices, Summary: always shown
            }
        }
        #endregion

        #region V10
        /// <summary>
        /// Scenarios loaded from the file. The buttons in Scenarios are built from this list only
        /// by InitV10Scenarios, so after ReloadV10Scenarios they are matched back by scenario ID.
        /// </summary>
        private List<ScenarioEdit> v10Scenarios = new List<ScenarioEdit>();
        public ObservableCollection<ScenarioButtonVM> Scenarios { get; } = new ObservableCollection<ScenarioButtonVM>();
        /// <summary>
        /// 0 when no scenario is loaded; SelectedScenario is then null and each V10 screen shows
        /// its no-scenario text.
        /// </summary>
        private short selectedScenarioId;
        public short SelectedScenarioId { get { return selectedScenarioId; } }
        internal ScenarioEdit SelectedScenario => v10Scenarios.FirstOrDefault(s => s.ScenarioId == selectedScenarioId);

        // Cached per-scenario check results so a tab switch doesn't recompute them.
        // Cleared in InitV10Scenarios / ReloadV10Scenarios, when the underlying data changes.
        private Dictionary<short, Epfd.ScenarioCheck> _maskCache;
        private Dictionary<short, Epfd.ScenarioCheck> _overlapCache;
        private List<string> _coverageCache;

        /// <summary>
        /// Used by the static brush fields above.
        /// </summary>
        private static System.Windows.Media.Brush Frozen(System.Windows.Media.Color c)
        { var b = new System.Windows.Media.SolidColorBrush(c); b.Freeze(); return b; }
        /// <summary>
        /// Failure wins over warnings: a check that is not Ok is red even if it also has warnings,
        /// an Ok check with warnings is amber, otherwise green.
        /// </summary>
        private static System.Windows.Media.Brush StatusBrushFor(Epfd.ScenarioCheck c)
            => !c.Ok ? BadBrush : (c.HasWarning ? WarnBrush : OkBrush);
        /// <summary>
        /// Setting the caches to null makes the next MaskResult, OverlapResult or CoverageResult
        /// call recompute them.
        /// </summary>
        private void ClearHeavyCaches()
        {
            _maskCache = null; _overlapCache = null; _coverageCache = null;
        }

        /// <summary>Scenario mask-linkage results, computed once (with a progress indicator) and reused
        /// by both the Mask tab and the scenario-status → tab chain. Avoids re-running the mask query
        /// on tab change and freezing the UI.</summary>
        private Dictionary<short, Epfd.ScenarioCheck> MaskResult()
        {
            // Keyed by ScenarioId, so ToDictionary throws if two loaded scenarios share an ID.
            // Only the first call after a cache clear shows the progress window.
            return _maskCache ?? (_maskCache = WithProgress("Validating mask links...",
                () => v10Scenarios.ToDictionary(s => s.ScenarioId, s => Epfd.ValidateScenarioMaskStatus(SRSFile, noticeID, s))));
        }
        /// <summary>Scenario frequency/direction overlap results, computed once with a progress
        /// indicator and shared by the Frequencies tab and the issue-navigation chain.</summary>
        private Dictionary<short, Epfd.ScenarioCheck> OverlapResult()
        {
            // Computed for all scenarios at once; the grouping by scenario comes from Epfd.
            return _overlapCache ?? (_overlapCache = WithProgress("Checking scenario frequency overlaps...",
                () => Epfd.ValidateScenarioFreqOverlap(SRSFile, noticeID)));
        }
        /// <summary>Coverage warning strings, computed once. Checks both directions:
        /// any GSO-FSS limit band not covered by any scenario, and any scenario band not
        /// within an applicable limit. Wrapped in a progress indicator - this is the heaviest check.</summary>
        private List<string> CoverageResult()
        {
            // Builds one line per finding. Example: an uncovered limit with Direction up, Min
            // 14000, Max 14500 and no RR reference gives "up limit 14000-14500 MHz is not covered
            // by any scenario frequency record." Extra bands are listed whatever their Covered
            // flag.
            return _coverageCache ?? (_coverageCache = WithProgress("Checking coverage of applicable limits...",
                () => {
                    var entries = Epfd.ValidateScenarioLimitCoverageFull(SRSFile, noticeID);
                    var w = new List<string>();
                    foreach (var c in entries.Where(x => !x.IsExtraBand && !x.Covered))
                        w.Add(string.Format("{0} limit {1}-{2} MHz{3} is not covered by any scenario frequency record.",
                            c.Direction, c.Min, c.Max, string.IsNullOrWhiteSpace(c.RrReference) ? "" : " (" + c.RrReference + ")"));
                    foreach (var c in entries.Where(x => x.IsExtraBand))
                        w.Add(string.Format("Scenario {0}: {1} band {2}-{3} MHz is not subject to any applicable EPFD limit.",
                            c.ScenarioId, c.Direction, c.Min, c.Max));
                    return w;
                }));
        }

        /// <summary>Run <paramref name="work"/> on a background thread while a modal progress window
        /// is shown. The work must only touch data - never the UI.</summary>
        private T WithProgress<T>(string status, System.Func<T> work)
        {
            T result = default(T);
            System.Exception err = null;
            var pr = new ProgressWaitWindow { Status = status };

            pr.Loaded += (snd, e) => {
                System.Threading.Tasks.Task.Run(() => { try { result = work(); } catch (System.Exception ex) { err = ex; } })
                    .ContinueWith(_ => pr.Dispatcher.BeginInvoke(new System.Action(pr.Close)));
            };
            pr.ShowDialog();
            if (err != null) throw err;
            return result;
        }

        /// <summary>
        /// Created once, on the first InitV10Scenarios, and bound to the V10 minimum elevation
        /// Update button.
        /// </summary>
        public ICommand UpdateMinElevCommand { get; private set; }

        /// <summary>
        /// Needs ValidationStart to have set the file and notice. Rebuilds the buttons from the
        /// loaded scenarios, drops cached results, and selects the first scenario, or ID 0 when
        /// there are none.
        /// </summary>
        internal void InitV10Scenarios()
        {
            if (UpdateMinElevCommand == null)
                UpdateMinElevCommand = new Services.RelayCommand(_ => UpdateGroupsV10());
            v10Scenarios = Epfd.LoadScenarios(SRSFile, noticeID);
            ClearHeavyCaches();
            Scenarios.Clear();
            foreach (var s in v10Scenarios)
                Scenarios.Add(new ScenarioButtonVM(s.ScenarioId, s.ScenarioName, id => SelectScenario(id)));
            selectedScenarioId = v10Scenarios.FirstOrDefault()?.ScenarioId ?? 0;
            foreach (var sb in Scenarios)
                sb.IsSelected = sb.ScenId == selectedScenarioId;
        }

        /// <summary>
        /// Marks the chosen button and repopulates the current screen for that scenario. Screens
        /// that do not depend on the selection keep their content.
        /// </summary>
        private void SelectScenario(short id)
        {
            selectedScenarioId = id;
            foreach (var sb in Scenarios)
                sb.IsSelected = sb.ScenId == id;
            ReloadCurrentScreenForScenario();

        }

        /// <summary>
        /// Only the per-scenario screens are listed; for any other tab selection change has no
        /// effect on content.
        /// </summary>
        private void ReloadCurrentScreenForScenario()
        {
            switch (SelectedValTab)
            {
                case Tab_Groups: AdvanceToGroupsValidation(); break;
                case Tab_Method: AdvanceToMethodValidation(); break;
                case Tab_Pop: AdvanceToPopulationValidation(); break;
                case Tab_Nco: AdvanceToOperValidation(); break;
                case Tab_MASK: AdvanceToMaskValidation(); break;
            }
        }

        /// <summary>
        /// Colours each scenario button with its result for the given screen. Buttons whose
        /// scenario is gone are neutral, and screens with no per-scenario verdict make all buttons
        /// neutral. The mask case reads the cache, so it may open the progress window the first
        /// time.
        /// </summary>
        internal void RefreshScenarioStatuses(int valTab)
        {
            if (!isV10) return;
            foreach (var sb in Scenarios)
            {
                var s = v10Scenarios.FirstOrDefault(x => x.ScenarioId == sb.ScenId);
                if (s == null) { sb.StatusBrush = NeutralBrush; continue; }
                Epfd.ScenarioCheck c;
                switch (valTab)
                {
                    case Tab_Groups: c = Epfd.ValidateScenarioFreqElev(s); break;
                    case Tab_Method: c = Epfd.ValidateScenarioMethod(s); break;
                    case Tab_Pop: c = Epfd.ValidateScenarioPopulation(s); break;
                    case Tab_Nco: c = Epfd.ValidateScenarioNco(s); break;
                    // A scenario missing from the cached mask results gets a fresh ScenarioCheck
                    // to colour from.
                    case Tab_MASK: { var mr = MaskResult(); c = mr.TryGetValue(sb.ScenId, out var ch) ? ch : new Epfd.ScenarioCheck(); break; }
                    default: sb.StatusBrush = NeutralBrush; continue;   // Tab_Summary / Coverage - in-scenario red/green not applicable
                }
                sb.StatusBrush = StatusBrushFor(c);
            }
        }

        /// <summary>
        /// Reloads after a save so checks use what is in the file. The selection is kept when that
        /// scenario still exists, otherwise it moves to the first scenario or 0. The buttons are
        /// not rebuilt.
        /// </summary>
        internal void ReloadV10Scenarios()
        {
            var sel = selectedScenarioId;
            v10Scenarios = Epfd.LoadScenarios(SRSFile, noticeID);
            ClearHeavyCaches();
            if (!v10Scenarios.Any(s => s.ScenarioId == sel))
                selectedScenarioId = v10Scenarios.FirstOrDefault()?.ScenarioId ?? 0;
        }
        #endregion V10

        #region V10 Exclusion Methods
        /// <summary>
        /// V10 method screen for the selected scenario; a scenario with no stored angle leaves the
        /// previous ExclusionAngle on screen.
        /// </summary>
        private void AdvanceToMethodValidationV10()
        {
            var s = SelectedScenario;
            if (s == null) { MethodErrorSummary = "No scenario selected."; val_error_page = false; return; }
            SelectedMethod = allMethods.Where(r => r.Type.Equals(s.FXZone)).FirstOrDefault();
            if (s.XZone.HasValue)
                ExclusionAngle = (float)s.XZone.Value;
            var chk = Epfd.ValidateScenarioMethod(s);
            val_error_page = !chk.Ok;
            MethodErrorSummary = chk.Summary("Exclusion zone method is Ok. Press 'Continue'.");
            RefreshScenarioStatuses(Tab_Method);
        }

        /// <summary>
        /// Writes the method, or Y when none is selected, and the angle into the selected scenario,
        /// then saves. The scenarios are reloaded and the screen re-validated whether or not the
        /// save succeeded.
        /// </summary>
        private void UpdateMethodV10()
        {
            var s = SelectedScenario; if (s == null) return;
            s.FXZone = SelectedMethod?.Type ?? "Y";
            s.XZone = ExclusionAngle;
            if (!Epfd.SaveScenario(SRSFile, noticeID, s))
                MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            ReloadV10Scenarios();
            AdvanceToMethodValidationV10();
        }
        #endregion

        #region V10 Population
        /// <summary>
        /// Missing scenario values show as 0, so a scenario without NbrSatTd cannot be saved until
        /// the user enters at least 1.
        /// </summary>
        private void AdvanceToPopulationValidationV10()
        {
            var s = SelectedScenario;
            if (s == null) { PopulationErrorSummary = "No scenario selected."; AllowPopEdit = false; val_error_page = false; return; }
            AverageDistance = s.AvgDist ?? 0;
            Density = s.Density ?? 0;
            NbrSatTd = s.NbrSatTd ?? 0;
            OnPropertyChanged("AverageDistance"); OnPropertyChanged("Density"); OnPropertyChanged("NbrSatTd");
            // Uplink ranges decide both whether fields can be edited and which summary is shown.
            AllowPopEdit = s.UpFreqRanges.Count > 0;   // nothing to validate/fill when there's no uplink
            var chk = Epfd.ValidateScenarioPopulation(s);
            val_error_page = !chk.Ok;
            PopulationErrorSummary = s.UpFreqRanges.Count == 0
                ? "This scenario has no uplink frequencies, so earth-station population is not required."
                : chk.Summary("Population data is Ok. Press 'Continue'.");
            RefreshScenarioStatuses(Tab_Pop);
        }

        /// <summary>
        /// Copies the screen values into the selected scenario and saves, then reloads and
        /// re-validates whatever the save result.
        /// </summary>
        private void UpdatePopulationV10()
        {
            var s = SelectedScenario; if (s == null) return;
            s.AvgDist = AverageDistance;
            s.Density = Density;
            s.NbrSatTd = NbrSatTd;
            if (!Epfd.SaveScenario(SRSFile, noticeID, s))
                MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            ReloadV10Scenarios();
            AdvanceToPopulationValidationV10();
        }
        #endregion V10 Population

        #region V10 NCO
        /// <summary>
        /// Builds the NCO grid from the selected scenario's ranges. The edit flags are cleared
        /// after the rows are built so OperEdited reports only changes made after loading.
        /// </summary>
        private void AdvanceToOperValidationV10()
        {
            var s = SelectedScenario;
            operEntries = new ObservableCollection<OperItem>();
            if (s != null)
                foreach (var r in s.NcoRanges)
                    operEntries.Add(new OperItem { Lat__fr = (float)r.LatFr, Lat__to = (float)r.LatTo, Nbr__op__sat = r.NbrOpSat });
            foreach (var r in operEntries) r.edited = false;
            AssignOperViewDataGrid(operEntries);
            AllowOperEdit = s != null;
            var chk = s == null ? null : Epfd.ValidateScenarioNco(s);
            val_error_page = chk != null && !chk.Ok;
            OperErrorSummary = chk == null ? "No scenario selected." : chk.Summary("Operational latitudes are Ok. Press 'Continue'.");
            RefreshScenarioStatuses(Tab_Nco);
        }

        /// <summary>
        /// Replaces the scenario's ranges with the grid rows. A blank bound is stored as the end of
        /// the latitude range and a blank count as 0; for example a row with only Lat_fr 30 and 5
        /// satellites is saved as 30 to 90 with 5.
        /// </summary>
        private void UpdateOperV10()
        {
            var s = SelectedScenario; if (s == null) return;
            s.NcoRanges.Clear();
            foreach (var r in operEntries)
                s.NcoRanges.Add(new NcoRangeEdit { LatFr = r.Lat__fr ?? -90, LatTo = r.Lat__to ?? 90, NbrOpSat = r.Nbr__op__sat ?? 0 });
            if (!Epfd.SaveScenario(SRSFile, noticeID, s))
                MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Clears the flags so navigation does not offer to save these rows again.
            foreach (var r in operEntries) r.edited = false;
            ReloadV10Scenarios();
            AdvanceToOperValidationV10();
        }
        #endregion

        #region V10 Masks
        /// <summary>Mask validation: read the per-scenario results out of the shared mask result
        /// (computed once) and refresh the nav chain.</summary>
        private void AdvanceToMaskValidationV10()
        {
            // V10 mask screen; reads the selected scenario from the cached mask results, so
            // switching scenarios does not query the masks again.
            var s = SelectedScenario;
            Epfd.ScenarioCheck chk = null;
            if (s != null) MaskResult().TryGetValue(s.ScenarioId, out chk);

            AssignMaskErrorDataGrid(new ObservableCollection<ValErrorItem>(chk?.Items ?? Enumerable.Empty<ValErrorItem>()));
            val_error_page = chk != null && !chk.Ok;
            if (chk == null) MaskErrorSummary = "No scenario selected.";
            else if (chk.Items.Count == 0) MaskErrorSummary = "Mask links are Ok. Press 'Continue'.";
            else
            {
                // Error and Fatal count together. Example: items rated Error, Fatal, Error and
                // Warning give "3 error(s) and 1 warning(s)".
                int errs = chk.Items.Count(i => i.Severity == "Error" || i.Severity == "Fatal");
                int warns = chk.Items.Count(i => i.Severity == "Warning");
                var parts = new System.Collections.Generic.List<string>();
                if (errs > 0) parts.Add(errs + " error(s)");
                if (warns > 0) parts.Add(warns + " warning(s)");
                MaskErrorSummary = "Mask link validation found " + string.Join(" and ", parts) + " - see the list below.";
            }
            RefreshScenarioStatuses(Tab_MASK);
        }
        #endregion

        #region V10 Frequencies 
        /// <summary>
        /// Display-only rows built from the selected scenario's frequency ranges; only the minimum
        /// elevation is saved from this screen.
        /// </summary>
        private ObservableCollection<FreqRecordRow> _freqRows;

        /// <summary>
        /// Null means no minimum elevation; UpdateGroupsV10 saves it as given, null included.
        /// </summary>
        private double? minElevValue;
        public double? MinElevValue { get { return minElevValue; } set { minElevValue = value; OnPropertyChanged("MinElevValue"); } }
        public CollectionView FreqRecordsView { get; private set; }

        /// <summary>
        /// V10 frequency screen for the selected scenario. Rows list downlink ranges first, then
        /// uplink ranges, and are rebuilt on each call.
        /// </summary>
        private void AdvanceToGroupsValidationV10()
        {
            var s = SelectedScenario;
            MinElevValue = s?.MinElev;
            OnPropertyChanged("MinElevValue");
            var chk = s == null ? null : Epfd.ValidateScenarioFreqElev(s);
            val_error_page = chk != null && !chk.Ok;
            GroupErrorSummary = chk == null ? "No scenario selected." : chk.Summary("Frequency records are Ok. Edit the minimum elevation directly in the table and press Update. Press 'Continue'.");
            _freqRows = new ObservableCollection<FreqRecordRow>();
            if (s != null)
            {
                foreach (var r in s.DownFreqRanges)
                    _freqRows.Add(new FreqRecordRow { Direction = "down (E)", FreqMin = r.FreqMin, FreqMax = r.FreqMax });
                foreach (var r in s.UpFreqRanges)
                    _freqRows.Add(new FreqRecordRow { Direction = "up (R)", FreqMin = r.FreqMin, FreqMax = r.FreqMax });
            }
            FreqRecordsView = (CollectionView)CollectionViewSource.GetDefaultView(_freqRows);
            OnPropertyChanged("FreqRecordsView");
            RefreshScenarioStatuses(Tab_Groups);
        }

        /// <summary>
        /// Saves only the minimum elevation into the selected scenario, then reloads and
        /// re-validates whatever the save result.
        /// </summary>
        private void UpdateGroupsV10()
        {
            var s = SelectedScenario; if (s == null) return;
            s.MinElev = MinElevValue;
            if (!Epfd.SaveScenario(SRSFile, noticeID, s))
                MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            ReloadV10Scenarios();
            AdvanceToGroupsValidationV10();
        }

        #region V10 Orbit and Phase
        /// <summary>
        /// Orbits are checked for the whole notice, not per scenario, so the selected scenario does
        /// not matter here. Each finding becomes a grid row of the form "Severity: Message".
        /// </summary>
        private void AdvanceToOrbitValidationV10()
        {
            var chk = Epfd.ValidateOrbitsV10Status(SRSFile, noticeID);
            var items = new ObservableCollection<OrbitErrorItem>(
                chk.Items.Select(it => new OrbitErrorItem(0, it.Severity + ": " + it.Message)));
            AssignOrbitErrorDataGrid(items);
            val_error_page = !chk.Ok;
            OrbitErrorSummary = chk.Ok
                ? "Orbit and Phase tables are Ok. Press 'Continue'."
                : "Error(s) found (see below).";
        }
        #endregion
        #region V10 Frequency overlaps
        private string overlapErrorSummary;
        public string OverlapErrorSummary { get { return overlapErrorSummary; } set { overlapErrorSummary = value; OnPropertyChanged("OverlapErrorSummary"); } }
        public CollectionView OverlapErrorGridView { get; private set; }

        /// <summary>
        /// Gathers findings from every scenario, not only the selected one. Only Error or Fatal
        /// rows make this an error page; warnings alone leave it clean.
        /// </summary>
        private void AdvanceToOverlapValidation()
        {
            var byScen = OverlapResult();
            var all = new ObservableCollection<ValErrorItem>();
            foreach (var kv in byScen)
                foreach (var it in kv.Value.Items)
                    all.Add(it);
            // A range pair is compared in both directions (A vs B and B vs A) and a pair can
            // conflict for several reasons, which would show the same row two or three times.
            // Collapse rows that report the same finding so each distinct issue appears once.
            var items = new ObservableCollection<ValErrorItem>(
                all.GroupBy(i => i.Message).Select(grp => grp.First()));
            OverlapErrorGridView = (CollectionView)CollectionViewSource.GetDefaultView(items);
            OnPropertyChanged("OverlapErrorGridView");
            val_error_page = items.Any(i => i.Severity == "Error" || i.Severity == "Fatal");
            OverlapErrorSummary = val_error_page
                ? "Scenario frequency/direction overlaps found. Only one operating-parameter set may apply per band/direction unless the scenarios target mutually exclusive orbital configurations."
                : "No conflicting scenario overlaps. Press 'Continue'.";
        }
        #endregion

        #region V10 GSO-FSS Coverage
        private string coverageErrorSummary;
        public string CoverageErrorSummary { get { return coverageErrorSummary; } set { coverageErrorSummary = value; OnPropertyChanged("CoverageErrorSummary"); } }
        public CollectionView CoverageErrorGridView { get; private set; }

        /// <summary>
        /// Every coverage line is shown as an Error, so any finding makes this an error page.
        /// </summary>
        private void AdvanceToCoverageValidation()
        {
            var items = new ObservableCollection<ValErrorItem>(
                CoverageResult().Select(u => new ValErrorItem("Error", u)));
            CoverageErrorGridView = (CollectionView)CollectionViewSource.GetDefaultView(items);
            OnPropertyChanged("CoverageErrorGridView");
            val_error_page = items.Count > 0;
            CoverageErrorSummary = val_error_page
                ? "Coverage problems found: an applicable EPFD limit is not covered by any scenario, and/or a scenario frequency band is not subject to any applicable EPFD limit (check the band's link direction and range). See the list below."
                : "All applicable limits are covered and every scenario band is within an applicable limit. Press 'Continue'.";
        }
        #endregion
        #endregion V10 Frequency overlaps

        #region Validation Tabs
        /// <summary>
        /// Bound to the visible tab. The non-V10 path moves it with ++ and --, so it depends on the
        /// numeric order of the tab constants.
        /// </summary>
        private int selectedValTab;
        public int SelectedValTab
        {
            get
            {
                return selectedValTab;
            }
            set
            {
                if (selectedValTab == value)
                    return;
                selectedValTab = value;
                OnPropertyChanged("SelectedValTab");
            }
        }

        private string validationSummary;
        public String ValidationSummary
        {
            get { return validationSummary; }
            set
            {
                if (validationSummary != value)
                {
                    validationSummary = value;
                    OnPropertyChanged("ValidationSummary");
                }
            }
        }

        // Validation State Flags
        private bool ValidationCompleted = false;
        /// <summary>
        /// Must run before any validation: it stores the file and notice used by every check and
        /// resets the navigation flags to the first tab.
        /// </summary>
        internal void ValidationStart(string _SRSFile, int _noticeID)
        {
            SRSFile = _SRSFile; noticeID = _noticeID;

            // First tab is populated on change so advance to first tab now
            SelectedValTab = Tab_Notice_Selection;
            val_error_page = false;
            val_error_global = false;
            ValidationCompleted = false;
        }

        /// <summary>
        /// Set by each AdvanceTo* method for the screen it just loaded; navigation folds it into
        /// val_error_global before moving on.
        /// </summary>
        bool val_error_page = false; // flag indicating whether there are validation errors on the current page
        bool val_error_global = false; // flag indicating whether there are validation errors on any of the checked pages

        /// <summary>
        /// Set only by the population warning case and cleared at the start of every non-V10 step.
        /// </summary>
        bool val_warning_page = false;

        /// <summary>
        /// Returns true only once the user leaves the summary screen; otherwise it moves to the
        /// next screen and returns false. Leaving a page with errors needs confirmation, and
        /// refusing keeps the user on it.
        /// </summary>
        internal bool CanAdvanceAfterValidation()
        {
            if (val_error_page)
            {
                if (MessageBox.Show("There are validation problems on the current page.\r\nLeaving them unresolved would result in potential problems with examination.\r\nAre you sure that you wish to proceed?", "Confirmation", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return false;
            }

            ValidationCompleted = false;

            if (isV10)
                return CanAdvanceAfterValidationV10();

            // The first step always runs, even when show only issues is on and the next page is
            // clean.
            AdvanceV9Once();

            // "Show only issues": keep stepping while the module we just advanced to has nothing to
            // show, so only relevant tabs are presented. Stop at the first module with content, at the
            // mask or summary tab, or when validation completes (ValidationCompleted is set on leaving Tab_Summary).
            while (OnlyShowIssues && !ValidationCompleted &&
                   SelectedValTab != Tab_MASK && SelectedValTab != Tab_Summary &&
                   !val_error_page && !val_warning_page)
                AdvanceV9Once();

            return ValidationCompleted;
        }

        /// <summary>
        /// Each step folds the error flag of the page being left into the global flag, loads the
        /// next page and then increments the tab, so the cases must follow the numeric order of the
        /// constants.
        /// </summary>
        private void AdvanceV9Once()
        {
            val_warning_page = false;  // Clear warning messages from the last page

            // The switch uses the backing field directly; the cases increment through the property
            // so the view is notified.
            switch (selectedValTab)
            {
                case Tab_Notice_Selection:
                    //Mask Selection
                    AdvanceToMaskValidation();
                    this.SelectedValTab++;
                    break;

                case Tab_MASK:
                    val_error_global = (val_error_global || val_error_page);
                    //Groups Validation
                    AdvanceToGroupsValidation();
                    this.SelectedValTab++;
                    break;
                case Tab_Groups:
                    val_error_global = (val_error_global || val_error_page);
                    // Saving here re-validates the groups before the method page loads.
                    if (GroupsEdited)
                    {
                        // Warn user that edits haven't been saved before proceeding
                        if (MessageBox.Show("There are unsaved edits. Do you want to save them?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            UpdateGroups(null);
                    }

                    //Method Validation
                    AdvanceToMethodValidation();
                    this.SelectedValTab++;
                    break;

                case Tab_Method:
                    val_error_global = (val_error_global || val_error_page);

                    //Population (Density)
                    AdvanceToPopulationValidation();
                    this.SelectedValTab++;
                    break;

                case Tab_Pop:
                    val_error_global = (val_error_global || val_error_page);

                    //NCO Validation
                    AdvanceToOperValidation();
                    this.SelectedValTab++;
                    break;

                case Tab_Nco:
                    val_error_global = (val_error_global || val_error_page);

                    //Orbit and Phase Validation
                    AdvanceToOrbitValidation();
                    this.SelectedValTab++;
                    break;

                // The orbit page's own flag is included directly because it has not been folded
                // into the global flag yet.
                case Tab_Orbits:
                    if (val_error_global || val_error_page)
                        ValidationSummary = "Validation error(s) found.";
                    else
                        ValidationSummary = "Press 'Next' to advance to the next step.";

                    this.SelectedValTab++;
                    break;

                // Completion does not change the tab; the caller learns it from the return value.
                case Tab_Summary:
                    ValidationCompleted = true;
                    break;

            }
        }

        /// <summary>V10 scenario-aware navigation. "Next" moves forward one screen at a time,
        /// skipping screens without issues when "show only issues" is on.</summary>
        private bool CanAdvanceAfterValidationV10()
        {
            int idx = System.Array.IndexOf(V10Order, SelectedValTab);
            if (idx < 0) idx = 0;

            if (SelectedValTab == Tab_Groups && GroupsEdited && MessageBox.Show("There are unsaved edits. Do you want to save them?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                UpdateGroups(null);
            if (SelectedValTab == Tab_Nco && OperEdited && MessageBox.Show("There are unsaved edits. Do you want to save them?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                UpdateOper(null);

            // The notice and summary screens have no checks of their own, so their flag is not
            // folded in.
            if (SelectedValTab != Tab_Notice_Selection && SelectedValTab != Tab_Summary)
                val_error_global = val_error_global || val_error_page;

            if (SelectedValTab == Tab_Summary)
            {
                ValidationCompleted = true;
                return true;
            }

            // The next screen is populated before the tab changes, so it is filled when it becomes
            // visible.
            int nextScreen = NextV10Screen(idx, 1);
            LoadV10Screen(nextScreen);
            SelectedValTab = nextScreen;
            return false;
        }

        /// <summary>Next screen above (dir=1) / below (dir=-1) <paramref name="idx"/> in V10Order,
        /// skipping - when "show only issues" is on - any screen that has nothing to show.</summary>
        private int NextV10Screen(int idx, int dir)
        {
            int i = idx + dir;
            for (; i > 0 && i < V10Order.Length - 1; i += dir)
            {
                int screen = V10Order[i];
                if (!OnlyShowIssues || ScreenHasIssues(screen))
                    return screen;
            }
            return V10Order[i < 0 ? 0 : (i >= V10Order.Length ? V10Order.Length - 1 : i)];
        }

        /// <summary>Populate a V10 screen by its stored tab number.</summary>
        private void LoadV10Screen(int tab)
        {
            switch (tab)
            {
                case Tab_Groups: AdvanceToGroupsValidation(); RefreshScenarioStatuses(Tab_Groups); break;
                case Tab_Method: AdvanceToMethodValidation(); RefreshScenarioStatuses(Tab_Method); break;
                case Tab_Pop: AdvanceToPopulationValidation(); RefreshScenarioStatuses(Tab_Pop); break;
                case Tab_Nco: AdvanceToOperValidation(); RefreshScenarioStatuses(Tab_Nco); break;
                case Tab_MASK: AdvanceToMaskValidation(); RefreshScenarioStatuses(Tab_MASK); break;
                case Tab_Frequencies: AdvanceToOverlapValidation(); break;
                case Tab_Coverage: AdvanceToCoverageValidation(); break;
                case Tab_Orbits: AdvanceToOrbitValidation(); break;
                // The summary shows errors if any page left so far, or the current one, had
                // errors.
                case Tab_Summary: ValidationSummary = val_error_global || val_error_page ? "Validation error(s) found." : "Press 'Next' to advance to the next step."; break;
            }
        }

        /// <summary>
        /// Returns true when the user should leave validation altogether. On the V10 path the
        /// previous screen is found with the same skipping as forward navigation and repopulated;
        /// from the first screen or an unlisted tab it returns true.
        /// </summary>
        internal bool CanGoBackFromValidation()
        {
            if (isV10)
            {
                int idx = System.Array.IndexOf(V10Order, SelectedValTab);
                if (idx > 0)
                {
                    int prev = NextV10Screen(idx, -1);
                    LoadV10Screen(prev);                 // repopulate the previous screen
                    SelectedValTab = prev;
                    return false;
                }
                return true;                             // back past the first module - leave the canvas
            }
            // The non-V10 path steps back one tab without re-running that page's validation, so it
            // shows the content it held before.
            if (SelectedValTab > Tab_Notice_Selection)
            {
                this.SelectedValTab--;
                return false;
            }
            return true;
        }
        #endregion Validation Tabs
    }
}
