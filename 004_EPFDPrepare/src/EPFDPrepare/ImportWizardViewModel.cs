/*
 * Runs a multi-page wizard that imports a notice's orbital planes and then groups, earth stations
 * or generated groups from a source database into a target database. Next and Prev move
 * SelectedTab between pages. The Advance methods fill the grid collections for the coming page,
 * and the OK methods validate the user's choices, some of them copying the choices into the shared
 * Epfd selection lists. The three radio flags, useImportScenario and IsV10 decide which pages
 * appear and which Epfd import routine Finish runs on a worker thread. Ranges on the generate
 * pages come from EPFD limit or mask bands merged per direction.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace EPFDPrepare
{
    public class ImportWizardViewModel : Services.ViewModelBase
    {
        /// <summary>
        /// Merged and clipped frequency ranges for the generate-from-notice page. AdvanceToNewGen
        /// replaces the whole collection rather than editing it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> _genFreqItems = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();

        public System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> GenFreqItems
        {
            get { return _genFreqItems; }
            set
            {
                if (_genFreqItems == value)
                    return;
                _genFreqItems = value;
                OnPropertyChanged();
            }
        }

        private FreqRangeItem _selectedGenFreq;
        public FreqRangeItem SelectedGenFreq
        {
            get { return _selectedGenFreq; }
            set
            {
                if (_selectedGenFreq == value)
                    return;
                _selectedGenFreq = value;
                OnPropertyChanged();
                // Refresh re-runs OnFilterGenGroupData for each group, so the group grid beside
                // the list follows the newly chosen range.
                OnPropertyChanged(nameof(GenGroupGridView));
                GenGroupGridView.Refresh();
            }
        }

        /// <summary>
        /// Prepares the generate-from-notice page. Each EPFD limit row becomes a Freq, and Freqs of
        /// the same direction that overlap or touch are merged. Each merged Freq is clipped to the
        /// span of the notice groups it overlaps, and every group of the notice is loaded into the
        /// filterable grid. CanContinue stays false while this runs.
        /// </summary>
        private void AdvanceToNewGen()
        {
            CanContinue = false;

            System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> range = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();
            System.Collections.ObjectModel.ObservableCollection<GroupItem> GroupCollection = new System.Collections.ObjectModel.ObservableCollection<GroupItem>();

            // A link_direction of 'up' becomes 'R'. Any other value, including 'down' and 'is',
            // becomes 'E'.
            List<Freq> mergedLst = Epfd.limits.Select(row => new Freq { min = row.Field<double>("min"), max = row.Field<double>("max"), dir = row.Field<string>("link_direction").Equals("up") ? "R" : "E" }).ToList();
            // Distinct drops entries that Freq's own equality treats as repeats, before the
            // pairwise merge begins.
            mergedLst = mergedLst.Distinct().ToList();

            // Each pass of the while loop merges at most one pair and then rescans from the start,
            // because removing an element shifts the indices the nested loops walk. The loop ends
            // after the first pass that finds no pair.
            bool merged = true;
            int toBeRemoved = 0;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < mergedLst.Count; i++)
                {
                    for (int j = 0; j < mergedLst.Count; j++)
                    {
                        if (i == j) continue;
                        Freq m = mergedLst[i];
                        Freq n = mergedLst[j];
                        if (m.dir.Equals(n.dir))
                        {
                            // Touching ranges qualify as well as overlapping ones. Example:
                            // 10.7-11.7 and 11.7-12.2 touch, so m becomes 10.7-12.2 and n is
                            // dropped. 10.7-11.7 and 12.2-12.75 neither touch nor overlap, so both
                            // stay.
                            if ((m.min == n.max) || (m.max == n.min)
                                || (n.min < m.max && n.max > m.min) || (m.min < n.max && m.max > n.min))
                            {
                                merged = true;
                                // Freq must be a reference type, because f's fields are assigned
                                // inside a foreach further down. So m is the element at index i
                                // itself, and widening m updates the list; only n then has to be
                                // removed.
                                m.min = Math.Min(m.min, n.min);
                                m.max = Math.Max(m.max, n.max);
                                // Only the index is recorded here. The removal waits until both
                                // loops have exited, so the loops never run over a list that
                                // changed beneath them.
                                toBeRemoved = j;
                                break;
                            }
                        }
                    }
                    if (merged)
                        break;
                }

                // When a pass finds no pair, merged stays false and the while loop ends. The
                // list is then free of overlapping or touching ranges within each direction.
                if (merged)
                {
                    mergedLst.RemoveAt(toBeRemoved);
                }
            }

            // Every group of the notice is read once and used both for clipping and for the grid.
            // A default result leaves range and GroupCollection empty, and GenNewIsOK then refuses
            // the page.
            IEnumerable<System.Data.DataRow> resultTable = DB.QueryFile_IENumerableWrapper(DB.GetAllGroups, DBFile, out _, NoticeID);
            if (resultTable != default)
            {
                foreach (Freq f in mergedLst)
                {
                    // A group overlaps when it starts below the limit's top and ends above its
                    // bottom. The bounds are strict, so a group that only touches the limit is
                    // excluded. Its emi_rcp must also equal the limit's direction letter.
                    IEnumerable<System.Data.DataRow> overlapGroup = resultTable.Where(r => r.Field<double>("freq_min") < f.max && r.Field<double>("freq_max") > f.min && r.Field<string>("emi_rcp").Equals(f.dir));

                    if (overlapGroup.Any())
                    {
                        // At least one EPFD-subject group of the notice overlaps this EPFD limit.
                        double oLow = overlapGroup.Min(r => r.Field<double>("freq_min"));
                        double oHigh = overlapGroup.Max(r => r.Field<double>("freq_max"));

                        // The limit range is clipped to the bounds taken from the overlapping
                        // groups. Example: limit 10.7-12.75, with groups 10.95-11.2 and
                        // 11.45-11.7. Then oLow is 10.95 and oHigh is 11.7 (the largest
                        // freq_max), giving 10.95-11.7.
                        f.min = Math.Max(f.min, oLow);
                        f.max = Math.Min(f.max, oHigh);

                        // The direction text follows the letter: E is shown as space-Earth and R
                        // as Earth-space. Contains relies on FreqRangeItem's equality to skip
                        // entries that this equality counts as repeats.
                        FreqRangeItem freqRangeItem = new FreqRangeItem() { FreqMin = f.min, FreqMax = f.max, EmiRcp = f.dir, Direction = f.dir.Equals("E") ? "space-Earth" : "Earth-space" };
                        if (!range.Contains(freqRangeItem))
                            range.Add(freqRangeItem);
                    }
                }

                // Unlike AdvanceToGroups, this loads every group, whether it overlaps a limit or
                // not; the grid filter hides groups outside the selected range. Import starts
                // false, and a null elev_min gives a null MinElevation.
                foreach (System.Data.DataRow row in resultTable)
                {
                    GroupItem groupItem = new GroupItem() { Import = false, GroupID = row.Field<int>("grp_id"), FreqMin = row.Field<double>("freq_min"), FreqMax = row.Field<double>("freq_max"), BeamName = row.Field<string>("beam_name"), EmiRcp = row.Field<string>("emi_rcp"), MinElevation = row.IsNull("elev_min") ? default(float?) : row.Field<float>("elev_min") };
                    GroupCollection.Add(groupItem);
                }
            }
            // The ranges are assigned only after the loop, so bindings see a single change instead
            // of one per added range.
            GenFreqItems = range;
            AssignGenGroupsDataGrid(GroupCollection);

            CanContinue = true;
        }

        /// <summary>
        /// Gate for leaving the generate-from-notice page. An empty range list is a hard error.
        /// Otherwise the user may still accept ranges that match no limit in their direction.
        /// </summary>
        private bool GenNewIsOK()
        {
            if (!GenFreqItems.Any())
            {
                MessageBox.Show("No groups can be generated. Please check that this notice contains groups subject to EPFD.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return ConfirmFreqRangeDirections(GenFreqItems);
        }

        /// <summary>
        /// Import scenarios: check that every generated band falls inside an EPFD limit of matching
        /// direction. Runs the direction check on the scenario ranges.
        /// </summary>
        private bool GenScenarioIsOK()
        {
            // A missing scenario blocks the page. Otherwise the uplink and downlink ranges are
            // checked together as one sequence.
            if (SelectedScenario == null)
            {
                MessageBox.Show("No scenario has been selected. Select one scenario for export.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return ConfirmFreqRangeDirections(SelectedScenario.UpFreqRanges.Concat(SelectedScenario.DownFreqRanges));
        }

        /// <summary>
        /// Warn (rather than hard-fail) when a generated frequency range overlaps no Article 22 /
        /// Resolution 85 EPFD limit for its transmission direction. This generally means the link
        /// direction was mislabelled, e.g. an uplink band stored as 'E' (space-Earth)
        /// instead of the uplink 'R' (Earth-space).
        /// </summary>
        private bool ConfirmFreqRangeDirections(IEnumerable<FreqRangeItem> ranges)
        {
            // With no limit data or no ranges there is nothing to compare, so the check passes
            // instead of blocking the wizard.
            if (Epfd.limits == null || ranges == null) return true;

            // The rows are materialised once, because the limit rows are scanned again for every
            // range.
            var limitList = Epfd.limits.ToList();
            // A range is suspect when no limit row both overlaps it, with strict bounds, and
            // applies to its EmiRcp. Example: range 17.8-18.6 with EmiRcp 'R', checked against a
            // single 'down' limit 17.3-18.8. The bands overlap, but LimitDirectionApplies returns
            // false, so the range is listed.
            var suspect = ranges.Where(r => !limitList.Any(row =>
                row.Field<double>("min") < r.FreqMax && row.Field<double>("max") > r.FreqMin
                && LimitDirectionApplies(row.Field<string>("link_direction"), r.EmiRcp))).ToList();

            if (!suspect.Any()) return true;

            // Each suspect range becomes one tab-indented line, and the lines are joined with CRLF
            // for the message box.
            string ranges_txt = string.Join("\r\n",
                suspect.Select(r => string.Format("\t{0} - {1} MHz  ({2})", r.FreqMin, r.FreqMax, r.Direction)));
            MessageBoxResult result = MessageBox.Show(
                "The following frequency range(s) do not correspond to any Article 22 / Resolution 85 EPFD limit "
                + "for the indicated transmission direction:\r\n\r\n" + ranges_txt
                + "\r\n\r\nThis is often caused by an incorrect link direction - for example, an uplink band such as "
                + "27.5 - 28.6 GHz must be Earth-space ('R'), not space-Earth ('E'). If you continue, no EPFD limits "
                + "will be applicable to these groups and they will not appear for mask linking."
                + "\r\n\r\nDo you want to continue anyway?",
                "Frequency range direction may be incorrect", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Only an explicit Yes returns true. No keeps the wizard on the current page.
            return result == MessageBoxResult.Yes;
        }

        /// <summary>True if the EPFD limit applies to the transmission direction of the range's emission/reception flag.</summary>
        private static bool LimitDirectionApplies(string linkDirection, string emiRcp)
        {
            // Any EmiRcp other than 'R', including null and 'E', falls through to the space-Earth
            // test and accepts only 'down' or 'is' limits.
            if (emiRcp != null && emiRcp.Equals("R")) // Earth-space (uplink)
                return linkDirection.Equals("up");
            return linkDirection.Equals("down") || linkDirection.Equals("is"); // space-Earth, incl. inter-satellite
        }

        /// <summary>
        /// Wraps the collection in its default CollectionView and attaches the range filter. The
        /// default view is shared per collection instance, so any other binding to the same
        /// collection sees the same filter.
        /// </summary>
        public void AssignGenGroupsDataGrid(System.Collections.ObjectModel.ObservableCollection<GroupItem> lst)
        {
            GenGroupGridEntries = lst;
            GenGroupGridView = GetGenGroupGridCollectionView(lst);
            GenGroupGridView.Filter = OnFilterGenGroupData;
            OnPropertyChanged("GenGroupGridView");
        }

        /// <summary>
        /// A group is shown only when a range is selected and the group strictly overlaps it with
        /// the same direction letter. With no range selected the grid is empty. A null item passes.
        /// </summary>
        private bool OnFilterGenGroupData(object obj)
        {
            GroupItem data_obj = (GroupItem)obj;
            if (data_obj != null)
            {
                if (_selectedGenFreq == null)
                    return false;
                if (data_obj.FreqMin < SelectedGenFreq.FreqMax && data_obj.FreqMax > SelectedGenFreq.FreqMin
                    && data_obj.EmiRcp.Equals(SelectedGenFreq.EmiRcp))
                    return true;
                else
                    return false;
            }
            return true;
        }
        public System.Windows.Data.CollectionView GenGroupGridView
        {
            get; private set;
        }
        public System.Windows.Data.CollectionView GetGenGroupGridCollectionView(System.Collections.ObjectModel.ObservableCollection<GroupItem> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public System.Collections.ObjectModel.ObservableCollection<GroupItem> GenGroupGridEntries
        {
            get;
            private set;
        }

        /// <summary>
        /// The unmerged EPFD limit ranges that match at least one group, filled by AdvanceToGroups
        /// for the select-groups page.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> _freqItems = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();

        public System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> FreqItems
        {
            get { return _freqItems; }
            set
            {
                if (_freqItems == value)
                    return;
                _freqItems = value;
                OnPropertyChanged();
            }
        }

        private FreqRangeItem _selectedFreq;
        public FreqRangeItem SelectedFreq
        {
            get { return _selectedFreq; }
            set
            {
                if (_selectedFreq == value)
                    return;
                _selectedFreq = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(GroupGridView));
                // Refresh re-evaluates Filtered for each group, so the grid tracks the chosen
                // limit range.
                GroupGridView.Refresh();
            }
        }

        /// <summary>
        /// Path used when the target is version 10: it skips every group page and jumps to Finish.
        /// The two flags it records choose the Epfd routine in Finish and the wording in
        /// BuildImportSummary.
        /// </summary>
        private void AdvanceToOrbitsV10()
        {
            v10SourceIsV9 = DB.GetVersionDB(DBFile) < 10;
            // Scenarios are looked up only for a source at version 10 or later. An older source
            // always counts as having none, and so it gets the information message.
            v10HasScenarios = !v10SourceIsV9 && ImportScenario.GetScenarios(DBFile, NoticeID).Count > 0;
            if (!v10HasScenarios)
            {
                MessageBox.Show(
                    "This notice has no scenarios. One scenario will be generated from the notice's frequency assignments; you can refine it on the Scenarios screen.",
                    "No scenarios", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            ShowGenerateChoice = false;
            AdvanceToFinish();
            SelectedTab = ImportWizardTab.Finish;
        }

        /// <summary>
        /// Returns the tab to show next. If the notice has scenarios and the user answers Yes, the
        /// scenario page is returned at once and CanContinue stays false until GetScenarioListView
        /// sets it. Otherwise a group is kept only if it overlaps at least one EPFD limit of its
        /// direction, and each such limit becomes a selectable range.
        /// </summary>
        private int AdvanceToGroups()
        {
            CanContinue = false;

            ScenarioItems = new System.Collections.ObjectModel.ObservableCollection<ImportScenario>(ImportScenario.GetScenarios(DBFile, NoticeID));
            if (ScenarioItems.Count > 0)
            {
                if (MessageBox.Show("Scenarios have been found. \r\nDo you want to create groups from existing scenario(s)?", "Import Groups", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    return ImportWizardTab.GenerateFromScenario;
            }

            FreqItems = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();
            System.Collections.ObjectModel.ObservableCollection<GroupItem> GroupCollection = new System.Collections.ObjectModel.ObservableCollection<GroupItem>();
            // Limits here are only de-duplicated, not merged, so each limit band is its own
            // selectable range. Example: 10.7-11.7 and 11.7-12.2 stay as two entries, where
            // AdvanceToNewGen would join them.
            var mergedLst = Epfd.limits.Select(row => new Freq { min = row.Field<double>("min"), max = row.Field<double>("max"), dir = row.Field<string>("link_direction").Equals("up") ? "R" : "E" });
            mergedLst = mergedLst.Distinct().ToList();

            IEnumerable<System.Data.DataRow> resultTable = DB.QueryFile_IENumerableWrapper(DB.GetAllGroups, DBFile, out _, NoticeID);
            if (resultTable != default)
            {
                foreach (System.Data.DataRow row in resultTable)
                {
                    bool found = false;
                    // A group may match several limits. Each matching limit range is added once,
                    // as FreqRangeItem equality decides, and the group itself is added once after
                    // the loop.
                    foreach (Freq f in mergedLst)
                    {
                        if (row.Field<double>("freq_min") < f.max && row.Field<double>("freq_max") > f.min && row.Field<string>("emi_rcp").Equals(f.dir))
                        {
                            found = true;
                            FreqRangeItem freqRangeItem = new FreqRangeItem() { FreqMin = f.min, FreqMax = f.max, EmiRcp = f.dir, Direction = f.dir.Equals("E") ? "space-Earth" : "Earth-space" };
                            if (!FreqItems.Contains(freqRangeItem))
                                FreqItems.Add(freqRangeItem);
                        }
                    }

                    // A group that matches no limit never reaches the grid, so it cannot be
                    // selected for import.
                    if (found)
                    {
                        GroupItem groupItem = new GroupItem() { Import = false, GroupID = row.Field<int>("grp_id"), FreqMin = row.Field<double>("freq_min"), FreqMax = row.Field<double>("freq_max"), BeamName = row.Field<string>("beam_name"), EmiRcp = row.Field<string>("emi_rcp"), MinElevation = row.IsNull("elev_min") ? default(float?) : row.Field<float>("elev_min") };
                        GroupCollection.Add(groupItem);
                    }
                }
            }

            CanContinue = true;
            AssignGroupsDataGrid(GroupCollection);
            return ImportWizardTab.SelectGroups;
        }

        /// <summary>
        /// Rebuilds Epfd.GroupsToImport from the ticked rows of the whole grid, including rows
        /// hidden by the current filter, and skips repeated IDs. ESOk depends on this having no
        /// repeats, because it adds one dictionary key per group.
        /// </summary>
        private bool GroupsOk()
        {
            Epfd.GroupsToImport.Clear();
            foreach (GroupItem row in GroupGridEntries.AsEnumerable().Where(row => row.Import))
            {
                if (!Epfd.GroupsToImport.Contains(row.GroupID))
                    Epfd.GroupsToImport.Add(row.GroupID);
            }

            // An empty selection is refused with a message, and Next stays on the groups page.
            if (Epfd.GroupsToImport.Count() <= 0)
            {
                MessageBox.Show("Please select at least one group to import", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            else
                return true;
        }

        public System.Windows.Input.ICommand SelectAllGroupsCommand { get; set; }
        /// <summary>
        /// Ticks only the groups visible under the current range filter, using the same Filtered
        /// test as the view. Groups of other ranges keep their state. With no range selected,
        /// Filtered is false for each group, so nothing changes.
        /// </summary>
        private void SelectAllGroups(object parameter)
        {
            if (GroupGridEntries == null)
                return;
            foreach (GroupItem item in GroupGridEntries)
            {
                if (Filtered(item))
                    item.Import = true;
            }
            OnPropertyChanged("GroupGridView");
            GroupGridView.Refresh();
        }

        public System.Windows.Input.ICommand SelectNoneGroupsCommand { get; set; }
        /// <summary>
        /// Clears the tick only on groups that pass the current filter, matching how
        /// SelectAllGroups sets it.
        /// </summary>
        private void SelectNoneGroups(object parameter)
        {
            if (GroupGridEntries == null)
                return;
            foreach (GroupItem item in GroupGridEntries)
            {
                if (Filtered(item))
                    item.Import = false;
            }
            OnPropertyChanged("GroupGridView");
            GroupGridView.Refresh();
        }

        public void AssignGroupsDataGrid(System.Collections.ObjectModel.ObservableCollection<GroupItem> lst)
        {
            GroupGridEntries = lst;
            GroupGridView = GetGroupGridCollectionView(lst);
            GroupGridView.Filter = OnFilterGroupData;
            OnPropertyChanged("GroupGridView");
        }

        private bool OnFilterGroupData(object obj)
        {
            GroupItem data_obj = (GroupItem)obj;
            return Filtered(data_obj);
        }

        /// <summary>
        /// Both the grid filter and the select-all and select-none commands use this test, so they
        /// agree on which groups are visible. A null item counts as visible, and with no range
        /// selected every group is hidden.
        /// </summary>
        private bool Filtered(GroupItem t)
        {
            if (t != null)
            {
                if (_selectedFreq == null)
                    return false;
                if (t.FreqMin < SelectedFreq.FreqMax && t.FreqMax > SelectedFreq.FreqMin
                    && t.EmiRcp.Equals(SelectedFreq.EmiRcp))
                    return true;
                else
                    return false;
            }
            return true;
        }
        public System.Windows.Data.CollectionView GroupGridView
        {
            get; private set;
        }
        public System.Windows.Data.CollectionView GetGroupGridCollectionView(System.Collections.ObjectModel.ObservableCollection<GroupItem> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public System.Collections.ObjectModel.ObservableCollection<GroupItem> GroupGridEntries
        {
            get;
            private set;
        }

        /// <summary>
        /// Binds the orbit grid. OnFilterOrbitData accepts every item, so the view shows the whole
        /// collection.
        /// </summary>
        public void AssignDataGrid(System.Collections.ObjectModel.ObservableCollection<OrbitItem> lst)
        {
            OrbitGridEntries = lst;
            OrbitGridView = GetOrbitGridCollectionView(lst);
            OrbitGridView.Filter = OnFilterOrbitData;
            
            OnPropertyChanged("OrbitGridView");
        }

        private bool OnFilterOrbitData(object obj)
        {
            OrbitItem data_obj = (OrbitItem)obj;
            return true;
        }
        public System.Windows.Data.CollectionView OrbitGridView
        {
            get; private set;
        }
        public System.Windows.Data.CollectionView GetOrbitGridCollectionView(System.Collections.ObjectModel.ObservableCollection<OrbitItem> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public System.Collections.ObjectModel.ObservableCollection<OrbitItem> OrbitGridEntries
        {
            get;
            private set;
        }
        private System.Collections.ObjectModel.ObservableCollection<NoticeToSelect> _availableNotices;
        private NoticeToSelect _selectedNotice;

        /// <summary>
        /// Unlike most setters here, this one raises a change even when the same collection is
        /// assigned again.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NoticeToSelect> AvailableNotices
        {
            get
            {
                return _availableNotices;
            }
            set
            {
                _availableNotices = value;
                OnPropertyChanged("AvailableNotices");
            }
        }

        public NoticeToSelect SelectedNotice
        {
            get
            {
                return _selectedNotice;
            }
            set
            {
                _selectedNotice = value;
                OnPropertyChanged("SelectedNotice");
            }
        }

        /// <summary>
        /// Each radio flag setter refreshes TypeDescription. Next, Prev, AdvanceToFinish,
        /// BuildImportSummary and Finish read the three flags to choose pages and the import
        /// routine.
        /// </summary>
        public bool RBChooseWhatToImport
        {
            get => rbChooseWhatToImport; set
            {
                rbChooseWhatToImport = value;
                OnPropertyChanged("RBChooseWhatToImport");
                CheckImportScenario();
            }
        }

        public bool RBGenerateFromMasks
        {
            get => rbGenerateFromMasks; set
            {
                rbGenerateFromMasks = value;
                OnPropertyChanged("RBGenerateFromMasks");
                CheckImportScenario();
            }
        }

        public bool RBGenerateFromNotice
        {
            get => rbGenerateFromNotice;
            set
            {
                rbGenerateFromNotice = value;
                OnPropertyChanged("RBGenerateFromNotice");
                CheckImportScenario();
            }
        }

        /// <summary>
        /// The checks run in order and a later match overwrites an earlier one. If more than one
        /// flag were true, the generate-from-notice text would win. With none true, the previous
        /// text remains.
        /// </summary>
        private void CheckImportScenario()
        {
            if (RBChooseWhatToImport)
            {
                TypeDescription = "Selected function let you choose which groups will be imported from an existing notice.";
            }
            if (RBGenerateFromMasks)
            {
                TypeDescription = "Selected function would generate groups of frequency assignments from given masks files. You need to indicate which masks to use at the next step.";
            }
            if (RBGenerateFromNotice)
            {
                TypeDescription = "Selected function would generate new groups of frequency assignments from existing groups in an notice subject to Article 22 and/or No. 9.7B EPFD limits while avoiding creation of frequency assignments groups with the same or overlapping frequency band.";
            }
        }

        /// <summary>
        /// dbFile is the source database path chosen in OpenDB. tempSRSFile is read only by
        /// AssignOrbit.
        /// </summary>
        private string dbFile;
        private string tempSRSFile;
        /// <summary>
        /// satName is taken from the notice row in OpenNotice and becomes the default name of an
        /// extracted mask database.
        /// </summary>
        private string satName;
        private string typeDescription;
        private string importStatus;

        public string DBFile
        {
            get { return dbFile; }
            set
            {
                if (dbFile == value)
                    return;
                dbFile = value;
                OnPropertyChanged();
            }
        }
        public string SatName
        {
            get { return satName; }
            set
            {
                if (satName == value)
                    return;
                satName = value;
                OnPropertyChanged();
            }
        }

        public string ImportStatus
        {
            get { return importStatus; }
            set
            {
                if (importStatus == value)
                    return;
                importStatus = value;
                OnPropertyChanged();
            }
        }

        public string TypeDescription
        {
            get { return typeDescription; }
            set
            {
                if (typeDescription == value)
                    return;
                typeDescription = value;
                OnPropertyChanged();
            }
        }

        private bool canContinue;
        /// <summary>
        /// Enables Next. Advance methods clear it while they work and set it again on success. Next
        /// reads the backing field after AdvanceToOrbits to decide whether to move on.
        /// </summary>
        public bool CanContinue
        {
            get { return canContinue; }
            set
            {
                if (canContinue == value)
                    return;
                canContinue = value;
                OnPropertyChanged();
            }
        }
        private bool canCancel;
        public bool CanCancel
        {
            get { return canCancel; }
            set
            {
                if (canCancel == value)
                    return;
                canCancel = value;
                OnPropertyChanged();
            }
        }
        private bool canGoBack;
        public bool CanGoBack
        {
            get { return canGoBack; }
            set
            {
                if (canGoBack == value)
                    return;
                canGoBack = value;
                OnPropertyChanged();
            }
        }
        private bool canFinish;
        /// <summary>
        /// Only AdvanceToFinish sets this to true. Prev and Finish clear it.
        /// </summary>
        public bool CanFinish
        {
            get { return canFinish; }
            set
            {
                if (canFinish == value)
                    return;
                canFinish = value;
                OnPropertyChanged();
            }
        }
        private int selectedTab;
        /// <summary>
        /// Holds an ImportWizardTab constant. Prev steps back by decrementing it on pages with no
        /// explicit rule, so those constants must be numbered in page order.
        /// </summary>
        public int SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (selectedTab == value)
                    return;
                selectedTab = value;
                OnPropertyChanged();
            }
        }

        private int noticeID;
        private int numOrbits;
        private int numGroups;
        private int numES;
        /// <summary>
        /// Choose-what-to-import is the starting mode; the other two flags start false.
        /// </summary>
        private bool rbChooseWhatToImport = true;
        private bool rbGenerateFromMasks = false;
        private bool rbGenerateFromNotice = false;

        public int NumOrbits
        {
            get { return numOrbits; }
            set
            {
                if (numOrbits == value)
                    return;
                numOrbits = value;
                OnPropertyChanged();
            }
        }
        public int NumGroups
        {
            get { return numGroups; }
            set
            {
                if (numGroups == value)
                    return;
                numGroups = value;
                OnPropertyChanged();
            }
        }
        public int NumES
        {
            get { return numES; }
            set
            {
                if (numES == value)
                    return;
                numES = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// target is the destination database path, fixed at construction and passed to every Epfd
        /// import call. useImportScenario marks a choose-what-to-import run that went through a
        /// scenario instead of the group and earth station pages.
        /// </summary>
        private string target;
        private bool useImportScenario;

        private string importSummary;
        public string ImportSummary
        {
            get { return importSummary; }
            set
            {
                if (importSummary == value)
                    return;
                importSummary = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// main is the wizard window; Cancel closes it, and so does a successful Finish. The two
        /// flags that follow are set in AdvanceToOrbitsV10.
        /// </summary>
        private System.Windows.Window main;
        private bool v10HasScenarios;
        private bool v10SourceIsV9;

        /// <summary>
        /// Set by the user, or by OpenDB when the source holds exactly one notice. OpenNotice
        /// refuses values below 1.
        /// </summary>
        public int NoticeID
        {
            get { return noticeID; }
            set
            {
                if (noticeID == value)
                    return;
                noticeID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when importing into an SNS v10 database; the group-population pages
        /// are bypassed.
        /// </summary>
        public bool IsV10 { get; private set; }

        private bool showGenerateChoice = true;
        /// <summary>
        /// Starts as the inverse of IsV10 and is cleared when the version 10 path skips to Finish.
        /// </summary>
        public bool ShowGenerateChoice
        {
            get { return showGenerateChoice; }
            set { showGenerateChoice = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Delegates with isV10 false, so the wizard follows the group and earth station flow.
        /// </summary>
        public ImportWizardViewModel(Window _main, string target_mdb) : this(_main, target_mdb, false)
        {
        }

        /// <summary>
        /// Sets the first page and button states, captures the constructing thread's
        /// synchronization context, and wires each command to its handler. showGenerateChoice is
        /// written through the field, so no change notification is raised here.
        /// </summary>
        public ImportWizardViewModel(Window _main, string target_mdb, bool isV10)
        {
            target = target_mdb;
            IsV10 = isV10;
            showGenerateChoice = !isV10;
            uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
            main = _main;
            ControlsEnabled = true;
            CanContinue = true;
            CanGoBack = false;
            CanFinish = false;
            CanCancel = true;
            SelectedTab = ImportWizardTab.SelectSource;

            useImportScenario = false;

            SelectAllGroupsCommand = new Services.RelayCommand(SelectAllGroups);
            SelectNoneGroupsCommand = new Services.RelayCommand(SelectNoneGroups);
            HelpMeChooseCommand = new Services.RelayCommand(HelpMeChoose);
            CancelCommand = new Services.RelayCommand(Cancel);
            PrevCommand = new Services.RelayCommand(Prev);
            NextCommand = new Services.RelayCommand(Next);
            FinishCommand = new Services.RelayCommand(Finish);
            ExitCommand = new Services.RelayCommand(Cancel);
            HelpCommand = new Services.RelayCommand(ShowHelp);
            OpenDBCommand = new Services.RelayCommand(OpenDB);
            OpenMaskCommand = new Services.RelayCommand(OpenMask);
            OpenNoticeCommand = new Services.RelayCommand(OpenNotice);
            NavigateSupportCommand = new Services.RelayCommand(NavigateSupport);
            // Fills TypeDescription for the default choose-what-to-import mode before the first
            // page shows.
            CheckImportScenario();
        }

        public System.Windows.Input.ICommand HelpMeChooseCommand { get; set; }
        /// <summary>
        /// Opens the help file that sits beside the executable, at the import-options topic.
        /// </summary>
        private void HelpMeChoose(object parameter)
        {
            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm", System.Windows.Forms.HelpNavigator.Topic, "Ref Import options.html");
        }

        public System.Windows.Input.ICommand PrevCommand { get; set; }
        /// <summary>
        /// Steps back one page. The three generate pages return to orbit selection, Finish returns
        /// to the page that led to it, and any other page decrements SelectedTab. Back is disabled
        /// again on the source page, and Next is always re-enabled.
        /// </summary>
        private void Prev(object parameter)
        {
            if (SelectedTab == ImportWizardTab.GenerateFromMasks || SelectedTab == ImportWizardTab.GenerateFromNotice || SelectedTab == ImportWizardTab.GenerateFromScenario)
            {
                SelectedTab = ImportWizardTab.SelectOrbits;
            }
            else if (SelectedTab == ImportWizardTab.Finish)
            {
                if (RBChooseWhatToImport && !useImportScenario)
                    SelectedTab = ImportWizardTab.SelectEarthStations;
                // A scenario-based choose run goes back to the source page and clears
                // useImportScenario, so the next pass through the orbit page asks about scenarios
                // again.
                if (RBChooseWhatToImport && useImportScenario)
                {
                    SelectedTab = ImportWizardTab.SelectSource;
                    useImportScenario = false;
                }
                if (RBGenerateFromMasks)
                    SelectedTab = ImportWizardTab.GenerateFromMasks;
                if (RBGenerateFromNotice)
                    SelectedTab = ImportWizardTab.GenerateFromNotice;
            }
            else
            {
                SelectedTab--;
            }
            if(SelectedTab==ImportWizardTab.SelectSource)
                CanGoBack = false;
            CanContinue = true;
            CanFinish = false;
        }

        public System.Windows.Input.ICommand NextCommand { get; set; }
        /// <summary>
        /// Validates the current page and, if it passes, prepares and shows the next one. A failed
        /// check leaves SelectedTab unchanged, but CanGoBack has already been set true.
        /// </summary>
        private void Next(object parameter)
        {
            CanGoBack = true;
            switch (SelectedTab)
            {
                case ImportWizardTab.SelectSource: //start finding orbits
                    useImportScenario = false;
                    AdvanceToOrbits();
                    // The field is read here because AdvanceToOrbits leaves it false when it
                    // refuses the source database version.
                    if (canContinue)
                        SelectedTab = ImportWizardTab.SelectOrbits;
                    break;
                case ImportWizardTab.SelectOrbits: //orbits are found, check values
                    // OrbitsOk fills Epfd.OrbitsToImport before any branch is taken, so every
                    // later path sees the chosen orbital planes.
                    if (OrbitsOk())
                    {
                        if (IsV10)
                        {
                            AdvanceToOrbitsV10();
                            break;
                        }
                        if (RBChooseWhatToImport)
                        {
                            SelectedTab = AdvanceToGroups();
                            // useImportScenario is taken from the tab AdvanceToGroups returned, so
                            // AdvanceToFinish, Prev and Finish later follow the scenario branch.
                            useImportScenario = SelectedTab == ImportWizardTab.GenerateFromScenario;
                        }
                        else if (RBGenerateFromMasks)
                            SelectedTab = ImportWizardTab.GenerateFromMasks;
                        else if (RBGenerateFromNotice)
                        {
                            // The ranges are built before the tab switches, so the page opens with
                            // its list already filled.
                            AdvanceToNewGen();
                            SelectedTab = ImportWizardTab.GenerateFromNotice;
                        }
                    }
                    break;
                case ImportWizardTab.SelectGroups: //group frequencies are found, check values
                    if (GroupsOk())
                    {
                        AdvanceToES();
                        SelectedTab = ImportWizardTab.SelectEarthStations;
                    }
                    break;
                case ImportWizardTab.SelectEarthStations: //select groups and mask id, check all values
                    if (ESOk())
                    {
                        AdvanceToFinish();
                        SelectedTab = ImportWizardTab.Finish;
                    }
                    break;
                case ImportWizardTab.GenerateFromMasks: //find masks, check if mask file contain full data and OK
                    if (GenMaskIsOK())
                    {
                        AdvanceToFinish();
                        SelectedTab = ImportWizardTab.Finish;
                    }
                    break;
                case ImportWizardTab.GenerateFromNotice: //generate new groups
                    if (GenNewIsOK())
                    {
                        AdvanceToFinish();
                        SelectedTab = ImportWizardTab.Finish;
                    }
                    break;
                case ImportWizardTab.GenerateFromScenario: //generate from import scenario
                    if (GenScenarioIsOK())
                    {
                        AdvanceToFinish();
                        SelectedTab = ImportWizardTab.Finish;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Computes the counts for the summary page from the active selection path, then builds the
        /// summary text. Next stays disabled on this page and only Finish can proceed. Counts that
        /// the active branch does not set keep their earlier values.
        /// </summary>
        private void AdvanceToFinish()
        {
            CanContinue = false;
            CanFinish = false;
            NumOrbits = Epfd.OrbitsToImport.Count();
            if (RBChooseWhatToImport && !useImportScenario)
            {
                NumGroups = Epfd.GroupsToImport.Count();
                // Earth stations are summed over all groups, since EsToImport maps each group to
                // its chosen sequence numbers. Example: group 1 with stations 1 and 3 and group 2
                // with station 2 give NumES 3.
                int numES = 0;
                foreach (var grp in Epfd.EsToImport)
                {
                    numES += grp.Value.Count();
                }
                NumES = numES;
            }

            if (RBChooseWhatToImport && useImportScenario && SelectedScenario != null)
            {
                // On the scenario and generate paths each frequency range counts as one group with
                // one earth station, so NumES is set equal to NumGroups.
                NumGroups = SelectedScenario.UpFreqRanges.Count + SelectedScenario.DownFreqRanges.Count;
                NumES = NumGroups;
            }

            if (RBGenerateFromNotice)
            {
                NumGroups = GenFreqItems.Count();
                NumES = NumGroups;
            }

            if (RBGenerateFromMasks)
            {
                NumGroups = MaskGroupItems.Count();
                NumES = NumGroups;
            }

            ImportSummary = BuildImportSummary();
            CanFinish = true;
        }

        /// <summary>What the final Import page will say about to be imported.</summary>
        private string BuildImportSummary()
        {
            // Example: NumOrbits 1 gives '1 orbital plane' and 3 gives '3 orbital planes'. Groups,
            // stations and scenarios are pluralised the same way.
            string planes = string.Format("{0} orbital plane{1}", NumOrbits, NumOrbits == 1 ? "" : "s");

            // The version 10 text ignores group counts. With scenarios, it counts them again from
            // the source database. Without scenarios, it says whether the generated scenario comes
            // from masks or from the notice.
            if (IsV10)
            {
                if (v10HasScenarios)
                {
                    int scn = ImportScenario.GetScenarios(DBFile, NoticeID).Count;
                    return string.Format("Notice {0} will be imported as-is into the SNS v10 database: ", NoticeID)
                        + string.Format("{0} scenario{1} with their frequency ranges, operating ", scn, scn == 1 ? "" : "s")
                        + "parameters and mask links, plus " + planes + ".";
                }
                return string.Format("Notice {0} has no scenarios; one scenario will be generated from ", NoticeID)
                    + (RBGenerateFromMasks ? "the mask database" : "the notice's frequency assignments")
                    + ", together with " + planes + ".";
            }

            // The scenario case must be tested before the plain choose case, which would also
            // match it.
            if (RBChooseWhatToImport && useImportScenario)
                return "A group set will be created from the selected scenario "
                    + string.Format("({0} frequency range{1}), with {2}.", NumGroups, NumGroups == 1 ? "" : "s", planes);
            if (RBChooseWhatToImport)
                return string.Format("{0} group{1} and {2} associated earth ", NumGroups, NumGroups == 1 ? "" : "s", NumES)
                    + "station" + (NumES == 1 ? "" : "s") + " will be imported, with " + planes + ".";
            if (RBGenerateFromNotice)
                return string.Format("{0} group{1} will be generated from the notice's ", NumGroups, NumGroups == 1 ? "" : "s")
                    + "frequency assignments, with " + planes + ".";
            // Reached when no other flag is set, so it gives the mask wording.
            return string.Format("{0} group{1} will be generated from the mask ", NumGroups, NumGroups == 1 ? "" : "s")
                + "database, with " + planes + ".";
        }

        public System.Windows.Input.ICommand FinishCommand { get; set; }
        /// <summary>
        /// Disables navigation, shows a wait window and runs the chosen Epfd import on a worker
        /// thread. Meanwhile the UI thread loops, pushing an empty Background-priority frame
        /// through the dispatcher each time. This lets pending input and rendering for the wait
        /// window run, while the method still returns only after the import ends.
        /// </summary>
        private void Finish(object parameter)
        {
            CanGoBack = false;
            CanFinish = false;
            CanCancel = false;

            bool res = false;

            WaitViewModel vm = new WaitViewModel();
            ProgressWaitWindow window = new ProgressWaitWindow(vm);
            window.Show();
            var t = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (IsV10)
                {
                    // v10SourceIsV9 is tested first. AdvanceToOrbitsV10 never sets v10HasScenarios
                    // for such sources anyway. The return ends the lambda, so none of the
                    // mode-based routines below also run.
                    if (v10SourceIsV9)
                        res = Epfd.ImportV9ToV10(vm, DBFile, target, NoticeID, OrbitGridEntries);
                    else
                        res = v10HasScenarios
                            ? Epfd.ImportV10AsIs(vm, DBFile, target, NoticeID, OrbitGridEntries)
                            : Epfd.ImportV10Generate(vm, DBFile, target, NoticeID, OrbitGridEntries);
                    return;
                }

                if (RBChooseWhatToImport && !useImportScenario)
                {
                    res = Epfd.Import(vm, DBFile, target, NoticeID, OrbitGridEntries);
                }

                if (RBChooseWhatToImport && useImportScenario)
                {
                    res = Epfd.ImportGenerateFromScenario(vm, DBFile, target, NoticeID, SelectedScenario, OrbitGridEntries);
                }

                if (RBGenerateFromNotice)
                {
                    // Generating from the notice and generating from masks share
                    // ImportGenerateGroups. They differ only in the ranges passed: the merged,
                    // clipped limit ranges or the merged mask ranges.
                    res = Epfd.ImportGenerateGroups(vm, DBFile, target, NoticeID, GenFreqItems, OrbitGridEntries);
                }

                if (RBGenerateFromMasks)
                {
                    res = Epfd.ImportGenerateGroups(vm, DBFile, target, NoticeID, MaskGroupItems, OrbitGridEntries);
                }
            });
            // res is written on the worker thread and read only after IsCompleted is true.
            while (!t.IsCompleted)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
            }
            window.Close();

            CanGoBack = true;
            CanCancel = true;

            // On failure the wizard stays open with Back and Cancel enabled. CanFinish is not
            // restored here, so reaching Finish again goes through AdvanceToFinish.
            if (res)
            {
                MessageBox.Show("Import is completed." + BuildScenarioImportSummary(), "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                main.Close();
            }
        }

        /// <summary>
        /// After a scenario-driven (generate new groups) import, lists any optional parameters the
        /// scenario did not provide, so the user knows which ones to supply (e.g. on the Validation
        /// step) rather than have them silently left empty. Returns an empty string when the
        /// scenario brought everything.
        /// </summary>
        private string BuildScenarioImportSummary()
        {
            // Only the scenario path has anything to report. Every other path returns an empty
            // string, so the success message stays unchanged.
            if (!useImportScenario || SelectedScenario == null)
                return string.Empty;

            // Population and exclusion zone are expected only when the scenario has uplink ranges,
            // while minimum elevation is always expected. Example: a downlink-only scenario
            // lacking all three lists only 'Minimum elevation'.
            bool hasUp = SelectedScenario.UpFreqRanges != null && SelectedScenario.UpFreqRanges.Any();
            var missing = new List<string>();
            if (!SelectedScenario.HasMinElev)
                missing.Add("Minimum elevation");
            if (hasUp && !SelectedScenario.HasPopulation)
                missing.Add("Earth station population (average distance / density)");
            if (hasUp && !SelectedScenario.HasExclusionZone)
                missing.Add("Exclusion zone (No. 22 method)");

            if (!missing.Any())
                return string.Empty;

            // Each missing item becomes a bullet line under a heading, followed by a closing note
            // about the Validation step.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("\r\n\r\nThe following optional parameters were not specified in the scenario and were not written:\r\n");
            foreach (string m in missing)
                sb.Append("\r\n\t\u2022 " + m);
            sb.Append("\r\n\r\nThis can be expected when the scenario does not cover the corresponding direction. You can provide them at the Validation step if they are required.");
            return sb.ToString();
        }

        public System.Windows.Input.ICommand OpenNoticeCommand { get; set; }
        /// <summary>
        /// Checks the source and notice in this order: file exists, ID at least 1, query succeeds,
        /// notice found, ntc_type 'N', ntf_rsn 'C' or 'N'. CanContinue is cleared first, so any
        /// failed check leaves Next disabled. On success it stores the satellite name and offers to
        /// extract embedded masks.
        /// </summary>
        private void OpenNotice(object parameter)
        {
            CanContinue = false;

            if (string.IsNullOrEmpty(DBFile) || !System.IO.File.Exists(DBFile))
            {
                MessageBox.Show("Please select first a source database", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (NoticeID < 1)
            {
                MessageBox.Show("Not a valid notice ID", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            IEnumerable<System.Data.DataRow> resultTable = DB.QueryFile_IENumerableWrapper(DB.GetNotice, DBFile, out bool ret, NoticeID);
            if (!ret || resultTable == null)
            {
                MessageBox.Show("Not valid database file or file is locked", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only the first returned row is examined.
            System.Data.DataRow row = resultTable.FirstOrDefault();

            if (row == null)
            {
                MessageBox.Show("No notice is found with the given notice ID", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!row.Field<string>("ntc_type").Equals("N"))
            {
                MessageBox.Show("Provided notice is not a non-GSO type of network", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!row.Field<string>("ntf_rsn").Equals("C") && !row.Field<string>("ntf_rsn").Equals("N"))
            {
                MessageBox.Show("Only notice with C or N notification reason could be selected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            SatName = row.Field<string>("sat_name");
            CanContinue = true;

            // Runs after CanContinue is set, so declining or failing the extraction does not block
            // the wizard.
            OfferToExtractEmbeddedMasks();
        }

        /// <summary>
        /// If the source database carries EPFD masks embedded for the selected notice (captured by
        /// SpaceCap / BRSIS), offer to decompress them into a mask
        /// database so the import can use them.
        /// </summary>
        private void OfferToExtractEmbeddedMasks()
        {
            // A count of zero or less means there is nothing to offer, and no prompt is shown.
            int count = Epfd.CountEmbeddedEpfdMasks(DBFile, NoticeID);
            if (count <= 0)
                return;

            MessageBoxResult ask = MessageBox.Show(
                string.Format("This database contains {0} EPFD mask(s) embedded for notice {1} (captured by SpaceCap / BRSIS).\r\n\r\n", count, NoticeID)
                + "Do you want to extract them now into a new mask database?",
                "EPFD masks found", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (ask != MessageBoxResult.Yes)
                return;

            // The new mask database starts as a copy of an empty template. Without the template,
            // nothing is extracted.
            string emptyDb = Operations.GetEmptyMasksDB();
            if (string.IsNullOrEmpty(emptyDb))
            {
                MessageBox.Show("Cannot find the empty mask database template. Aborting extraction.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Services.FileDialogViewModel fdvm = new Services.FileDialogViewModel()
            {
                Extension = ".mdb",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = SatName + "_masks.mdb",
                Title = "Save extracted mask database as",
                RestoreDirectory = true,
                Multiselect = false,
            };
            // A null FileName after the dialog is treated as the user cancelling the save.
            fdvm.SaveCommand.Execute(null);
            if (fdvm.FileName == null)
                return;
            string maskDb = fdvm.FileName;

            try
            {
                // Any existing file at the chosen path is deleted and replaced by the template
                // copy. An IO error is shown and extraction is abandoned.
                if (File.Exists(maskDb))
                    File.Delete(maskDb);
                File.Copy(emptyDb, maskDb);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot create the mask database: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            WaitViewModel vm = new WaitViewModel();
            ProgressWaitWindow window = new ProgressWaitWindow(vm);
            // Progress<string> captures the UI thread's synchronization context when it is created
            // here. Status strings reported by the worker are therefore posted back to this thread
            // before they update the wait window.
            var progress = new Progress<string>(s => vm.Status = s);
            window.Show();

            int stored = 0;
            List<string> errors = new List<string>();
            // The extraction returns the number of masks stored and a list of error texts. Both
            // are copied out of the lambda and read after the wait loop.
            var t = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                var result = Epfd.ExtractEmbeddedEpfdMasks(DBFile, NoticeID, maskDb, progress);
                stored = result.Item1;
                errors = result.Item2;
            });
            while (!t.IsCompleted)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
            }
            window.Close();

            // With nothing stored, the new mask database is deleted and any errors are shown.
            if (stored == 0)
            {
                MessageBox.Show("No masks could be extracted." + (errors.Any() ? "\r\n\r\n" + string.Join("\r\n", errors) : ""),
                    "Extraction failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                WrapperUtils.SafeDelete(maskDb);
                return;
            }

            // Only a database holding at least one mask becomes the selected mask file for later
            // steps.
            Epfd.MaskFileSelected = maskDb;

            string report = string.Format("Extracted {0} of {1} mask(s) into:\r\n{2}", stored, count, maskDb);
            if (errors.Any())
                report += "\r\n\r\nThe following could not be extracted:\r\n" + string.Join("\r\n", errors);
            // The icon is a warning when some masks failed, otherwise information. Example: 5
            // found and 4 stored gives 'Extracted 4 of 5 mask(s)' followed by the one failure
            // text.
            MessageBox.Show(report, "Extraction complete", MessageBoxButton.OK, errors.Any() ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }

        public System.Windows.Input.ICommand CancelCommand { get; set; }
        public System.Windows.Input.ICommand ExitCommand { get; set; }
        /// <summary>
        /// Cancel and Exit both run this and close the wizard without importing.
        /// </summary>
        private void Cancel(object parameter)
        {
            main.Close();
        }

        public System.Windows.Input.ICommand HelpCommand { get; set; }
        private void ShowHelp(object parameter)
        {
            System.Windows.Forms.Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm", System.Windows.Forms.HelpNavigator.Topic, "3.SRS-import.htm");
        }

        public System.Windows.Input.ICommand NavigateSupportCommand { get; set; }
        /// <summary>
        /// Opens a new mail message through the system's default mail handler, with a preset
        /// subject.
        /// </summary>
        private void NavigateSupport(object parameter)
        {
            System.Diagnostics.Process.Start("mailto:support@helpdesk.example?subject=Need%20help%20with%20" + "EPFDPrepare");
        }

        public System.Windows.Input.ICommand OpenDBCommand { get; set; }
        /// <summary>
        /// Lets the user pick the source database, starting in a default folder only if that folder
        /// exists. It then queries DB.GetNonGEO. If exactly one distinct ntc_id comes back,
        /// NoticeID is filled in. A failed query, no notices or several notices leave NoticeID
        /// unchanged.
        /// </summary>
        private void OpenDB(object parameter)
        {
            Services.FileDialogViewModel fdvm = new Services.FileDialogViewModel()
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Select source SRS database",
                Multiselect = false,
            };
            if (System.IO.Directory.Exists("C:\\BR_SOFT\\SRS_DB\\"))
                fdvm.InitialDirectory = "C:\\BR_SOFT\\SRS_DB\\";
            fdvm.OpenCommand.Execute(null);
            if (fdvm.FileName == null)
                return;

            DBFile = fdvm.FileName;
            ControlsEnabled = true;

            IEnumerable<System.Data.DataRow> resultTable = DB.QueryFile_IENumerableWrapper(DB.GetNonGEO, DBFile, out bool res);
            if (res)
            {
                if (resultTable != null)
                {
                    List<int> notices = resultTable.Select(r => r.Field<int>("ntc_id")).Distinct().ToList();

                    if (notices.Count == 1)
                        NoticeID = notices[0];
                }
            }
        }

        public System.Windows.Input.ICommand OpenMaskCommand { get; set; }
        /// <summary>
        /// Reads and validates the chosen mask database for the current notice. Any Fatal or Error
        /// entry blocks the file and is shown to the user. If the list holds no such entry, the
        /// file is accepted and the mask ranges are built. Awaiting ReadMaskData keeps the UI
        /// thread free while it runs.
        /// </summary>
        private async void OpenMask(object parameter)
        {
            Services.FileDialogViewModel fdvm = new Services.FileDialogViewModel()
            {
                Extension = ".MDB",
                Filter = "MS Access Files (*.mdb)|*.mdb",
                FileName = "*.mdb",
                Title = "Select mask database",
                Multiselect = false,
            };
            fdvm.OpenCommand.Execute(null);
            if (fdvm.FileName == null)
                return;

            var tsk = Epfd.ReadMaskData(fdvm.FileName, NoticeID, false);
            await tsk;
            // Result is read only after the await has completed, so it does not block.
            List<ValErrorItem> errList = tsk.Result;

            // Example: a list holding only an entry whose severity is neither Fatal nor Error
            // makes matched false but leaves errs empty. The mask is then loaded with no message.
            bool matched = errList.Count == 0;
            string errs = "";
            if (!matched)
            {
                if (errList.Any(r => r.Severity.Equals("Fatal")))
                    errs = "Fatal errors were found in the mask database which prevents its opening:\r\n\r\n"
                        + string.Join("\r\n", errList.Where(r => r.Severity.Equals("Fatal")).Select(r => r.Message).ToList()) + "\r\n\r\n";
                if (errList.Any(r => r.Severity.Equals("Error")))
                    errs += "Less severe errors were found. Please use 'Prepare Mask data' dialog to review these errors:\r\n\r\n"
                        + string.Join("\r\n", errList.Where(r => r.Severity.Equals("Error")).Select(r => r.Message).ToList());

                if (!string.IsNullOrEmpty(errs))
                    MessageBox.Show(errs, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Fatal and Error texts are shown together in one box when both occur. Either kind
            // leaves MaskFile unchanged and the page unbuilt.
            if (string.IsNullOrEmpty(errs))
            {
                MaskFile = fdvm.FileName;
                AdvanceToMaskGen();
            }
        }

        private string maskFile;
        private MaskItemDetailed _selectedMaskItem;

        public MaskItemDetailed SelectedMaskItem
        {
            get { return _selectedMaskItem; }
            set
            {
                if (_selectedMaskItem == value)
                    return;
                _selectedMaskItem = value;
                OnPropertyChanged("MaskItemDetailed");
            }
        }
        /// <summary>
        /// Set by OpenMask only after the file passes validation, and copied into
        /// Epfd.MaskFileSelected by AdvanceToMaskGen.
        /// </summary>
        public string MaskFile
        {
            get { return maskFile; }
            set
            {
                if (maskFile == value)
                    return;
                maskFile = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand AssignOrbitCommand { get; set; }
        /// <summary>
        /// Needs a selected mask row, then opens a modal dialog for that row with the selected
        /// notice's ID and tempSRSFile. Afterwards it raises a change on SelectedMaskItem so
        /// bindings re-read it.
        /// </summary>
        private void AssignOrbit(object parameter)
        {
            if (SelectedMaskItem == null)
            {
                MessageBox.Show("Please select group/mask row first", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            MaskOrbit dialog = new MaskOrbit(SelectedNotice.NoticeID, tempSRSFile, SelectedMaskItem);
            dialog.ShowDialog();
            OnPropertyChanged(nameof(SelectedMaskItem));
        }

        
        /// <summary>
        /// Merged mask ranges for the generate-from-masks page. AdvanceToFinish counts them, and
        /// Finish passes them to ImportGenerateGroups.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> _maskGroupItems = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();

        public System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> MaskGroupItems
        {
            get { return _maskGroupItems; }
            set
            {
                if (_maskGroupItems == value)
                    return;
                _maskGroupItems = value;
                OnPropertyChanged();
            }
        }

        private FreqRangeItem _selectedMaskGroup;

        public FreqRangeItem SelectedMaskGroup
        {
            get { return _selectedMaskGroup; }
            set
            {
                if (_selectedMaskGroup == value)
                    return;
                _selectedMaskGroup = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MaskGroupGridView));
                // Refresh re-runs OnFilterMaskGroupData, so the mask grid follows the chosen
                // range.
                MaskGroupGridView.Refresh();
            }
        }
        /// <summary>
        /// Builds the generate-from-masks page from Epfd.MaskData. Each mask gives a Freq: 'R' for
        /// EIRP_ES masks, 'E' for all others. These are merged per direction and shown as ranges
        /// beside the full mask grid. The mask file is recorded as selected only once the page is
        /// built.
        /// </summary>
        private void AdvanceToMaskGen()
        {
            CanContinue = false;

            System.Collections.ObjectModel.ObservableCollection<FreqRangeItem> range = new System.Collections.ObjectModel.ObservableCollection<FreqRangeItem>();
            List<Freq> mergedLst = Epfd.MaskData.Select(row => new Freq { min = row.LowFrequency, max = row.HighFrequency, dir = row.Type == Epfd.MaskType.EIRP_ES ? "R" : "E" }).ToList();
            mergedLst = mergedLst.Distinct().ToList();

            bool merged = true;
            int toBeRemoved = 0;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < mergedLst.Count; i++)
                {
                    for (int j = 0; j < mergedLst.Count; j++)
                    {
                        if (i == j) continue;
                        Freq m = mergedLst[i];
                        Freq n = mergedLst[j];
                        if (m.dir.Equals(n.dir))
                        {
                            // Only containment merges here, not the overlap or touching test used
                            // for limits. Example: 10.7-11.7 and 11.0-11.5 become 10.7-11.7.
                            // Partially overlapping 10.7-11.2 and 11.0-11.7, or adjacent 10.7-11.2
                            // and 11.2-11.7, stay separate.
                            if ((m.min >= n.min && m.max <= n.max) || (n.min >= m.min && n.max <= m.max))
                            {
                                merged = true;
                                m.min = Math.Min(m.min, n.min);
                                m.max = Math.Max(m.max, n.max);
                                toBeRemoved = j;
                                break;
                            }
                        }
                    }
                    if (merged)
                        break;
                }

                if (merged)
                {
                    mergedLst.RemoveAt(toBeRemoved);
                }
            }

            // Masks are not clipped to notice groups; each merged range is offered as it stands.
            foreach (Freq f in mergedLst)
            {
                FreqRangeItem freqRangeItem = new FreqRangeItem() { FreqMin = f.min, FreqMax = f.max, EmiRcp = f.dir, Direction = f.dir.Equals("E") ? "space-Earth" : "Earth-space" };
                if (!range.Contains(freqRangeItem))
                    range.Add(freqRangeItem);
            }

            MaskGroupItems = range;
            AssignMaskGroupDataGrid(new System.Collections.ObjectModel.ObservableCollection<MaskItemDetailed>(Epfd.MaskData));

            CanContinue = true;
            Epfd.MaskFileSelected = maskFile;
        }

        /// <summary>
        /// An empty range list is a hard stop. Otherwise the direction check may still ask the user
        /// to confirm.
        /// </summary>
        private bool GenMaskIsOK()
        {
            if (!MaskGroupItems.Any())
            {
                MessageBox.Show("No groups can be generated. Please check that mask database contain any valid mask.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return ConfirmFreqRangeDirections(MaskGroupItems);
        }

        public void AssignMaskGroupDataGrid(System.Collections.ObjectModel.ObservableCollection<MaskItemDetailed> lst)
        {
            MaskGroupGridEntries = lst;
            MaskGroupGridView = GetMaskGroupGridCollectionView(lst);
            MaskGroupGridView.Filter = OnFilterMaskGroupData;
            OnPropertyChanged("MaskGroupGridView");
        }

        /// <summary>
        /// A mask is shown only when it strictly overlaps the selected range with the same
        /// direction letter in _EmiRcp. With no range selected, every mask is hidden.
        /// </summary>
        private bool OnFilterMaskGroupData(object obj)
        {
            MaskItemDetailed data_obj = (MaskItemDetailed)obj;
            if (data_obj != null)
            {
                if (_selectedMaskGroup == null)
                    return false;
                if (data_obj.LowFrequency < SelectedMaskGroup.FreqMax && data_obj.HighFrequency > SelectedMaskGroup.FreqMin
                    && data_obj._EmiRcp.Equals(SelectedMaskGroup.EmiRcp))
                    return true;
                else
                    return false;
            }
            return true;
        }
        public System.Windows.Data.CollectionView MaskGroupGridView
        {
            get; private set;
        }
        public System.Windows.Data.CollectionView GetMaskGroupGridCollectionView(System.Collections.ObjectModel.ObservableCollection<MaskItemDetailed> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public System.Collections.ObjectModel.ObservableCollection<MaskItemDetailed> MaskGroupGridEntries
        {
            get;
            private set;
        }
        private System.Collections.ObjectModel.ObservableCollection<GroupListItem> _groupListItems = new System.Collections.ObjectModel.ObservableCollection<GroupListItem>();

        public System.Collections.ObjectModel.ObservableCollection<GroupListItem> GroupListItems
        {
            get { return _groupListItems; }
            set
            {
                if (_groupListItems == value)
                    return;
                _groupListItems = value;
                OnPropertyChanged();
            }
        }

        private GroupListItem _selectedGroup;
        /// <summary>
        /// Changing the group refreshes the earth station grid so it shows only that group's
        /// stations.
        /// </summary>
        public GroupListItem SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                if (_selectedGroup == value)
                    return;
                _selectedGroup = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ESGridView));
                ESGridView.Refresh();
            }
        }

        /// <summary>
        /// Adds one list entry per chosen group and loads all earth stations of each group. The
        /// first station returned for each group starts ticked, so ESOk passes without further
        /// clicks. Example: a group with three returned stations gets only the first ticked.
        /// </summary>
        private void AdvanceToES()
        {
            CanContinue = false;
            GroupListItems = new System.Collections.ObjectModel.ObservableCollection<GroupListItem>();

            foreach(int grp in Epfd.GroupsToImport)
            {
                GroupListItems.Add(new GroupListItem() { GroupID=grp});
            }

            System.Collections.ObjectModel.ObservableCollection<EarthStationItem> ESCollection = new System.Collections.ObjectModel.ObservableCollection<EarthStationItem>();
            foreach (int grp in Epfd.GroupsToImport)
            {
                bool first = true;
                // One query per group. A null result adds no stations for that group, and ESOk
                // then refuses the page.
                IEnumerable<System.Data.DataRow> resultTable = DB.QueryFile_IENumerableWrapper(DB.GetESByGrpId, DBFile, out bool res, grp);
                if (resultTable != null)
                {
                    foreach (System.Data.DataRow row in resultTable)
                    {
                        ESCollection.Add(new EarthStationItem() { Import = first, GroupID = grp, SeqNo = row.Field<Int16>("seq_no"), StnName = row.Field<string>("stn_name"), Type = row.Field<string>("stn_type"), Gain = row.IsNull("gain") ? default(float?) : row.Field<float>("gain"), NoiseTemp = row.IsNull("noise_t") ? default(int?) : row.Field<int>("noise_t"), Description = row.Field<string>("Description") });
                        first = false;
                    }
                }
            }
            CanContinue = true;
            AssignEarthDataGrid(ESCollection);
        }

        /// <summary>
        /// Rebuilds Epfd.EsToImport as a map from group ID to ticked sequence numbers, checking
        /// every group including those the filter hides. The first group with no ticked station
        /// stops the check with a message, and Next stays on this page.
        /// </summary>
        private bool ESOk()
        {
            Epfd.EsToImport.Clear();
            foreach (int grp in Epfd.GroupsToImport)
            {
                if (!ESGridEntries.Where(r => r.GroupID == grp && r.Import).Any())
                {
                    MessageBox.Show(string.Format("Please select earth station for grp_id={0}", grp), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // Dictionary Add throws on a repeated key. GroupsOk keeps GroupsToImport free of
                // repeats, so each group is added once.
                Epfd.EsToImport.Add(grp, ESGridEntries.Where(r => r.GroupID == grp && r.Import).Select(r => r.SeqNo).ToList());
            }

            if (Epfd.EsToImport.Count() > 0)
                return true;
            else
                return false;
        }

        public void AssignEarthDataGrid(System.Collections.ObjectModel.ObservableCollection<EarthStationItem> lst)
        {
            ESGridEntries = lst;
            ESGridView = GetESGridCollectionView(lst);
            ESGridView.Filter = OnFilterEarthData;
            OnPropertyChanged("ESGridView");
        }

        /// <summary>
        /// Stations are shown only for the selected group; with no group selected, the grid is
        /// empty. A null item passes.
        /// </summary>
        private bool OnFilterEarthData(object obj)
        {
            EarthStationItem data_obj = (EarthStationItem)obj;
            if (data_obj != null)
            {
                if (_selectedGroup == null)
                    return false;
                if (data_obj.GroupID==(_selectedGroup.GroupID))
                    return true;
                else
                    return false;
            }
            return true;
        }
        public System.Windows.Data.CollectionView ESGridView
        {
            get; private set;
        }
        public System.Windows.Data.CollectionView GetESGridCollectionView(System.Collections.ObjectModel.ObservableCollection<EarthStationItem> gridEntries)
        {
            return (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(gridEntries);
        }
        public System.Collections.ObjectModel.ObservableCollection<EarthStationItem> ESGridEntries
        {
            get;
            private set;
        }


        /// <summary>
        /// Filled by AdvanceToGroups with the notice's scenarios for the scenario page.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ImportScenario> _scenarioItems = new System.Collections.ObjectModel.ObservableCollection<ImportScenario>();
        public System.Collections.ObjectModel.ObservableCollection<ImportScenario> ScenarioItems
        {
            get { return _scenarioItems; }
            set
            {
                if (_scenarioItems == value)
                    return;
                _scenarioItems = value;
                OnPropertyChanged();
            }
        }

        private ImportScenario _selectedScenario;        
        public ImportScenario SelectedScenario
        {
            get { return _selectedScenario; }
            set
            {
                if (_selectedScenario == value)
                    return;
                _selectedScenario = value;
                OnPropertyChanged();
                // Each change rebuilds the read-only detail list, which also re-enables Next.
                AssignScenarioListView(_selectedScenario);
            }
        }

        public void AssignScenarioListView(ImportScenario scn)
        {
            ScenarioListView = GetScenarioListView(scn);
            OnPropertyChanged("ScenarioListView");
        }

        public System.Windows.Data.CollectionView ScenarioListView
        {
            get; private set;
        }
        /// <summary>
        /// Flattens the scenario into display rows. White-on-black section rows come first, then
        /// rows for ID, name, parameters, uplink and downlink ranges, latitude ranges, and each
        /// mask link with its orbits. A null scenario gives a null view and leaves CanContinue
        /// unchanged.
        /// </summary>
        public System.Windows.Data.CollectionView GetScenarioListView(ImportScenario scn)
        {
            if (scn == null)
                return null;

            // This is where the scenario page gets Next back after AdvanceToGroups left it
            // disabled.
            CanContinue = true;
            List<ItemVm> scnList = new List<ItemVm>()
                {
                    new ItemVm("Scenario", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true),
                    new ItemVm(string.Format("Scenario ID:\t{0}", scn.ScenarioId), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm("Scenario Name:\t" + scn.ScenarioName, System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm("Parameters", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true),
                    new ItemVm(string.Format("Exclusion zone angle:\t{0}", scn.XZone), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm(string.Format("Minimum elevation angle:\t{0}", scn.MinElev), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm(string.Format("Average Distance:\t{0}", scn.Distance), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm(string.Format("Density:\t{0}", scn.Density), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm(string.Format("Number of simultaneously tracked satellites:\t{0}", scn.NbrSatTd), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White),
                    new ItemVm("Applicable Frequencies (Uplink)", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true),
                };
            foreach (FreqRangeItem ri in scn.UpFreqRanges)
            {
                scnList.Add(new ItemVm(string.Format("Frequency Range:\t{0} - {1}", ri.FreqMin, ri.FreqMax), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White));
            }
            scnList.Add(new ItemVm("Applicable Frequencies (Downlink)", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true));
            foreach (FreqRangeItem ri in scn.DownFreqRanges)
            {
                scnList.Add(new ItemVm(string.Format("Frequency Range:\t{0} - {1}", ri.FreqMin, ri.FreqMax), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White));
            }

            scnList.Add(new ItemVm("Downlink Nco latitude ranges", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true));
            // Each tuple holds the from latitude, the to latitude and the Nco value, in that
            // order.
            foreach (Tuple<double, double, int> ncoRange in scn.NcoRanges)
            {
                scnList.Add(new ItemVm(string.Format("From latitude: {0}\t\tTo Latitude: {1}\t\tNco: {2}", ncoRange.Item1, ncoRange.Item2, ncoRange.Item3), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White));
            }

            scnList.Add(new ItemVm("Assigned masks", System.Windows.Media.Colors.White, System.Windows.Media.Colors.Black, true));
            foreach (MaskLink ml in scn._maskLink)
            {
                scnList.Add(new ItemVm(string.Format("Mask Id:\t{0}", ml.MaskId), System.Windows.Media.Colors.White, System.Windows.Media.Colors.DarkSlateBlue, true));
                scnList.Add(new ItemVm("Mask Type:\t" + ml.MaskType.ToString(), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White, true));
                scnList.Add(new ItemVm("Assigned Orbits:\t" + DescribeAssignedOrbits(ml), System.Windows.Media.Colors.Black, System.Windows.Media.Colors.White, true));
                
            }

            // The list is wrapped directly; no filter is attached to this view.
            return new System.Windows.Data.ListCollectionView(scnList);
        }

        /// <summary>
        /// Human-readable account of which orbital planes a mask link covers: the orbital planes
        /// of the notice, and 'other arcs of the OSG' (orbit id -1).
        /// </summary>
        private static string DescribeAssignedOrbits(MaskLink link)
        {
            // Example: OrbitId {1, 2, -1} gives other true and planes {1, 2}. A null OrbitId gives
            // other false and a null plane sequence.
            bool other = link.OrbitId != null && link.OrbitId.Contains(-1);
            IEnumerable<int> planes = link.OrbitId?.Where(o => o != -1);
            return OrbitMask.DescribeAssignment(other, planes, link.OrbitSatId);
        }

        /// <summary>
        /// Sources below version 10 are refused unless the wizard targets version 10. In that case
        /// their orbits are read through OrbitItem.GetOrbitsCollection, while newer sources use the
        /// local query. On refusal CanContinue stays false, which Next checks before moving on.
        /// </summary>
        private void AdvanceToOrbits()
        {
            CanContinue = false;

            decimal vDB = DB.GetVersionDB(DBFile);
            if (vDB < 10 && !IsV10)
            {
                MessageBox.Show(string.Format("Source database {0} is in SNS v{1} format.\r\nOnly SNS v10 format is supported. Please convert source database first to SNS v10 format.\r\nCannot continue further.", DBFile, vDB), "Incompatible database format", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            System.Collections.ObjectModel.ObservableCollection<OrbitItem> collection = vDB < 10 ? OrbitItem.GetOrbitsCollection(DBFile, NoticeID) : GetOrbitsCollection();
            CanContinue = true;
            AssignDataGrid(collection);
        }

        /// <summary>
        /// Maps each orbit row to an OrbitItem with Included preset, so every plane is imported
        /// unless the user unticks it. A null result gives an empty collection.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<OrbitItem> GetOrbitsCollection()
        {
            IEnumerable<System.Data.DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, DBFile, out _, NoticeID);
            System.Collections.ObjectModel.ObservableCollection<OrbitItem> collection = new System.Collections.ObjectModel.ObservableCollection<OrbitItem>();

            if (result != null)
            {
                foreach (System.Data.DataRow row in result)
                {
                    short orb_id = row.Field<Int16>("orb_id");
                    double op_ht_km = row.Field<double>("op_ht_km");
                    double apog_km = row.Field<double>("apog_km");
                    double perig_km = row.Field<double>("perig_km");
                    float incl = row.Field<float>("inclin_ang");
                    // A missing perigee argument becomes 0.
                    float perg = row.IsNull("perig_arg") ? 0 : row.Field<float>("perig_arg");
                    // The ascending node uses right_asc when it is present, else long_asc, else 0.
                    // Example: right_asc null and long_asc 45 give Lan 45.
                    float lan = row.IsNull("right_asc") ? (row.IsNull("long_asc") ? 0 : row.Field<float>("long_asc")) : row.Field<float>("right_asc");
                    int nbrs = row.Field<int>("nbr_sat_pl");
                    OrbitItem orbit = new OrbitItem() { Included = true, OrbitID = orb_id, Apogee = apog_km, Perigee = perig_km, Inclination = incl, PerigeeArgument = perg, SatNumber = nbrs, Lan = lan, MinOperatingHeight = op_ht_km };
                    collection.Add(orbit);
                }
            }

            return collection;
        }


        /// <summary>
        /// An empty or missing grid fails without a message. Otherwise the ticked orbit IDs replace
        /// any earlier Epfd.OrbitsToImport. If no orbit is ticked, a message is shown and the
        /// method returns false.
        /// </summary>
        private bool OrbitsOk()
        {
            if (OrbitGridEntries == null || !OrbitGridEntries.Any())
                return false;

            Epfd.OrbitsToImport.Clear();
            foreach (OrbitItem row in OrbitGridEntries.Where(row => row.Included))
            {
                Epfd.OrbitsToImport.Add(row.OrbitID);
            }

            if (Epfd.OrbitsToImport.Count() > 0)
                return true;

            MessageBox.Show("Please select orbital planes", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }
    }
}
