/*
 * View model for one button in a picker. It holds a fixed id and name, a capped display text, and
 * a brush and selection flag that raise change notifications on every set. Its command hands the
 * id back to the callback given at construction.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using Services;

namespace EPFDPrepare
{
    /// <summary>Scenario button in the scenario picker.</summary>
    public class ScenarioButtonVM : ViewModelBase
    {
        public short ScenId { get; }
        public string ScenName { get; }

        /// <summary>Id and name, capped at 50 characters.</summary>
        public string Display
        {
            get
            {
                var s = $"{ScenId}  {ScenName}";
                // Text over 50 characters keeps the first 47 and gains "...", so the result is
                // exactly 50; e.g. a 60-character text becomes 47 + 3.
                return s.Length > 50 ? s.Substring(0, 47) + "..." : s;
            }
        }

        private Brush _statusBrush = Brushes.Transparent;
        public Brush StatusBrush
        {
            get => _statusBrush;
            set { _statusBrush = value; OnPropertyChanged(nameof(StatusBrush)); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public ICommand SelectCommand { get; }

        public ScenarioButtonVM(short id, string name, Action<short> onSelect)
        {
            uiSynchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
            ScenId = id;
            ScenName = name ?? "";
            SelectCommand = new RelayCommand(_ => onSelect(id));
        }
    }
}
