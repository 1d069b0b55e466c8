/*
 * Holds the settings for one EPFD run as a bindable view model: the input database paths, the
 * chosen analysis program and its executable, the exam type, the timestep choice and the core
 * count. Validate fills the choice lists, resets the selections and looks for installed
 * executables and a limits database. It runs in the constructor and again after ReadSettings loads
 * a saved JSON file, so stored paths that no longer exist are replaced. AllOptionsAreSet is the
 * check before a run and can create the results database. CheckInputs can take the three input
 * databases from an ini file named on the command line.
 */
using EPFDPrepare.Services;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Dbax32wrapper;

namespace EPFDPrepare
{
    public class RunOptions : ViewModelBase
    {
        /// <summary>
        /// Display text rather than a number; Validate sets it to "Maximum cores available: N" from
        /// Environment.ProcessorCount.
        /// </summary>
        private string maxCPUCores;

        public string MaxCPUCores
        {
            get { return maxCPUCores; }
            set
            {
                maxCPUCores = value;
                OnPropertyChanged("MaxCPUCores");
            }
        }
        /// <summary>
        /// Validate resets this to Environment.ProcessorCount on every call, so a count loaded by
        /// ReadSettings is overwritten; AllOptionsAreSet rejects values below 1.
        /// </summary>
        private int numberOfCPUCoresToUse;

        public int NumberOfCPUCoresToUse
        {
            get { return numberOfCPUCoresToUse; }
            set
            {
                numberOfCPUCoresToUse = value;
                OnPropertyChanged("NumberOfCPUCoresToUse");
            }
        }
        /// <summary>
        /// AllOptionsAreSet requires at least 1; the value also goes into generated results file
        /// names and into the record written by GetResultsRecord.
        /// </summary>
        private int noticeID;

        public int NoticeID
        {
            get { return noticeID; }
            set
            {
                noticeID = value;
                OnPropertyChanged("NoticeID");
            }
        }

        public string PathToEPFDA
        {
            get => pathToEPFDA;
            set
            {
                pathToEPFDA = value;
                OnPropertyChanged("PathToEPFDA");
            }
        }

        public string PathToEPFDT
        {
            get => pathToEPFDT;
            set
            {
                pathToEPFDT = value;
                OnPropertyChanged("PathToEPFDT");
            }
        }

        /// <summary>
        /// Path of the program that runs; it is copied from PathToEPFDT or PathToEPFDA only when
        /// SelectedSoftware is set, so later edits to those two paths do not reach it.
        /// </summary>
        public string PathToEPFD
        {
            get => pathToEPFD;
            set
            {
                pathToEPFD = value;
                OnPropertyChanged("PathToEPFD");
            }
        }

        private System.Collections.Generic.List<string> timestepOptions;

        public System.Collections.Generic.List<string> TimestepOptions
        {
            get { return timestepOptions; }
            set
            {
                timestepOptions = value;
                OnPropertyChanged("TimestepOptions");
            }
        }

        private string timestepOption;

        public string TimestepOption
        {
            get { return timestepOption; }
            set
            {
                timestepOption = value;
                OnPropertyChanged("TimestepOption");
            }
        }

        private System.Collections.Generic.List<string> availableSoftware;
        /// <summary>
        /// Backing fields for the three executable path properties declared above.
        /// </summary>
        private string pathToEPFDT;
        private string pathToEPFDA;
        private string pathToEPFD;

        public System.Collections.Generic.List<string> AvailableSoftware
        {
            get { return availableSoftware; }
            set
            {
                availableSoftware = value;
                OnPropertyChanged("AvailableSoftware");
            }
        }
        private string selectedSoftware;

        public string SelectedSoftware
        {
            get { return selectedSoftware; }
            set
            {
                selectedSoftware = value;

                // A null value makes Equals throw; any name other than these two leaves PathToEPFD
                // unchanged.
                if (value.Equals("Transfinite"))
                {
                    PathToEPFD = PathToEPFDT;
                }
                if (value.Equals("Agenium"))
                {
                    PathToEPFD = PathToEPFDA;
                }
                OnPropertyChanged("SelectedSoftware");
            }
        }


