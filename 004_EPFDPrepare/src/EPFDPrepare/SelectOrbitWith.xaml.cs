/*
 * Dialog that includes every orbit sharing one apogee value. The view model lists the distinct
 * apogees of the given orbits and preselects the first. Set marks each orbit with the chosen
 * apogee as Included and closes. Close closes with nothing changed. Changes go straight onto the
 * OrbitItem objects in the caller's collection, so the caller sees them once the window closes.
 */
using Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for SelectOrbitWith.xaml
    /// </summary>
    public partial class SelectOrbitWith : Window
    {
        /// <summary>
        /// Public, so code holding the window can reach the view model after it closes.
        /// </summary>
        public SelectOrbitWithViewModel vm;
        public SelectOrbitWith(ObservableCollection<OrbitItem> _orbs)
        {
            InitializeComponent();
            vm = new SelectOrbitWithViewModel(this, _orbs);
            this.DataContext = vm;
        }
    }

    public class SelectOrbitWithViewModel : ViewModelBase
    {
        private Window main;

        private ObservableCollection<double> _availableApogee;        
        public ObservableCollection<double> AvailableApogees
        {
            get { return _availableApogee; }
            set
            {
                _availableApogee = value;
                OnPropertyChanged("AvailableApogees");
            }
        }

        private double _selectedApogee;
        public double SelectedApogee
        {
            get
            {
                return _selectedApogee;
            }
            set
            {
                _selectedApogee = value;
                OnPropertyChanged("SelectedApogee");
            }
        }

        private ObservableCollection<OrbitItem> orbs;

        public SelectOrbitWithViewModel(Window _main, ObservableCollection<OrbitItem> _orbs)
        {
            uiSynchronizationContext = SynchronizationContext.Current;
            main = _main;            
            orbs = _orbs;
            ControlsEnabled = true;

            SetCommand = new RelayCommand(new Action<object>(Set));
            CloseCommand = new RelayCommand(new Action<object>(Close));

            PopulateApogees();
        }

        private void PopulateApogees()
        {
            // Distinct keeps first-seen order and compares doubles exactly, so 500.0 and
            // 500.0000001 would be two entries. First throws InvalidOperationException when the
            // collection is empty.
            _availableApogee = new ObservableCollection<double>(orbs.Select(r => r.Apogee).Distinct());     
            _selectedApogee = _availableApogee.First();
        }

        public ICommand SetCommand { get; set; }
        private void Set(object parameter)
        {
            // Exact equality matches because the selected value came from these same orbits.
            // Orbits with other apogees keep their Included state, so orbits are only ever added.
            foreach (OrbitItem item in orbs.Where(r=>r.Apogee== SelectedApogee))
            {
                item.Included = true;
            }
            main.Close();
        }
        public ICommand CloseCommand { get; set; }
        private void Close(object parameter)
        {
            main.Close();
        }
    }
}
