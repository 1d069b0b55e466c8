/*
 * Base for the view models. It raises PropertyChanged, holds the ControlsEnabled flag, keeps a
 * synchronization context field that subclasses fill in, and provides shared message box button
 * and image presets.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.ComponentModel;

namespace EPFDPrepare.Services
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected bool disposed;

        public bool ControlsEnabled
        {
            get { return _ControlsEnabled; }
            set
            {
                _ControlsEnabled = value;
                OnPropertyChanged(nameof(ControlsEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool _ControlsEnabled;

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the calling member's name.
        /// ControlsEnabled passes its name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected SynchronizationContext uiSynchronizationContext;
        protected MessageBoxImage _warningMessageImage = MessageBoxImage.Warning;
        protected MessageBoxButton _okBoxButton = MessageBoxButton.OK;
        protected MessageBoxButton _yesNoBoxButton = MessageBoxButton.YesNo;
    }
}
