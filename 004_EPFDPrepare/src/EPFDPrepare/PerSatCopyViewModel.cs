/*
 * Builds the choice list for a window where the user picks orbital planes other than the current
 * one. The constructor fills OrbitsList with one unchecked entry per plane and wires the two
 * commands. Copy sets Saved and closes the window, while Close only closes it. After the window
 * closes, Saved tells which command ended it.
 */
using System.Windows;
using Services;

namespace EPFDPrepare
{
    public class PerSatCopyViewModel : ViewModelBase
    {
        private System.Collections.ObjectModel.ObservableCollection<OrbitSelection> selection;
        private int currentOrbID;
        private int nbrPlanes;
        private Window main;

        public int CurrentOrbID
        {
            get
            {
                return currentOrbID;
            }

            set
            {
                // Returning early on an equal value spares bound views a change notice when
                // nothing changed.
                if (currentOrbID == value)
                    return;
                currentOrbID = value;
                OnPropertyChanged("CurrentOrbID");
            }
        }

        public bool Saved { get; set; }


        public System.Collections.ObjectModel.ObservableCollection<OrbitSelection> OrbitsList
        {
            get
            {
                return selection;
            }
            set
            {
                if (selection == value)
                    return;
                selection = value;
                OnPropertyChanged("OrbitsList");
            }
        }
        public PerSatCopyViewModel(Window _main, int _current_orb_id, int _nbr_planes)
        {
            uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
            main = _main;
            currentOrbID = _current_orb_id;
            nbrPlanes = _nbr_planes;
            selection = new System.Collections.ObjectModel.ObservableCollection<OrbitSelection>();
            // Plane numbers run from 1 to nbrPlanes and skip the current plane: with 4 planes and
            // current plane 2, the list holds planes 1, 3 and 4. A plane count of 0 leaves it
            // empty.
            for (int a = 1; a <= nbrPlanes; a++)
            {
                if (a != CurrentOrbID)
                    selection.Add(new OrbitSelection { Checked = false, OrbitID = string.Format("Orbital Plane: {0}", a), orb_id = a});
            }
            Saved = false;
            CopyCommand = new RelayCommand(Copy);
            CloseCommand = new RelayCommand(Close);
        }

        public System.Windows.Input.ICommand CopyCommand { get; set; }
        private void Copy(object parameter)
        {
            // Saved is set before the close so it already reads true once the window is gone.
            Saved = true;
            main.Close();
        }

        public System.Windows.Input.ICommand CloseCommand { get; set; }
        private void Close(object parameter)
        {
            // This path leaves Saved false.
            main.Close();
        }
    }
}
