/*
 * Keeps an in-memory list of the NTC's scenarios, loaded through Epfd, and exposes commands to
 * edit, add, copy, delete, save and revert them. Add, duplicate and delete write to the file first
 * and change the list only when the Epfd call succeeds. When it fails, they show
 * Epfd.ScenarioError or a default text. Edits to frequency and NCO rows change only the in-memory
 * ScenarioEdit until SaveSelected or SaveAll writes it. SelectedScenario is the shared state that
 * every per-scenario command reads.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EPFDPrepare.Services;

namespace EPFDPrepare
{
    /// <summary>
    /// Scenario editing for a v10 examination database. Every save is scoped to the NTC
    /// this view model was created for.
    /// </summary>
    public class ScenarioEditViewModel : ViewModelBase
    {
        private readonly string dbFile;
        private readonly int ntcId;

        public ObservableCollection<ScenarioEdit> Scenarios { get; } = new ObservableCollection<ScenarioEdit>();

        private ScenarioEdit _selected;
        public ScenarioEdit SelectedScenario
        {
            get => _selected;
            // HasSelection and EditorHeader are computed from _selected, so they must be announced
            // again here or the view keeps stale values.
            set { _selected = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasSelection)); OnPropertyChanged(nameof(EditorHeader)); }
        }

        public bool HasSelection => _selected != null;
        public string EditorHeader => _selected == null ? "" : $"Editing scenario {_selected.ScenarioId}";

        public ICommand AddScenarioCommand { get; }
        public ICommand DuplicateScenarioCommand { get; }
        public ICommand DeleteScenarioCommand { get; }
        public ICommand SaveScenarioCommand { get; }
        public ICommand RevertScenarioCommand { get; }
        public ICommand AddDownFreqCommand { get; }
        public ICommand RemoveDownFreqCommand { get; }
        public ICommand AddUpFreqCommand { get; }
        public ICommand RemoveUpFreqCommand { get; }
        public ICommand AddNcoCommand { get; }
        public ICommand RemoveNcoCommand { get; }

        /// <summary>
        /// Set by the view's row selection. The Remove commands read these and do nothing while
        /// either the scenario or the row is null.
        /// </summary>
        public FreqRangeEdit SelectedDownFreq { get; set; }
        public FreqRangeEdit SelectedUpFreq { get; set; }
        public NcoRangeEdit SelectedNco { get; set; }

        public ScenarioEditViewModel(string _dbFile, int _ntcId)
        {
            uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
            dbFile = _dbFile;
            ntcId  = _ntcId;
            ControlsEnabled = true;

            AddScenarioCommand       = new RelayCommand(_ => AddScenario());
            DuplicateScenarioCommand = new RelayCommand(_ => DuplicateScenario());
            DeleteScenarioCommand    = new RelayCommand(_ => DeleteScenario());
            SaveScenarioCommand      = new RelayCommand(_ => SaveSelected());
            RevertScenarioCommand    = new RelayCommand(_ => RevertSelected());

            // New downlink rows get EmiRcp "E" and uplink rows get "R", the same values
            // DuplicateScenario writes.
            AddDownFreqCommand    = new RelayCommand(_ => _selected?.DownFreqRanges.Add(new FreqRangeEdit { EmiRcp = "E" }));
            RemoveDownFreqCommand = new RelayCommand(_ => { if (_selected != null && SelectedDownFreq != null) _selected.DownFreqRanges.Remove(SelectedDownFreq); });
            AddUpFreqCommand      = new RelayCommand(_ => _selected?.UpFreqRanges.Add(new FreqRangeEdit { EmiRcp = "R" }));
            RemoveUpFreqCommand   = new RelayCommand(_ => { if (_selected != null && SelectedUpFreq != null) _selected.UpFreqRanges.Remove(SelectedUpFreq); });
            // A new NCO row spans the full latitude range from -90 to 90 with one operating
            // satellite, the same default AddScenario uses.
            AddNcoCommand         = new RelayCommand(_ => _selected?.NcoRanges.Add(new NcoRangeEdit { LatFr = -90, LatTo = 90, NbrOpSat = 1 }));
            RemoveNcoCommand      = new RelayCommand(_ => { if (_selected != null && SelectedNco != null) _selected.NcoRanges.Remove(SelectedNco); });

            // Loads from the file during construction, so the first scenario, if there is one, is
            // selected as soon as the object exists.
            Reload();
        }

        public void Reload()
        {
            // Replaces the contents rather than the collection, so bindings to Scenarios stay
            // attached. The selection moves to the first scenario, or to null when there are none.
            Scenarios.Clear();
            foreach (var s in Epfd.LoadScenarios(dbFile, ntcId)) Scenarios.Add(s);
            SelectedScenario = Scenarios.FirstOrDefault();
        }

        /// <summary>
        /// Returns false and leaves the selection unchanged when no loaded scenario has that id.
        /// </summary>
        public bool SelectById(short scenId)
        {
            var s = Scenarios.FirstOrDefault(x => x.ScenarioId == scenId);
            if (s == null) return false;
            SelectedScenario = s;
            return true;
        }

        private void AddScenario()
        {
            // The new scenario is written at once, with the id from Epfd.NextScenId and one
            // default NCO row. It joins the list only if that save succeeds.
            var s = new ScenarioEdit { ScenarioId = Epfd.NextScenId(dbFile, ntcId), ScenarioName = "New scenario", FXZone = "Y" };
            s.NcoRanges.Add(new NcoRangeEdit { LatFr = -90, LatTo = 90, NbrOpSat = 1 });
            if (Epfd.SaveScenario(dbFile, ntcId, s)) { Scenarios.Add(s); SelectedScenario = s; return; }
            MessageBox.Show(Epfd.ScenarioError ?? "Could not add scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void DuplicateScenario()
        {
            if (_selected == null) return;
            // Copies the scalar fields into a fresh scenario with a new id and " (copy)" appended
            // to the name.
            var s = new ScenarioEdit
            {
                ScenarioId = Epfd.NextScenId(dbFile, ntcId), ScenarioName = _selected.ScenarioName + " (copy)",
                NbrSatTd = _selected.NbrSatTd, Density = _selected.Density, AvgDist = _selected.AvgDist,
                FXZone = _selected.FXZone, XZone = _selected.XZone, MinElev = _selected.MinElev
            };
            // Rows are cloned into new objects, so editing the copy never changes the original.
            // EmiRcp is set by direction rather than copied.
            foreach (var f in _selected.DownFreqRanges) s.DownFreqRanges.Add(new FreqRangeEdit { FreqMin = f.FreqMin, FreqMax = f.FreqMax, EmiRcp = "E" });
            foreach (var f in _selected.UpFreqRanges)   s.UpFreqRanges.Add(new FreqRangeEdit { FreqMin = f.FreqMin, FreqMax = f.FreqMax, EmiRcp = "R" });
            foreach (var n in _selected.NcoRanges)      s.NcoRanges.Add(new NcoRangeEdit { LatFr = n.LatFr, LatTo = n.LatTo, NbrOpSat = n.NbrOpSat });
            if (Epfd.SaveScenario(dbFile, ntcId, s)) { Scenarios.Add(s); SelectedScenario = s; return; }
            MessageBox.Show(Epfd.ScenarioError ?? "Could not duplicate scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void DeleteScenario()
        {
            if (_selected == null) return;
            // Refuses to remove the last scenario; with only one loaded, the database call is
            // never reached.
            if (Scenarios.Count <= 1)
            {
                MessageBox.Show("A v10 examination database must contain at least one scenario.", "Cannot delete", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (MessageBox.Show($"Delete scenario {_selected.ScenarioId} ({_selected.ScenarioName}) and all its frequencies, NCO ranges and mask links?",
                    "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            // The list entry is removed only after the file delete succeeds. The selection then
            // falls back to the first remaining scenario.
            if (Epfd.DeleteScenario(dbFile, ntcId, _selected.ScenarioId))
            {
                Scenarios.Remove(_selected);
                SelectedScenario = Scenarios.FirstOrDefault();
                return;
            }
            MessageBox.Show(Epfd.ScenarioError ?? "Could not delete scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void SaveSelected()
        {
            if (_selected == null) return;
            if (Epfd.SaveScenario(dbFile, ntcId, _selected))
            {
                // Raises the change again so bindings re-read the saved object.
                OnPropertyChanged(nameof(SelectedScenario));
                MessageBox.Show("Scenario saved.", "Done");
                return;
            }
            MessageBox.Show(Epfd.ScenarioError ?? "Could not save scenario.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Put the selected scenario back exactly as it was last saved to the file.
        /// </summary>
        private void RevertSelected()
        {
            if (_selected == null) return;
            // Reads a fresh copy from the file and matches it by ScenarioId. A scenario that was
            // never saved successfully has no match.
            var saved = Epfd.LoadScenarios(dbFile, ntcId).FirstOrDefault(s => s.ScenarioId == _selected.ScenarioId);
            if (saved == null) { MessageBox.Show("This scenario has not been saved yet, so there is nothing to revert to.", "Nothing to revert", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            // The saved object replaces the edited one at the same index, so the list order is
            // kept and the in-memory edits are discarded.
            var idx = Scenarios.IndexOf(_selected);
            Scenarios[idx] = saved;
            SelectedScenario = saved;
        }

        /// <summary>Saves every scenario; stops and returns false at the first failure.</summary>
        public bool SaveAll()
        {
            // Saves in list order. Scenarios before a failing one stay written; those after it are
            // not attempted.
            foreach (var s in Scenarios)
                if (!Epfd.SaveScenario(dbFile, ntcId, s)) return false;
            return true;
        }
    }
}
