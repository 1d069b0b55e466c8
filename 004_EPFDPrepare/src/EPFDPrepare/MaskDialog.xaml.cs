/*
 * Loads one mask file into a dialog, shows its validation findings and lets the user edit a few
 * identifying values before deciding whether the mask should be stored. MaskDialog creates a
 * MaskDialogViewModel, passes itself so the view model can close it, and binds it as the data
 * context. In its constructor the view model reads the file through Epfd.GetMaskData and copies
 * the values into bindable properties. It keeps a second copy in i-prefixed fields so SaveChanges
 * can tell which values were edited. ValItems collects ErrorItem rows for the grid, and the
 * toStore flag, read after the dialog closes, reports the user's decision.
 */
using Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Help = System.Windows.Forms.Help;
using HelpNavigator = System.Windows.Forms.HelpNavigator;

namespace EPFDPrepare
{
    /// <summary>
    /// Interaction logic for MaskDialog.xaml
    /// </summary>
    public partial class MaskDialog : Window
    {
        public MaskDialogViewModel mvm { get; set; }

        public MaskDialog(string file)
        {
            InitializeComponent();

            mvm = new MaskDialogViewModel(this, file);
            DataContext = mvm;
        }
    }

    /// <summary>
    /// One row of the findings grid; LineNumber and PositionInLine are -1 for findings from the
    /// custom checks, which carry no position in the file.
    /// </summary>
    public class ErrorItem : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        ///     Raised on property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Notify the change of one property
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public string Severity { get; set; }
        public string Message { get; set; }
        public int LineNumber { get; set; }
        public int PositionInLine { get; set; }
        private Brush _color;

