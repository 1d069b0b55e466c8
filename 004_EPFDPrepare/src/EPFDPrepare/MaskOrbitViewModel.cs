/*
 * Edits which orbital planes of a notice a mask covers. PopulateOrbits loads the planes through
 * OrbitItem.GetOrbitsCollection and ticks those found in the mask's orbit data. The select
 * commands change the Included ticks. SaveOrbitInfo writes the ticks into a copy of the orbit
 * data, puts the copy in place of the mask's data and reloads. The per-satellite dialog edits the
 * same mask item, so the planes are reloaded after it closes. Each reload drops unsaved ticks,
 * which is why saving is offered first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Services;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace EPFDPrepare
{
	/// <summary>
	/// Lets the user choose the orbital planes (and, per plane, the satellites) that a mask applies to.
	/// </summary>
	public class MaskOrbitViewModel : ViewModelBase
	{
		private int noticeID;
		private string srsFile;
		private MaskItemDetailed maskItem;
		/// <summary>
		/// Replaced by every PopulateOrbits call, which discards any Included ticks that were not
		/// saved.
		/// </summary>
		private ObservableCollection<OrbitItem> orbs;
		private System.Windows.Window main;
		private OrbitItem _selectedOrbitItem;

		public MaskOrbitViewModel(System.Windows.Window _main, int _noticeID, string _srsFile, MaskItemDetailed _maskItem)
		{
			uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
			main = _main;
			ControlsEnabled = true;
			maskItem = _maskItem;
			srsFile = _srsFile;
			noticeID = _noticeID;
			SaveCommand = new RelayCommand(Save);
			CloseCommand = new RelayCommand(Close);
			AssignSatellitesCommand = new RelayCommand(AssignSatellites);
			SelectAllCommand = new RelayCommand(SelectAll);
			SelectNoneCommand = new RelayCommand(SelectNone);
			SelectWithCommand = new RelayCommand(SelectWith);
		}

		/// <summary>
		/// true when any of the orbit rows has been changed since it was loaded
		/// </summary>
		private bool edited
		{
			get { return orbs != null && orbs.Any(r => r.edited); }
		}

		public OrbitItem SelectedOrbitItem
		{
			get { return _selectedOrbitItem; }
			set
			{
				// The reference check avoids raising a change when the same item is set again.
				if (ReferenceEquals(_selectedOrbitItem, value))
				{
					return;
				}
				_selectedOrbitItem = value;
				OnPropertyChanged("SelectedOrbitItem");
			}
		}

		#region Select
		public ICommand SelectAllCommand { get; set; }

		private void SelectAll(object parameter)
		{
			if (orbs == null)
			{
				return;
			}
			foreach (OrbitItem orbit in orbs)
			{
				orbit.Included = true;
			}
			AssignDataGrid(orbs);
		}

		public ICommand SelectNoneCommand { get; set; }

		private void SelectNone(object parameter)
		{
			if (orbs == null)
			{
				return;
			}
			foreach (OrbitItem orbit in orbs)
			{
				orbit.Included = false;
			}
			AssignDataGrid(orbs);
		}

		public ICommand SelectWithCommand { get; set; }

		private void SelectWith(object parameter)
		{
			if (orbs == null)
			{
				return;
			}
			// The grid is rebuilt once the dialog closes, whatever its outcome, because the dialog
			// is given this same orbs collection.
			SelectOrbitWith selectDlg = new SelectOrbitWith(orbs);
			selectDlg.ShowDialog();
			AssignDataGrid(orbs);
		}
		#endregion

		#region AssignSatellites
		public ICommand AssignSatellitesCommand { get; set; }

		private void AssignSatellites(object parameter)
		{
			if (SelectedOrbitItem == null)
			{
				MessageBox.Show("Please select an orbit", "Reminder", MessageBoxButton.OK);
				return;
			}

			// Answering No goes on without saving, and the ticks are then lost, because
			// PopulateOrbits reloads the planes after the dialog.
			if (edited)
			{
				MessageBoxResult answer = MessageBox.Show("Data was edited. Do you want to save it before proceeding to satellite mask linking?",
					"Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (answer == MessageBoxResult.Yes)
				{
					SaveOrbitInfo();
				}
			}

			// The per-satellite dialog receives this collection as its list of all planes and
			// writes into maskItem directly.
			MaskOrbitPerSat perSatDlg = new MaskOrbitPerSat(noticeID, srsFile, maskItem, SelectedOrbitItem, orbs);
			perSatDlg.ShowDialog();
			PopulateOrbits();
		}
		#endregion

		#region Save / Close
		public ICommand SaveCommand { get; set; }

		private void Save(object parameter)
		{
			SaveOrbitInfo();
		}

		public ICommand CloseCommand { get; set; }

		private void Close(object parameter)
		{
			main.Close();
		}

		/// <summary>
		/// Asks to save unsaved changes; returns false when the user cancels closing.
		/// </summary>
		public bool CanClose()
		{
			if (!edited)
			{
				return true;
			}

			MessageBoxResult answer = MessageBox.Show("Data was edited. Do you want to save it before closing?",
				"Question", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (answer == MessageBoxResult.Cancel)
			{
				return false;
			}
			if (answer == MessageBoxResult.Yes)
			{
				SaveOrbitInfo();
			}
			return true;
		}
		#endregion

		#region Orbits
		/// <summary>
		/// Loads the orbits of the notice and marks the ones the mask covers.
		/// </summary>
		public void PopulateOrbits()
		{
			// A new collection is loaded each time; Included and AllSatellites are then set from
			// the mask alone.
			orbs = OrbitItem.GetOrbitsCollection(srsFile, noticeID);
			foreach (OrbitItem orbit in orbs)
			{
				orbit.Included = false;
			}

			OrbitMask maskOrbit = maskItem._mask_orbit;
			// When all_orbits is set, the OrbitsSatsComplete list is not read.
			if (maskOrbit.all_orbits)
			{
				foreach (OrbitItem orbit in orbs)
				{
					orbit.Included = true;
					orbit.AllSatellites = "All";
				}
			}
			else
			{
				foreach (int orbId in maskOrbit.OrbitsSatsComplete)
				{
					OrbitItem orbit = orbs.FirstOrDefault(r => r.OrbitID == orbId);
					if (orbit != null)
					{
						orbit.Included = true;
						orbit.AllSatellites = "All";
					}
				}
			}

			// Runs in both cases, so a non-empty per-satellite list replaces the "All" text with
			// the satellite range. Empty lists and orbit ids not among the loaded planes are
			// ignored.
			foreach (KeyValuePair<int, List<int>> selected in maskOrbit.OrbitsSatsSelected)
			{
				if (selected.Value.Count == 0)
				{
					continue;
				}
				OrbitItem orbit = orbs.FirstOrDefault(r => r.OrbitID == selected.Key);
				if (orbit != null)
				{
					orbit.Included = true;
					orbit.AllSatellites = global::ExtensionMethods.ExtensionMethods.ToRangeString(selected.Value, " - ");
				}
			}

			// Cleared last, so rows loaded from the mask count as unchanged.
			foreach (OrbitItem orbit in orbs)
			{
				orbit.edited = false;
			}

			AssignDataGrid(orbs);
		}

		public void AssignDataGrid(ObservableCollection<OrbitItem> lst)
		{
			OrbitGridEntries = lst;
			OrbitGridView = GetOrbitGridCollectionView(lst);
			OrbitGridView.Filter = OnFilterSNSData;
			OnPropertyChanged("OrbitGridView");
		}

		/// <summary>
		/// Writes the included orbits back into the mask and refreshes the grid.
		/// </summary>
		private void SaveOrbitInfo()
		{
			// The changes are made on a copy, which takes the mask's place only once the save goes
			// through.
			OrbitMask maskOrbit = (OrbitMask)maskItem._mask_orbit.Clone();

			// drop entries for orbits that no longer exist
			HashSet<int> presentOrbs = new HashSet<int>(orbs.Select(o => o.OrbitID));
			// Entries for planes missing from orbs are removed first, so they don't affect the
			// emptiness checks below.
			maskOrbit.OrbitsSatsComplete.RemoveAll(o => !presentOrbs.Contains(o));
			List<int> staleKeys = maskOrbit.OrbitsSatsSelected.Keys.Where(k => !presentOrbs.Contains(k)).ToList();
			foreach (int key in staleKeys)
			{
				maskOrbit.OrbitsSatsSelected.Remove(key);
			}

			bool allOrbits = true;
			foreach (OrbitItem orbit in orbs)
			{
				int orbId = orbit.OrbitID;
				// An unticked plane clears allOrbits and is dropped with RemoveOrbit.
				if (!orbit.Included)
				{
					allOrbits = false;
					maskOrbit.RemoveOrbit(orbId);
					continue;
				}

				// An included plane with no or an empty per-satellite list counts as the whole plane.
				if (!maskOrbit.OrbitsSatsSelected.ContainsKey(orbId) || maskOrbit.OrbitsSatsSelected[orbId].Count == 0)
				{
					maskOrbit.OrbitsSatsSelected.Remove(orbId);
					maskOrbit.AssignCompleteOrbit(orbId);
					continue;
				}

				// Example: take satellites 1-6 with a stored selection of {2, 9}. notSelected is
				// {1, 3, 4, 5, 6}, so the plane stays partial. With {9} alone, notSelected keeps
				// all 6, and the plane is removed below.
				List<int> satellites = orbit.Satellites().ToList();
				List<int> notSelected = new List<int>(satellites);
				foreach (int sat in maskOrbit.OrbitsSatsSelected[orbId])
				{
					notSelected.Remove(sat);
				}

				if (notSelected.Count == 0)
				{
					// every satellite is selected: the orbit is complete
					maskOrbit.OrbitsSatsSelected.Remove(orbId);
					maskOrbit.AssignCompleteOrbit(orbId);
				}
				else
				{
					allOrbits = false;
					if (maskOrbit.OrbitsSatsComplete.Contains(orbId))
					{
						maskOrbit.OrbitsSatsComplete.Remove(orbId);
					}
				}

				// A plane with no satellites reaches this check after being made complete above,
				// because both counts are 0, and it is then removed.
				if (notSelected.Count == satellites.Count)
				{
					// no satellite is selected
					allOrbits = false;
					maskOrbit.RemoveOrbit(orbId);
				}
			}

			// When every plane is whole, the all_orbits flag stands for all of them, so the
			// complete list is emptied.
			if (maskOrbit.OrbitsSatsSelected.Count == 0 && allOrbits)
			{
				maskOrbit.OrbitsSatsComplete = new List<int>();
			}

			// Reached when every plane is unticked, or when every ticked plane ended up with none
			// of its satellites selected.
			if (!allOrbits && maskOrbit.OrbitsSatsComplete.Count == 0 && maskOrbit.OrbitsSatsSelected.Count == 0)
			{
				// Nothing is written, the mask keeps its planes and the grid is not reloaded, so
				// the user's ticks stay as they are.
				MessageBox.Show("No orbit(s) have been selected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			maskOrbit.all_orbits = allOrbits;
			// Only here does the edited copy take the place of the mask's orbit data.
			maskItem._mask_orbit = maskOrbit;
			maskItem.OrbitalPlanes = maskOrbit.Describe();
			PopulateOrbits();
		}
		#endregion

		#region Grid
		private bool OnFilterSNSData(object obj)
		{
			// There is no filtering: every loaded plane is shown.
			return true;
		}

		public CollectionView OrbitGridView { get; private set; }

		public CollectionView GetOrbitGridCollectionView(ObservableCollection<OrbitItem> gridEntries)
		{
			return (CollectionView)CollectionViewSource.GetDefaultView(gridEntries);
		}

		public ObservableCollection<OrbitItem> OrbitGridEntries { get; private set; }
		#endregion
	}
}