        private System.Collections.Generic.List<string> examTypes;

        public System.Collections.Generic.List<string> ExamTypes
        {
            get { return examTypes; }
            set
            {
                examTypes = value;
                OnPropertyChanged("ExamTypes");
            }
        }
        private string examType;

        public string ExamType
        {
            get { return examType; }
            set
            {
                examType = value;
                OnPropertyChanged("ExamType");
            }
        }

        private bool selectLimits;

        public bool SelectLimits
        {
            get { return selectLimits; }
            set
            {
                selectLimits = value;
                OnPropertyChanged("SelectLimits");
            }
        }

        private bool fullWCGDownCheck;

        public bool FullWCGDownCheck
        {
            get { return fullWCGDownCheck; }
            set
            {
                fullWCGDownCheck = value;
                OnPropertyChanged("FullWCGDownCheck");
            }
        }

        private bool dualTimeStep;

        public bool DualTimeStep
        {
            get { return dualTimeStep; }
            set
            {
                dualTimeStep = value;
                OnPropertyChanged("DualTimeStep");
            }
        }

        private string maskDB;

        public string MaskDB
        {
            get { return maskDB; }
            set
            {
                maskDB = value;
                OnPropertyChanged("MaskDB");
            }
        }

        private string sRSDB;

        public string SRSDB
        {
            get { return sRSDB; }
            set
            {
                sRSDB = value;
                OnPropertyChanged("SRSDB");
            }
        }

        private string limitsDB;

        public string LimitsDB
        {
            get { return limitsDB; }
            set
            {
                limitsDB = value;
                OnPropertyChanged("LimitsDB");
            }
        }
        /// <summary>
        /// Assigning a different path clears GenerateNewResultsDB, so choosing a file cancels
        /// automatic generation; assigning the same path returns without a change notification.
        /// </summary>
        public string ResultsDB
        {
            get { return resultsDB; }
            set
            {
                if (value == resultsDB)
                    return;
                GenerateNewResultsDB = false;

                resultsDB = value;
                OnPropertyChanged("ResultsDB");
            }
        }

        private string resultsDB;

        /// <summary>
        /// When true, AllOptionsAreSet copies the reference database to a new timestamped file; the
        /// flag stays set afterwards, so each later call makes another new file.
        /// </summary>
        private bool generateNewResultsDB;
        public bool GenerateNewResultsDB
        {
            get { return generateNewResultsDB; }
            set
            {
                generateNewResultsDB = value;
                OnPropertyChanged("GenerateNewResultsDB");
            }
        }


        /// <summary>
        /// Validate supplies the lists, selections and detected paths; only the three check options
        /// are set here.
        /// </summary>
        public RunOptions()
        {
            uiSynchronizationContext = SynchronizationContext.Current;
            SelectLimits = false;
            FullWCGDownCheck = false;
            DualTimeStep = true;
            Validate();

        }

        /// <summary>
        /// Set by CheckInputs; true only when the ini file named in the arguments exists.
        /// </summary>
        internal bool RunwithGIBC;
        internal string GIBCIni;