        public Brush Color
        {
            get{ return _color;}
            set { _color = value; NotifyPropertyChanged("color"); }
        }
    };

    public class MaskDialogViewModel: ViewModelBase
    {
        string @file;
        bool bFileChanged;
        bool dbIsCreatedOrOpened;
        /// <summary>
        /// Values as last loaded or saved; SaveChanges compares the bound properties against these
        /// to decide whether the file must be modified, and resets them after writing.
        /// </summary>
        int iNoticeID;
        int iMaskID;
        double iMinFreq;
        double iMaxFreq;
        int? iESId;
        /// <summary>
        /// The dialog window, which both the cancel and the save commands close.
        /// </summary>
        Window main;
        /// <summary>
        /// Starts false, becomes true only in SaveChanges when there are no errors or the user
        /// confirms, and is set false again by the cancel command.
        /// </summary>
        public bool toStore { get; private set; }

        Epfd.MaskType maskType;
        public bool Error { get; private set; } // any error found from the v alidating of the file by schema
        public bool FatalError { get; private set; } // a fatal error was discovered like no notice ID or no file selected

        public MaskDialogViewModel(Window _main, string _file)
        {
            // Stored from the thread that constructs the view model, which is the thread creating
            // the dialog.
            uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
            this.ControlsEnabled = true;
            file = _file;
            main = _main;
            toStore = false;
            FatalError = false;
            Error = false;
            HelpCommand = new RelayCommand(ShowHelp);
            SaveChangesCommand = new RelayCommand(SaveChanges);
            CancelCommand = new RelayCommand(Closing);

            // Reading happens in the constructor, so the bound properties and ValItems are filled
            // before the window is shown; after a failed read they keep their defaults and
            // FatalError blocks saving.
            ReadMask();
        }

        public ICommand CancelCommand { get; set; }

        private void Closing(object parameter)
        {
            // Cancelling clears toStore before closing, so the caller treats the mask as not to be
            // stored.
            this.toStore = false;
            main.Close();
        }


        private string dataType;
        public string DataType
        {
            get { return dataType; }
            set
            {
                dataType = value;
                OnPropertyChanged("DataType");
            }
        }

        private string type;
        public string Type
        {
            get { return type; }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }

        private string satName;
        public string SatName
        {
            get { return satName; }
            set
            {
                satName = value;
                OnPropertyChanged("SatName");
            }
        }

        private int? esId;
        public int? ESId
        {
            get { return esId; }
            set
            {
                esId = value;
                OnPropertyChanged("ESId");
            }
        }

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


        private int maskID;
        public int MaskID
        {
            get { return maskID; }
            set
            {
                maskID = value;
                OnPropertyChanged("MaskID");
            }
        }

        private object fileName;
        public object FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        private double minFreq;
        public double MinFreq
        {
            get { return minFreq; }
            set
            {
                minFreq = value;
                OnPropertyChanged("MinFreq");
            }
        }

        private double maxFreq;
        public double MaxFreq
        {
            get { return maxFreq; }
            set
            {
                maxFreq = value;
                OnPropertyChanged("MaxFreq");
            }
        }

        private int refBW;
        public int RefBW
        {
            get { return refBW; }
            set
            {
                refBW = value;
                OnPropertyChanged("RefBW");
            }
        }

        private ObservableCollection<ErrorItem> _valItems = new ObservableCollection<ErrorItem>();
        public ObservableCollection<ErrorItem> ValItems
        {
            get { return this._valItems; }
            set
            {
                // Assigning the same collection instance raises no change notification.
                if (this._valItems == value)
                {
                    return;
                }
                this._valItems = value;
                this.OnPropertyChanged("ValItems");
            }
        }


        private void ReadMask()
        {
            // A new collection is assigned so the grid rebinds to an empty list before the
            // findings are added.
            ValItems = new ObservableCollection<ErrorItem>();

            string errMsg;
            // GetMaskData reports failure through errMsg rather than the return value; any
            // non-empty message is fatal and the rest of the method is skipped, so every property
            // keeps its default.
            MaskItemDetailed currentMask = Epfd.GetMaskData(file, out errMsg, true);
            if (!string.IsNullOrEmpty(errMsg))
            {
                FatalError = true;
                MessageBox.Show(errMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DataType = currentMask.DataType;
            maskType = currentMask.Type;
            Type = Epfd.MaskTypeName[currentMask.Type];

            if (currentMask.Type == Epfd.MaskType.EIRP_ES)
            {
                // An EsId of 0 is treated as absent, so ESId stays null. iESId copies whatever
                // ESId holds, so an unedited value compares equal in SaveChanges. For other mask
                // types both stay null.
                if (currentMask.EsId != 0)
                {
                    this.ESId = currentMask.EsId;
                }
                iESId = ESId;
            }
            
            SatName = currentMask._Satellite_Name;

            NoticeID = currentMask._NoticeID;
            iNoticeID = NoticeID;

            MaskID = currentMask.MaskID;
            iMaskID = MaskID;

            // Only the name part is shown; the full path stays in file for ModifyMask.
            FileName = Path.GetFileName(file);

            MinFreq = currentMask.LowFrequency;
            iMinFreq = MinFreq;

            MaxFreq = currentMask.HighFrequency;
            iMaxFreq = MaxFreq;

            // RefBW is set only when the mask carries a reference bandwidth; otherwise it stays 0.
            if (currentMask.Reference_Bandwidth_kHz != null)
            {
                RefBW = (int)currentMask.Reference_Bandwidth_kHz;
            }

            // add custom validation errors
            foreach (string text in currentMask._errors)
            {
                // Any custom error marks the mask as erroneous, which later triggers the storing
                // confirmation.
                Error = true;
                ErrorItem item = new ErrorItem { Color = Brushes.Black, Severity = "Critical", Message = text, LineNumber = -1, PositionInLine = -1 };
                ValItems.Add(item);
            }

            // add errors and warnings from XML validation engine
            foreach (Tuple<string, string, int, int> item in currentMask._xmlValidation)
            {
                // Only findings whose severity is exactly "ERROR" set Error; findings with other
                // severities are listed but need no confirmation.
                if (item.Item1.Equals("ERROR"))
                {
                    Error = true;
                }
                ErrorItem finding = new ErrorItem { Color = Brushes.Black, Severity = item.Item1, Message = item.Item2, LineNumber = item.Item3, PositionInLine = item.Item4 };
                ValItems.Add(finding);
            }

            // add errors and warnings from custom data validation engine
            foreach (string text in currentMask._warnings)
            {
                // Warnings are listed after all errors and never set Error.
                ErrorItem item = new ErrorItem { Color = Brushes.Black, Severity = "Warning", Message = text, LineNumber = -1, PositionInLine = -1 };
                ValItems.Add(item);
            }
        }

        public ICommand SaveChangesCommand { get; set; }

        private void SaveChanges(object parameter)
        {
            // After a fatal read the dialog closes with toStore still false, so nothing is stored.
            if (FatalError)
            {
                MessageBox.Show("Fatal error(s) is/are present mask can not be stored in mdb file.\r\nPlease, correct it first.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // There is  fatal error mask can not stored in file
                main.Close();
                return;
            }
            // Each input check shows a message and returns without closing, so the user can
            // correct the field and try again. For example, MinFreq 10.7 with MaxFreq 10.7 is
            // rejected because the range must strictly increase.
            if (NoticeID <= 0)
            {
                MessageBox.Show("Invalid notice ID entered.");
                return;
            }

            if (MaskID <= 0)
            {
                MessageBox.Show("Invalid mask ID entered.");
                return;
            }
            if (MinFreq >= MaxFreq)
            {
                MessageBox.Show("Invalid Min/Max Frequencies.");
                return;
            }


            // The file is rewritten only when a value differs from its baseline; ESId is compared
            // only for EIRP_ES masks, though it is always passed to ModifyMask.
            if (iNoticeID != NoticeID || iMaskID != MaskID || iMinFreq != MinFreq || iMaxFreq != MaxFreq || (maskType == Epfd.MaskType.EIRP_ES && iESId != ESId))
            {
                // save new notice Id, MaskId and Min/Max frequencies to the MDB
                Epfd.ModifyMask(file, NoticeID, MaskID, MinFreq, MaxFreq, ESId);
                // The baselines move to the saved values, so a second save with no further edits
                // writes nothing.
                iNoticeID = NoticeID;
                iMaskID = MaskID;
                iMinFreq = MinFreq;
                iMaxFreq = MaxFreq;
                iESId = ESId;
            }
            


            // The file has already been modified at this point, so answering No keeps the new IDs
            // and frequencies in it and only leaves toStore false.
            if (Error)
            {
                if (MessageBox.Show("There is/are validation error(s) present.\r\nAre you sure want to store the mask in MDB. EPFD examination may not run correctly.", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.toStore = true;
                }
            }
            else
            {
                this.toStore = true;
            }
            // The dialog closes whether or not storing was confirmed.
            main.Close();
            
        }

        /// <summary>
        ///     Command to show Help
        /// </summary>
        public ICommand HelpCommand { get; set; }

        private void ShowHelp(object parameter)
        {
            // The help file is looked up in the application's base directory and opened at the
            // topic on validating and storing masks.
            Help.ShowHelp(null, AppDomain.CurrentDomain.BaseDirectory + "\\EPFDPrepare.chm", HelpNavigator.Topic, "2.Mask-ValidatingStoring.htm");
        }
    }

}
