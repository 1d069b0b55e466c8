/*
 * Lets the user link one mask to an earth station of a group, or leave it on a generic entry. The
 * window builds its view model, which loads the group's earth stations from the given file and
 * preselects the station the mask already names. Save writes the chosen station's sequence number
 * straight into the caller's mask item and closes the window. Close leaves the mask untouched.
 */
using Services;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for MaskES.xaml
    /// </summary>
    public partial class MaskES : Window
    {
        /// <summary>
        /// Public, so code holding the window can reach the view model and its selection after the
        /// dialog closes.
        /// </summary>
        public MaskESViewModel vm;
        public MaskES(int grpID, string srsFile, MaskItemDetailed maskItem)
        {
            InitializeComponent();
            // The view model is fully built, list and selection included, before it becomes the
            // DataContext, so the bindings read finished values.
            vm = new MaskESViewModel(this, grpID, srsFile, maskItem);
            this.DataContext = vm;
        }
    }

    public class MaskESViewModel : ViewModelBase
    {
        private int grpID;
        private string srsFile;
        private MaskItemDetailed maskItem;

        private Window main;

        private ObservableCollection<EarthStationToSelect> _availableES;
        public ObservableCollection<EarthStationToSelect> AvailableES
        {
            get { return _availableES; }
            set
            {
                _availableES = value;
                OnPropertyChanged("AvailableES");
            }
        }

        private EarthStationToSelect _selectedES;
        public EarthStationToSelect SelectedES
        {
            get
            {
                return _selectedES;
            }
            set
            {
                _selectedES = value;
                OnPropertyChanged("SelectedES");
            }
        }

        public MaskESViewModel(Window _main, int _grpID, string _srsFile, MaskItemDetailed _maskItem)
        {
            uiSynchronizationContext = SynchronizationContext.Current;
            main = _main;
            ControlsEnabled = true;

            maskItem = _maskItem;
            srsFile = _srsFile;
            grpID = _grpID;

            SaveCommand = new RelayCommand(new Action<object>(Save));
            CloseCommand = new RelayCommand(new Action<object>(Close));

            PopulateES();
        }

        /// <summary>
        /// Writes the backing fields, not the properties, so no change notifications are raised;
        /// this works only because it runs inside the constructor, before the DataContext is set.
        /// </summary>
        private void PopulateES()
        {
            var data = DB.QueryFile_IENumerableWrapper(DB.GetESByGrpId, srsFile, out bool ok,
                grpID);
            _availableES = new ObservableCollection<EarthStationToSelect>();
            // The generic entry goes in before the query result is checked, so the list always has
            // at least one item. On a failed query the method returns with no selection set.
            _availableES.Add(EarthStationToSelect.GetGeneric());
            if (!ok || data == null)
            {
                return;
            }
            foreach (DataRow esRow in data)
            {
                var es = new EarthStationToSelect
                {
                    SeqNo = esRow.Field<short>("seq_no"),
                    ESName = esRow.Field<string>("stn_name"),
                    Type = esRow.Field<string>("stn_type"),
                };
                _availableES.Add(es);
            }
            // Default selection is the first item, which is the generic entry.
            _selectedES = _availableES.First();

            int? seqNo = maskItem.AssociatedEarthStation;
            if (seqNo.HasValue)
            {
                // If no station has the mask's sequence number, FirstOrDefault gives null and
                // nothing is selected.
                _selectedES = _availableES.Where(r => r.SeqNo == seqNo.Value).FirstOrDefault();
            }
        }

        public ICommand SaveCommand { get; set; }
        private void Save(object parameter)
        {
            // With no selection the mask keeps its earlier association; the window still closes.
            if(_selectedES != null)
            {
                maskItem.AssociatedEarthStation = _selectedES.SeqNo;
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
