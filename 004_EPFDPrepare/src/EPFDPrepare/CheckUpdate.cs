using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace EPFDPrepare
{
    /// <summary>
    /// Compares the file version of a setup program with that of the installed program and starts
    /// the setup when asked. A setup file that does not exist offers no update.
    /// </summary>
    public class CheckUpdate
    {
        private readonly string setupExe;
        private readonly Version available;

        public bool IsUpdateAvailable { get; }

        /// <param name="setupExe">Path of the setup program.</param>
        /// <param name="exeName">File name of the installed program, in the program's folder.</param>
        public CheckUpdate(string setupExe, string exeName)
        {
            this.setupExe = setupExe;
            if (!File.Exists(setupExe))
                return;
            available = FileVersion(setupExe);
            IsUpdateAvailable = available > FileVersion(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName));
        }

        public string GetAvailableVersion()
        {
            return available?.ToString();
        }

        /// <summary>
        /// Starts the setup program and ends this one, so the setup can replace its files.
        /// </summary>
        public void ExecuteUpdate()
        {
            Process.Start(setupExe);
            Application.Current.Shutdown();
        }

        private static Version FileVersion(string file)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }
    }
}
