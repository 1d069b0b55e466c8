/*
 * Edits, satellite by satellite, which satellites of each orbital plane a mask covers. The window
 * builds its view model, makes it the data context and fills it, and it asks the view model before
 * closing. The view model keeps one row for every satellite of every plane in a single collection.
 * It filters the grid to the plane in OrbitID, so moving between planes only changes the filter,
 * and ticks made on other planes are kept. Saving writes the ticks back into the mask's orbit data
 * and rebuilds the rows from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Services;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for MaskOrbitPerSat.xaml
    /// </summary>
    public partial class MaskOrbitPerSat : Window
    {
        private MaskOrbitPerSatViewModel movm;

        public MaskOrbitPerSat(int noticeID, string srsFile, MaskItemDetailed maskItem, OrbitItem orb, ObservableCollection<OrbitItem> allOrbits)
        {
            InitializeComponent();
            movm = new MaskOrbitPerSatViewModel(this, noticeID, srsFile, maskItem, allOrbits, orb);
            this.DataContext = movm;
            // Rows are built only after the view model is the data context, so the grid picks up
            // the filled view when AssignDataGrid raises the OrbitGridView change.
            movm.PopulateSats();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A true e.Cancel keeps the window open when the user cancels the save prompt.
            if (movm != null)
                e.Cancel = !movm.CanClose();
        }
    }


    /// <summary>
    /// Shares the mask item with its caller: SaveSatInfo writes straight into maskItem._mask_orbit
    /// and OrbitalPlanes, so the caller sees the changes once the dialog closes.
    /// </summary>
    public class MaskOrbitPerSatViewModel : ViewModelBase
    {
        private int noticeID;
        private string srsFile;
        private MaskItemDetailed maskItem;
        private OrbitItem orbitItem;
        private ObservableCollection<OrbitItem> allOrbits;
        /// <summary>
        /// One row per satellite of every plane in allOrbits, not only the plane on screen; it is
        /// null until PopulateSats runs.
        /// </summary>
        private ObservableCollection<SatTableItem> sats;
        private Window main;
        private int _orbitID;
        private int _totalOrbits;
        /// <summary>
        /// Derived from the rows' edited flags, so it becomes false again whenever PopulateSats
        /// builds new rows.
        /// </summary>
        private bool edited
        {
            get
            {
                if (sats != null)
                    return sats.Any(r => r.edited == true);
                return false;
            }
        }


        public MaskOrbitPerSatViewModel(Window _main, int _noticeID, string _srsFile, MaskItemDetailed _maskItem, ObservableCollection<OrbitItem> _allOrbits, OrbitItem _selected_orb)
        {
            uiSynchronizationContext = System.Threading.SynchronizationContext.Current;

            main = _main;
            ControlsEnabled = true;
            maskItem = _maskItem;
            orbitItem = _selected_orb;
            allOrbits = _allOrbits;
            srsFile = _srsFile;
            noticeID = _noticeID;

            // This runs before any grid view exists, so the setter skips Refresh here;
            // PopulateSats builds the view later.
            OrbitID = orbitItem.OrbitID;
            // The plane count at construction; SaveSatInfo compares the number of complete planes
            // with it to decide all_orbits.
            TotalOrbits = allOrbits.Count();

            SaveCommand = new RelayCommand(Save);
            CloseCommand = new RelayCommand(Close);
            GoToLastCommand = new RelayCommand(GoToLast);
            GoToFirstCommand = new RelayCommand(GoToFirst);
            GoToPrevCommand = new RelayCommand(GoToPrev);
            GoToNextCommand = new RelayCommand(GoToNext);
            CheckAllCommand = new RelayCommand(CheckAll);
            UncheckAllCommand = new RelayCommand(UncheckAll);
            CopySatellitesCommand = new RelayCommand(CopySatellites);
        }

        public int OrbitID
        {
            get
            {
                return _orbitID;
            }

            set
            {
                if (_orbitID == value)
                    return;
                _orbitID = value;
                OnPropertyChanged("OrbitID");
                OnPropertyChanged("OrbitGridView");
                // Refresh re-runs OnFilterSNSData with the new OrbitID, which is how the grid
                // switches to another plane's rows.
                if (OrbitGridView != null)
                    OrbitGridView.Refresh();
            }
        }

        public int TotalOrbits
        {
            get
            {
                return _totalOrbits;
            }

            set
            {
                if (_totalOrbits == value)
                    return;
                _totalOrbits = value;
                OnPropertyChanged("TotalOrbits");
            }
        }

        public System.Windows.Input.ICommand CopySatellitesCommand { get; set; }
        private void CopySatellites(object parameter)
        {
            // The dialog gets the current plane and the highest orbit id. Saved is false when the
            // user leaves without confirming, and then nothing is copied.
            MaskOrbitPerSatCopy mcopy = new MaskOrbitPerSatCopy(OrbitID, allOrbits.Max(r => r.OrbitID));
            mcopy.ShowDialog();

            if (!mcopy.vm.Saved)
                return;

            // This is a deferred query, so it is re-evaluated against sats at each use below.
            var current_sats = sats.Where(r => r.OrbitID.Equals(OrbitID));

            foreach (OrbitSelection targetPlane in mcopy.vm.OrbitsList)
            {
                if (targetPlane.Checked)
                {
                    var target_sats = sats.Where(r => r.OrbitID.Equals(targetPlane.orb_id));
                    // Planes with a different satellite count are skipped with a warning. Each
                    // remaining target row takes the Assigned value of the source row with the
                    // same SatID, so rows are matched by satellite number, not by position.
                    if (current_sats.Count() != target_sats.Count())
                    {
                        MessageBox.Show(string.Format("Orbital planes {0} and {1} have different number of satellites. No copy is possible to orbital plane {2}.", OrbitID, targetPlane.orb_id, targetPlane.orb_id), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        continue;
                    }

                    foreach (SatTableItem target in target_sats)
                    {
                        target.Assigned = current_sats.Where(r => r.SatID.Equals(target.SatID)).First().Assigned;
                    }
                }
            }
            // Rebuilding the view makes the grid show the copied ticks.
            AssignDataGrid(sats);
        }

        public System.Windows.Input.ICommand CheckAllCommand { get; set; }
        private void CheckAll(object parameter)
        {
            // Only the rows of the plane on screen change; other planes keep their ticks.
            foreach (var entry in sats.Where(r => r.OrbitID == OrbitID))
            {
                entry.Assigned = true;
            }
            AssignDataGrid(sats);
        }

        public System.Windows.Input.ICommand UncheckAllCommand { get; set; }
        private void UncheckAll(object parameter)
        {
            foreach (var entry in sats.Where(r => r.OrbitID == OrbitID))
            {
                entry.Assigned = false;
            }
            AssignDataGrid(sats);
        }

        public System.Windows.Input.ICommand GoToFirstCommand { get; set; }
        private void GoToFirst(object parameter)
        {
            // The first plane is taken to have orbit id 1, the same lower bound that GoToPrev
            // uses.
            OrbitID = 1;
        }

        public System.Windows.Input.ICommand GoToLastCommand { get; set; }
        private void GoToLast(object parameter)
        {
            OrbitID = allOrbits.Max(r => r.OrbitID);
        }

        public System.Windows.Input.ICommand GoToPrevCommand { get; set; }
        private void GoToPrev(object parameter)
        {
            if (OrbitID > 1)
                OrbitID--;
        }

        public System.Windows.Input.ICommand GoToNextCommand { get; set; }
        private void GoToNext(object parameter)
        {
            // Steps by one, up to the highest orbit id in allOrbits.
            if (OrbitID < allOrbits.Max(r => r.OrbitID))
                OrbitID++;
        }

        public System.Windows.Input.ICommand SaveCommand { get; set; }
        private void Save(object parameter)
        {
            SaveSatInfo();
        }

        public System.Windows.Input.ICommand CloseCommand { get; set; }
        private void Close(object parameter)
        {
            main.Close();
        }

        public bool CanClose()
        {
            // Yes saves and then closes, No closes without saving, and Cancel returns false so the
            // window stays open.
            if (edited)
            {
                MessageBoxResult mess = MessageBox.Show("Data was edited. Do you want to save it before closing?", "Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (mess == MessageBoxResult.Cancel)
                    return false;
                else if (mess == MessageBoxResult.Yes)
                    SaveSatInfo();
            }
            return true;
        }

        public void PopulateSats()
        {
            // A mask that covers all orbits ticks every satellite. Otherwise a satellite is ticked
            // when its plane is in OrbitsSatsComplete, or when it is listed under its plane in
            // OrbitsSatsSelected.
            bool all_sats = maskItem._mask_orbit.all_orbits;
            sats = new ObservableCollection<SatTableItem>();
            foreach (var row in allOrbits)
            {
                foreach(int sat in row.Satellites())
                {
                    SatTableItem sat_item = new SatTableItem { Assigned=all_sats, MaskID = maskItem.MaskID, OrbitID = row.OrbitID, SatID = sat };
                    if (!all_sats)
                    {
                        if (maskItem._mask_orbit.OrbitsSatsComplete.Contains(row.OrbitID))
                            sat_item.Assigned = true;
                        else if (maskItem._mask_orbit.OrbitsSatsSelected.ContainsKey(row.OrbitID) && maskItem._mask_orbit.OrbitsSatsSelected[row.OrbitID].Contains(sat))
                            sat_item.Assigned = true;
                    }
                    sats.Add(sat_item);
                }
            }

            // Cleared after building, so the rows just loaded count as unchanged for edited and
            // CanClose.
            foreach (SatTableItem sat in sats)
            {
                sat.edited = false;
            }
            AssignDataGrid(sats);
        }

        public void AssignDataGrid(ObservableCollection<SatTableItem> lst)
        {
            // GetDefaultView returns the collection's shared default view, so the filter is set on
            // it again each time; assigning Filter makes the view re-evaluate its rows.
            OrbitGridEntries = lst;
            OrbitGridView = GetOrbitGridCollectionView(lst);
            OrbitGridView.Filter = OnFilterSNSData;
            OnPropertyChanged("OrbitGridView");
        }

        private void SaveSatInfo()
        {
            // Cleared first; it is set again at the end only if every plane turns out to be
            // complete.
            maskItem._mask_orbit.all_orbits = false;
            List<int> OrbSatsComplete = new List<int>();
            foreach (var row in allOrbits)
            {
                var orbitRows = sats.Where(r => r.OrbitID == row.OrbitID);
                // Example: take a plane whose ExistingSatCount is 10. With all 10 ticked it
                // becomes complete and leaves OrbitsSatsSelected; with 4 ticked its
                // OrbitsSatsSelected entry becomes those 4; with none ticked its entry is removed.
                int totalOrbit = row.ExistingSatCount;

                List<int> assignedSats = new List<int>();
                foreach (int sat in row.Satellites())
                {
                    // First expects a row for every satellite of the plane; PopulateSats creates
                    // the rows from the same Satellites() list.
                    if (orbitRows.Where(r => r.SatID.Equals(sat)).First().Assigned)
                        assignedSats.Add(sat);
                }

                // A plane with an ExistingSatCount of 0 is never counted as complete.
                if ((totalOrbit > 0) && (assignedSats.Count == totalOrbit))
                {
                    OrbSatsComplete.Add(row.OrbitID);
                    if (maskItem._mask_orbit.OrbitsSatsSelected.ContainsKey(row.OrbitID))
                        maskItem._mask_orbit.OrbitsSatsSelected.Remove(row.OrbitID);
                }
                else if (assignedSats.Count > 0)
                {
                    if (maskItem._mask_orbit.OrbitsSatsSelected.ContainsKey(row.OrbitID))
                        maskItem._mask_orbit.OrbitsSatsSelected[row.OrbitID] = new List<int>(assignedSats);
                    else
                        maskItem._mask_orbit.OrbitsSatsSelected.Add(row.OrbitID, new List<int>(assignedSats));
                }
                else
                {
                    if (assignedSats.Count == 0 && maskItem._mask_orbit.OrbitsSatsSelected.ContainsKey(row.OrbitID))
                        maskItem._mask_orbit.OrbitsSatsSelected.Remove(row.OrbitID);
                }
            }

            // Example: with 12 planes and all 12 complete, all_orbits is set and the complete list
            // is left as it was. With 11 complete, OrbitsSatsComplete is replaced by those 11.
            if (OrbSatsComplete.Count() == TotalOrbits)
                maskItem._mask_orbit.all_orbits = true;
            else
                maskItem._mask_orbit.OrbitsSatsComplete = new List<int>(OrbSatsComplete);

            // Rebuilds the mask's text description from the updated orbit data.
            maskItem.OrbitalPlanes = maskItem._mask_orbit.Describe();

            foreach (SatTableItem sat in sats)
            {
                sat.edited = false;
            }
            // Rebuilding from the mask shows the saved state and resets the edited flags.
            PopulateSats();
        }

        private bool OnFilterSNSData(object obj)
        {
            // Items that are not satellite rows pass the filter; satellite rows are shown only for
            // the current plane.
            var row = obj as SatTableItem;
            if (row == null)
                return true;
            return (row.OrbitID == OrbitID);
        }

        public System.Windows.Data.CollectionView OrbitGridView { get; private set; }

        public System.Windows.Data.CollectionView GetOrbitGridCollectionView(ObservableCollection<SatTableItem> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public ObservableCollection<SatTableItem> OrbitGridEntries { get; private set; }
    }
}
