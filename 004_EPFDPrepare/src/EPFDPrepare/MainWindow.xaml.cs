/*
 * Builds the main window around a StartupViewModel. Saved options are read from options.json under
 * local application data, passed through the command-line check, and then used to load limits data
 * and pick the first tab. Outside GIBC mode it also runs an update check, asks before running an
 * update, and shows version news once the window has loaded. The options are written back to the
 * same file when the window closes.
 */
using System;
using System.Linq;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using System.Security.Principal;
using Formatting = Newtonsoft.Json.Formatting;
using Microsoft.Win32;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Full path of the options file. Its folder is created at startup if missing, so that
        /// saving on close has somewhere to write.
        /// </summary>
        public static string OptionsFile = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"\ITU\EPFDPrepare\options.json");
        private StartupViewModel svm;
        public MainWindow()
        {
            InitializeComponent();
            
            svm = new StartupViewModel("Ready", this, OptionsFile);            
            // Without a saved file, the defaults created by the view model stay in place.
            if (File.Exists(OptionsFile))
            {
                svm.Options = RunOptions.ReadSettings(OptionsFile);
            }

            var p = System.IO.Path.GetDirectoryName(OptionsFile);
            if (!Directory.Exists(p))
                Directory.CreateDirectory(p);

            svm.Options.CheckInputs(Environment.GetCommandLineArgs());

            if (!svm.Options.RunwithGIBC)
            {
                string zipfile = @"m:\ZENVINO\CSS\Software\EPFDPrepareSetup.exe";
                CheckUpdate cu = new CheckUpdate(zipfile, "EPFDPrepare.exe");
                if (cu.IsUpdateAvailable == true)
                {
                    if (MessageBox.Show($"New version is available. New assembly version is: {cu.GetAvailableVersion()}. \r\n\nDo you want to update?",
                        "Input required", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        cu.ExecuteUpdate();
                    }
                }

            }

            DataContext = svm;

            // Runs after the command-line check, so it uses whatever LimitsDB the options hold at
            // that point.
            Epfd.GetLimitsData(svm.Options.LimitsDB);

            if (svm.Options.RunwithGIBC)
                svm.SelectedTab = 0;
            else
            {                
                svm.SelectedTab = 1;
            }

            //don't show the version info in GIBC
            if (!svm.Options.RunwithGIBC)
                Loaded += MainWindow_Loaded;

        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the version check and news dialog run only on the first
            // Loaded event.
            Loaded -= MainWindow_Loaded;
            CheckVersion.Check();
            if (!CheckVersion.Displayed)
            {
                WhatsNewAnnounce wna = new WhatsNewAnnounce(new WhatsNewAnnounceViewModel())
                {
                    Owner = this
                };
                wna.ShowDialog();
            }
        }
                
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (svm != null && svm.Options != null)
            {
                RunOptions.WriteOptions(svm.Options, OptionsFile);    
            }
        }
    }
}
