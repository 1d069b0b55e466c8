using Microsoft.Win32;
using System.Windows.Input;

namespace Services
{
    /// <summary>
    /// Shows an open or save file dialog with the properties set on it. FileName is the chosen
    /// path afterwards, or null when the dialog was cancelled; FileNames holds every path chosen
    /// in the open dialog.
    /// </summary>
    public class FileDialogViewModel
    {
        public string Extension { get; set; }
        public string Filter { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }

        public ICommand OpenCommand { get; }
        public ICommand SaveCommand { get; }

        public FileDialogViewModel()
        {
            OpenCommand = new RelayCommand(Open);
            SaveCommand = new RelayCommand(Save);
        }

        private void Open(object parameter)
        {
            string[] fileNames = null;
            FileName = new FileService().OpenFile(Extension, Filter, Title, Multiselect, RestoreDirectory, InitialDirectory, ref fileNames);
            FileNames = fileNames;
        }

        private void Save(object parameter)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog
            {
                DefaultExt = Extension,
                Filter = Filter,
                Title = Title,
                FileName = FileName,
                RestoreDirectory = RestoreDirectory,
                InitialDirectory = InitialDirectory
            };
            FileName = saveFileDlg.ShowDialog() == true ? saveFileDlg.FileName : null;
        }
    }
}