        /// <summary>
        /// Checks run in this order and the first failure shows a message and returns false, so the
        /// results database can already be created when the core or notice check fails.
        /// </summary>
        public bool AllOptionsAreSet()
        {
            if (string.IsNullOrEmpty(SRSDB) || !File.Exists(SRSDB))
            {
                MessageBox.Show("SRS Data file was not selected or does not exists.");
                return false;
            }
            if (string.IsNullOrEmpty(MaskDB) || !File.Exists(MaskDB))
            {
                MessageBox.Show("Masks Data file was not selected or does not exists.");
                return false;
            }
            if (string.IsNullOrEmpty(LimitsDB) || !File.Exists(LimitsDB))
            {
                MessageBox.Show("Limits Data file was not selected or does not exists.");
                return false;
            }
            // Yes turns on generation; No or Cancel both stop the check.
            if (string.IsNullOrEmpty(ResultsDB) && !GenerateNewResultsDB)
            {
                if (MessageBox.Show("Results Data file was not selected or does not exists.\r\nDo you want to automatically generate it?", "Need to create results database", MessageBoxButton.YesNoCancel , MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    GenerateNewResultsDB = true;
                }
                else
                {
                    return false;
                }
            }
            // Reached only with a non-empty path that does not exist, because an empty path either
            // returned above or turned on generation. The copy prefers the empty template in
            // Resources beside the executable and otherwise uses the reference database under the
            // common application data folder; any copy error, such as a missing target directory,
            // ends in the message below.
            if (!File.Exists(ResultsDB) && !GenerateNewResultsDB)
            {
                if (MessageBox.Show("Results Data file does not exist. Do you want create a new one using given name?", "Result Database", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No )
                {
                    return false;
                }
                try
                {
                    var dbname = this.ResultsDB;
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Resources\EPFDResultsEmpty.mdb"))
                    {
                        File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"\Resources\EPFDResultsEmpty.mdb", dbname);
                    }
                    else
                    {
                        File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ITU\BR_Space_v10.0\RefData\", "EPFDResults.mdb"), dbname);
                    }
                    ResultsDB = dbname;

                }
                catch
                {
                    MessageBox.Show("Cannot create results MDB.");
                    return false;
                }
            }
            if (GenerateNewResultsDB)
            {
                try
                {
                    // The file goes beside the SRS database. For SRSDB "C:\data\srs.mdb" and
                    // NoticeID 1234 the name is "C:\data\EPFDResults_1234_" plus the time in the
                    // format yyyy_MM_dd_hh_mm_ss and ".mdb"; hh is the 12-hour clock with no AM/PM
                    // marker.
                    var dbname = string.Format("{0}\\EPFDResults_{1}_{2:yyyy_MM_dd_hh_mm_ss}.mdb",
                        Path.GetDirectoryName(SRSDB),
                        NoticeID,
                        DateTime.Now);

                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ITU\BR_Space_v10.0\RefData\", "EPFDResults.mdb"), dbname);

                    // Writes the field directly because the ResultsDB setter would clear
                    // GenerateNewResultsDB; the change is still announced by hand.
                    resultsDB = dbname;
                    OnPropertyChanged("ResultsDB");
                }
                catch
                {
                    MessageBox.Show("Cannot create results MDB.");
                    return false;
                }
            }
            if (NumberOfCPUCoresToUse < 1)
            {
                MessageBox.Show("Invalid CPU cores number.");
                return false;
            }
            if (NoticeID < 1)
            {
                MessageBox.Show("Invalid notice ID.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call rebuilds the exam and timestep lists and resets both selections to their first
        /// entries, so stored choices are not kept. Executable and limits paths are searched for
        /// only when the current value is empty or points to no file.
        /// </summary>
        public void Validate()
        {
            uiSynchronizationContext = SynchronizationContext.Current;
            ExamTypes = new System.Collections.Generic.List<string>() { "Article 22", "9.7A", "9.7B" };
            ExamType = ExamTypes[0];

            TimestepOptions = new System.Collections.Generic.List<string>() { "Normal TS", "TS1", "TS2" };
            TimestepOption = TimestepOptions[0];

            // When the program is not found the path becomes an empty string, not null.
            if (string.IsNullOrEmpty(PathToEPFDA) || !File.Exists(PathToEPFDA))
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Agenium\EPFDvalidation\EPFDvalidation.exe"))
                {
                    PathToEPFDA = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\Agenium\EPFDvalidation\EPFDvalidation.exe";
                }
                else
                {
                    PathToEPFDA = "";
                }
            }

            if (string.IsNullOrEmpty(PathToEPFDT) || !File.Exists(PathToEPFDT))
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\S1503_2Analysis\Program\S1503_2.exe"))
                {
                    PathToEPFDT = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\S1503_2Analysis\Program\S1503_2.exe";
                }
                else
                {
                    PathToEPFDT = "";
                }
            }
            // If no limits file is found beside the executable, LimitsDB keeps its current value,
            // even a missing path.
            if (string.IsNullOrEmpty(LimitsDB) || !File.Exists(LimitsDB))
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\EPFD_limits_RES85_WRC23.mdb"))
                {
                    LimitsDB = AppDomain.CurrentDomain.BaseDirectory + @"\EPFD_limits_RES85_WRC23.mdb";
                }
            }

            MaxCPUCores = string.Format("Maximum cores available: {0}", Environment.ProcessorCount);
            NumberOfCPUCoresToUse = Environment.ProcessorCount;

            AvailableSoftware = new System.Collections.Generic.List<string>()
            {
                "Transfinite", "Agenium"
            };
            // This must follow the path detection above, since the SelectedSoftware setter copies
            // the already resolved Transfinite path into PathToEPFD.
            SelectedSoftware = AvailableSoftware[0];
        }



        /// <summary>
        /// Builds a record from the current settings and sw_name, passes it with the results
        /// database path to DB.ExecuteResultRecord, and returns the id that call writes to its out
        /// parameter.
        /// </summary>
        public int GetResultsRecord(string sw_name)
        {
            int id;
            DB.ExecuteResultRecord(new DbaxResultRecord {
                ntc_id = this.NoticeID,
                run_type=this.ExamType,
                sw_name=sw_name, 
                srs_location=this.SRSDB,
                masks_location=this.MaskDB,
                epfd_limits_location=this.LimitsDB,
                epfd_runs_location=this.resultsDB}, resultsDB, out id);
            return id;
        }

        /// <summary>
        /// Json.NET writes the public properties with indentation and overwrites any existing file;
        /// internal fields such as RunwithGIBC and GIBCIni are not written. Errors are shown in a
        /// message box, not thrown.
        /// </summary>
        public static void WriteOptions(RunOptions set, string filename)
        {
            try
            {
                // Write the string to a file.
                using (StreamWriter file = new StreamWriter(filename, false))
                {
                    var text = JsonConvert.SerializeObject(set, Formatting.Indented);
                    file.Write(text);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error writings settings file: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// A missing file, unreadable JSON or any other exception gives a fresh default instance.
        /// Json.NET builds the object through the public constructor, which already runs Validate,
        /// and Validate runs again after the stored values are applied. A file holding only null
        /// makes obj null, and the resulting exception also leads to defaults.
        /// </summary>
        public static RunOptions ReadSettings(string filename)
        {
            if (!File.Exists(filename))
            {
                return new RunOptions();
            }
            try
            {
                var obj = JsonConvert.DeserializeObject<RunOptions>(File.ReadAllText(filename));
                obj.Validate();
                return obj;
            }
            catch (Exception)
            {
            }


            return new RunOptions();
        }

        /// <summary>
        /// Only args[1] is read, as the path of an ini file. With null or fewer than two entries,
        /// nothing changes except that RunwithGIBC is reset to false.
        /// </summary>
        public void CheckInputs(string[] args)
        {
            RunwithGIBC = false;
            if (args == null || args.Count() < 2)
                return;

            // A missing ini file leaves RunwithGIBC false and the database paths untouched.
            if (!File.Exists(args[1]))
            {
                MessageBox.Show("File " + args[1] + " could not be found. No parameters could be read.", "Problem with settings from GIBC", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            GIBCIni = args[1];
            var iniFile = new Ini.IniFile(GIBCIni);
            // Read errors are ignored, and values read before an error stay in place; RunwithGIBC
            // is still set to true below.
            try
            {
                LimitsDB = iniFile.IniReadValue("Settings", "EPFD_LIMITS_DB");
                SRSDB = iniFile.IniReadValue("Settings", "EPFD_SRS_DB");
                MaskDB = iniFile.IniReadValue("Settings", "EPFD_MASKS_DB");
            }
            catch
            { }
            RunwithGIBC = true;

        }

    }
}
