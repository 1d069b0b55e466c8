/*
 * Wraps the WPF file dialogs from Microsoft.Win32, so callers can ask for a file to read or a path
 * to save without handling dialog types. Each method shows a modal dialog and returns null when
 * the user cancels.
 */
using Microsoft.Win32;
using System.IO;

namespace Services
{
    public sealed class FileService
    {
        /// <summary>
        /// Returns a read-only stream on the selected file, and the caller owns it and must dispose
        /// it.
        /// </summary>
        public Stream ReadFile(string defaultExtension, string filter, string title, bool multiselect, bool restoredirectory, string initialdirectory)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                DefaultExt = defaultExtension,
                Filter = filter,
                Title = title,
                RestoreDirectory = restoredirectory,
                Multiselect = multiselect,
                InitialDirectory = initialdirectory
            };

            if (!(bool)openFileDlg.ShowDialog())
            {
                return null;
            }
            return openFileDlg.OpenFile();
        }

        public string OpenFile(string defaultExtension, string filter, string title, bool multiselect, bool restoredirectory, string initialdirectory, ref string[] FileNames)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                DefaultExt = defaultExtension,
                Filter = filter,
                Title = title,
                Multiselect = multiselect,
                RestoreDirectory = restoredirectory,
                InitialDirectory = initialdirectory
            };

            // Cleared first so that a cancelled dialog leaves the caller's array null. On success
            // it holds every selected path, and the return value is the first one.
            FileNames = null;
#pragma warning disable S3966 // Objects should not be disposed more than once
            var result = openFileDlg.ShowDialog();
#pragma warning restore S3966 // Objects should not be disposed more than once
            if (result == true)
            {
                FileNames = openFileDlg.FileNames;
                return openFileDlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// Only returns the chosen path; nothing is created or written here.
        /// </summary>
        public string SaveFile(string defaultExtension, string filter)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.DefaultExt = defaultExtension;
            saveFileDlg.Filter = filter;
            if (!(bool)saveFileDlg.ShowDialog())
            {
                return null;
            }
            return saveFileDlg.FileName;
        }

    }
}
