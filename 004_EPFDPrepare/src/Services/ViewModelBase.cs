/*
 * Base for view models that raise PropertyChanged on the UI thread by posting through a stored
 * SynchronizationContext.
 */
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Services
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be assigned before any property changes, because OnPropertyChanged dereferences it.
        /// </summary>
        internal SynchronizationContext uiSynchronizationContext;

        #region "Controls properties"
        private bool controlsEnabled;
        public bool ControlsEnabled
        {
            get
            {
                return controlsEnabled;
            }
            set
            {
                // A notification is raised even when the value is unchanged.
                controlsEnabled = value;
                OnPropertyChanged(nameof(ControlsEnabled));
            }
        }
        #endregion

        // Called when a property has been changed
        public void OnPropertyChanged(string propertyName)
        {
            // Post is asynchronous, so handlers run later on the UI thread and read whatever value
            // the property holds then.
            uiSynchronizationContext.Post((o) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            },
            null);
        }

        
        #region NotifyProperty interface implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
