/*
 * Loads earth-station EIRP masks from XML files one at a time and rejects any file whose reference
 * bandwidth differs from the first accepted mask. Each accepted mask is merged into a combined
 * mask that keeps, for every latitude and off-axis angle, the larger EIRP of the two. Loaded masks
 * are stored under their full paths, with file-name aliases used as plot titles. UpdatePlot draws
 * every mask as a step line at the latitude nearest SelectedLatitude, and adds the combined mask
 * once two or more are loaded. _maskSaved tracks whether the combination has changed, so closing
 * can offer a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using EPFDPrepare.Services;
using MaskUtils;

namespace EPFDPrepare
{
	public class CombineEirpMasksViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced with a new collection on every redraw. It is null until the first redraw and
        /// empty after a clear.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        /// <summary>
        /// Axis labels are rounded to whole numbers with the current culture's group separators,
        /// e.g. 1234.6 shows as "1,235" under an English culture.
        /// </summary>
        public Func<double, string> Formatter { get; set; }

        /// <summary>
        /// Path of the last accepted mask file or the last chosen save target. It is passed as
        /// InitialDirectory to the save dialog.
        /// </summary>
        private string _maskFile;
        /// <summary>
        /// Null until the first mask is accepted and again after a clear. Every later merge changes
        /// it in place.
        /// </summary>
        private MaskUtils.MaskEIRPEarth _combinedMask;
        /// <summary>
        /// Holds the last mask read, even one later rejected for its bandwidth. Accepted masks are
        /// also stored in _masks.
        /// </summary>
        private MaskUtils.MaskEIRPEarth _currentMask;
        /// <summary>
        /// A value of 0 means no mask has been accepted since start or the last clear.
        /// </summary>
        private double _lastRefBw;
        /// <summary>
        /// True at start, after a clear and after a successful save. Each accepted mask sets it to
        /// false.
        /// </summary>
        private bool _maskSaved;

        /// <summary>
        /// NaN means no mask is loaded. AddMask treats NaN as "no bound yet" when it widens the
        /// range.
        /// </summary>
        private double _minLatitude = double.NaN;

        public double MinLatitude
        {
            get { return _minLatitude; }
            set
            {
                _minLatitude = value;
                OnPropertyChanged(nameof(MinLatitude));
            }
        }


        private double _maxLatitude = double.NaN;
        public double MaxLatitude
        {
            get { return _maxLatitude; }
            set
            {
                _maxLatitude = value;
                OnPropertyChanged(nameof(MaxLatitude));
            }
        }


        private double _selectedLatitude;
        public double SelectedLatitude
        {
            get { return _selectedLatitude; }
            set
            {
                _selectedLatitude = value;
                // Redraws before notifying, so any change of latitude, including the one AddMask
                // makes, rebuilds the plot at once.
                UpdatePlot();
                OnPropertyChanged(nameof(SelectedLatitude));
            }
        }

        /// <summary>
        /// Both dictionaries use the same full-path keys. Each alias is the file name with ".xml"
        /// removed and becomes the series title.
        /// </summary>
        private Dictionary<string, MaskUtils.MaskEIRPEarth> _masks;
        private Dictionary<string, string> _alias ;

        /// <summary>
        /// Builds the series on the UI dispatcher. Individual masks are drawn thin (0.5); the
        /// combined mask is drawn thick (2) only when more than one mask is loaded, since with one
        /// mask it is a copy of that mask.
        /// </summary>
        private void UpdatePlot()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SeriesCollection = new SeriesCollection();

                foreach (var pair in _masks)
                {
                    SeriesCollection.Add(SeriesFromMask(_alias[pair.Key], pair.Value, 0.5));
                }
                if (_masks.Count > 1)
                {
                    SeriesCollection.Add(SeriesFromMask("Combined", _combinedMask, 2));
                }
            });
            OnPropertyChanged(nameof(SeriesCollection));
            OnPropertyChanged(nameof(SeparatorStep));
        }

        private LineSeries SeriesFromMask(string title, MaskUtils.MaskEIRPEarth mask, double thickness)
        {
            //Find nearest latitude
            double lat = double.NaN;
            // The Where filter runs lazily, so it reads lat as it is updated: each row is accepted
            // only if it is strictly closer than the last one accepted. For rows 10, 20, 30 and a
            // selection of 22: 10 is accepted (lat is NaN), 20 is accepted (2 < 12), and 30 is
            // rejected (8 is not < 2). Ties keep the earlier row.
            foreach (EirpLat eirpLat in mask.XML.eirp_mask_es.by_a.Where(lt =>
                double.IsNaN(lat) || Math.Abs(lt.a - SelectedLatitude) < Math.Abs(lat - SelectedLatitude)))
            {
                lat = eirpLat.a;
            }

            // The index found in LatTable is used to index by_a, so both lists must stay in
            // the same order.
            int nearestLatitudeIndex = mask.XML.eirp_mask_es.LatTable.FindNearestIndex(lat);

            var values = new ChartValues<Point>();
            // Points become (off-axis angle d, EIRP) pairs, sorted by angle in ascending order.
            var cleanList = mask.XML.eirp_mask_es.by_a[nearestLatitudeIndex].eirp.Select(ad => new Point(ad.d, ad.Value)).ToList().OrderBy(r => r.X).ToList();
            Point current = default(Point);
            // Turns the points into a step shape. When Y changes by more than 0.1, the end of the
            // previous flat run and the new point are both emitted, which draws a vertical jump.
            // Changes of 0.1 or less are absorbed into the run. For (0,10),(5,10),(6,8),(9,8) the
            // loop yields (0,10),(5,10),(6,8).
            foreach (var element in cleanList)
            {
                if (!values.Any())
                {
                    values.Add(element);
                    current = element;
                }
                else
                {
                    if (Math.Abs(element.Y - current.Y) > 0.1)
                    {
                        values.Add(current);
                        values.Add(element);
                    }
                    current = element;
                }
            }
            // The last point closes a final flat segment: (0,10),(5,10),(6,8),(9,8) ends with (9,8).
            if (values.Any() && values.Last() != current)
                values.Add(current);

            // LineSmoothness 0 gives straight segments, PointGeometry null hides the point
            // markers, and the transparent Fill leaves the area under the line empty.
            return new LineSeries
            {
                Configuration = new CartesianMapper<Point>()
                    .X(point => point.X)
                    .Y(point => point.Y),
                LineSmoothness = 0,
                StrokeThickness = thickness,
                DataLabels = false,
                Title = title,
                Values = values,
                Fill = new SolidColorBrush(Colors.Transparent),
                PointGeometry = null
            };
        }
		public CombineEirpMasksViewModel() : base()
        {
            // The dictionaries created below make UpdatePlot usable before any mask is added.
            uiSynchronizationContext = SynchronizationContext.Current;
            ControlsEnabled = true;
            AddMaskCommand = new RelayCommand(AddMask);
            ClearMaskCommand = new RelayCommand(ClearMask);
            SaveMaskCommand = new RelayCommand(SaveMask);
            CloseMaskCommand = new RelayCommand(Closing);
            _maskSaved = true;

            SeriesCollection = null;

            Formatter = value => value.ToString("N0");


            _alias = new Dictionary<string, string>();
            _masks = new Dictionary<string, MaskUtils.MaskEIRPEarth>();
        }

        public int SeparatorStep => 10;

        public ICommand CloseMaskCommand { get; set; }
        /// <summary>
        /// Does nothing when there are no unsaved changes. Answering Yes opens the save dialog;
        /// answering No discards the combination.
        /// </summary>
        private void Closing(object parameter)
        {
            if (_maskSaved) return;
            if (MessageBox.Show($"Do you want to save new mask?", "Confirm", _yesNoBoxButton) ==
                MessageBoxResult.Yes)
            {
                SaveMask();
            }
        }
        public ICommand SaveMaskCommand { get; set; }
        private void SaveMask(object parameter)
        {
            // Guards the parameterless SaveMask, which dereferences _combinedMask.
            if (_combinedMask == null)
            {
                MessageBox.Show($"No masks have been combined", "Nothing to save", _okBoxButton, MessageBoxImage.Exclamation);
                return;
            }
            SaveMask();
        }
        public ICommand ClearMaskCommand { get; set; }
        private void ClearMask(object parameter)
        {
            // Returns every field to its constructor state, except SeriesCollection, which becomes
            // empty instead of null.
            _lastRefBw = 0;
            _combinedMask = null;
            MinLatitude = double.NaN;
            MaxLatitude = double.NaN;
            _masks = new Dictionary<string, MaskUtils.MaskEIRPEarth>();
            _alias = new Dictionary<string, string>();
            _maskSaved = true;

            SeriesCollection = new SeriesCollection();
            OnPropertyChanged(nameof(SeriesCollection));
        }
        public ICommand AddMaskCommand { get; set; }
        private void AddMask(object parameter)
        {
            // Runs the whole add path: pick a file, reject duplicates, read it, check the
            // bandwidth, widen the latitude range, merge into the combined mask, register the mask
            // and redraw. Every early return leaves the combined mask and the dictionaries
            // unchanged.
            FileDialogViewModel fileDialogViewModel = new FileDialogViewModel
            {
                Extension = ".xml",
                Filter = "XML-format files (*.xml)|*.xml",
                FileName = "*.xml",
                Title = "Select mask files to store in database",
                RestoreDirectory = true,
                Multiselect = false
            };
            fileDialogViewModel.OpenCommand.Execute(null);
            if (fileDialogViewModel.FileName == null) return;
            // FileInfo.FullName turns the chosen path into a full path before it is compared with
            // the stored keys.
            if (_masks.ContainsKey(new FileInfo(fileDialogViewModel.FileName).FullName))
            {
                MessageBox.Show($"This mask has already been added", "Wrong input", _okBoxButton, MessageBoxImage.Error);
                return;
            }

            try
            {
                _currentMask = MaskUtils.MaskUtils.ReadEirpEsMaskFile(fileDialogViewModel.FileName);
            }
            catch (Exception e)
            {
                MessageBox.Show($"Problem reading EIRP mask: {e.Message}", "Fatal error", _okBoxButton, MessageBoxImage.Error);
                return;
            }

            if (_lastRefBw == 0)
            {
                _lastRefBw = _currentMask.refBW;
            }
            else
            {
                // Bandwidths are compared for exact equality, so any difference at all rejects the
                // file.
                if (_lastRefBw != _currentMask.refBW)
                {
                    MessageBox.Show($"Reference bandwidth is different from the previous mask. Please add only masks with the same reference bandwidth", "Wrong input", _okBoxButton, MessageBoxImage.Error);
                    return;
                }
            }
            _maskFile = fileDialogViewModel.FileName;

            foreach (EirpLat eirpLat in _currentMask.XML.eirp_mask_es.by_a)
            {
                MinLatitude = double.IsNaN(MinLatitude) ? eirpLat.a : Math.Min(MinLatitude, eirpLat.a);
                MaxLatitude = double.IsNaN(MaxLatitude) ? eirpLat.a : Math.Max(MaxLatitude, eirpLat.a);
            }
            // This setter already redraws before the new mask is registered. The redraw at the end
            // of the method includes it.
            SelectedLatitude = MaxLatitude;

            if (_combinedMask == null)
            {
                // The combined mask is read again from the first file, so merges leave the masks
                // added unchanged.
                _combinedMask = MaskUtils.MaskUtils.ReadEirpEsMaskFile(fileDialogViewModel.FileName);
            }
            else
            {
                foreach (var lt in _currentMask.XML.eirp_mask_es.by_a)
                {
                    // A latitude missing from the combined mask is inserted in order into both
                    // LatTable and by_a, keeping them sorted and aligned for index lookups.
                    if (!_combinedMask.XML.eirp_mask_es.LatTable.table.Contains(lt.a))
                    {
                        //Merge latitude masks
                        int at = _combinedMask.XML.eirp_mask_es.LatTable.table.Count(r => r < lt.a);
                        _combinedMask.XML.eirp_mask_es.LatTable.table.Insert(at, lt.a);
                        // SetProperties is called after every edit to a MaskTable's list in this
                        // method.
                        _combinedMask.XML.eirp_mask_es.LatTable.SetProperties();
                        EirpLat toAdd = _currentMask.XML.eirp_mask_es.by_a.First(r => r.a == lt.a);
                        // The off-axis table and the points are copied, so later raises of the
                        // combined row leave the added mask's row untouched.
                        MaskTable offAxisTable = new MaskTable { table = new List<double>(toAdd.OffAxisTable.table) };
                        offAxisTable.SetProperties();
                        _combinedMask.XML.eirp_mask_es.by_a.Insert(at, new EirpLat
                        {
                            a = toAdd.a,
                            eirp = toAdd.eirp.Select(p => new EirpOffAxis { d = p.d, Value = p.Value }).ToList(),
                            OffAxisTable = offAxisTable
                        });
                    }
                    else
                    {
                        //Take the biggest values
                        int curInd = _currentMask.XML.eirp_mask_es.LatTable.FindNearestIndex(lt.a);
                        int comInd = _combinedMask.XML.eirp_mask_es.LatTable.FindNearestIndex(lt.a);

                        List<EirpOffAxis> tcur = _currentMask.XML.eirp_mask_es.by_a[curInd].eirp;
                        List<EirpOffAxis> tcom = _combinedMask.XML.eirp_mask_es.by_a[comInd].eirp;

                        // First pass: each point of the new mask raises the matching combined
                        // point. When no combined point has that angle, the point is inserted in
                        // order, together with its angle in the row's OffAxisTable, only if it
                        // exceeds the combined mask's value there.
                        foreach (EirpOffAxis point in tcur)
                        {
                            EirpOffAxis sourcePoint = tcom.FirstOrDefault(r => r.d == point.d);
                            if (sourcePoint == null)
                            {
                                // The combined mask has no point at this angle. The new point is
                                // inserted only if it exceeds what GetEIRP reports for the
                                // combined mask there, at the same index in both the point list
                                // and the row's OffAxisTable, so the two stay aligned.
                                double cv = _combinedMask.GetEIRP(lt.a, point.d);
                                if (point.Value > cv)
                                {
                                    int at = tcom.Count(r => r.d < point.d);
                                    tcom.Insert(at, new EirpOffAxis
                                    {
                                        d = point.d,
                                        Value = point.Value
                                    });
                                    MaskTable offAxisTable = _combinedMask.XML.eirp_mask_es.by_a[comInd].OffAxisTable;
                                    offAxisTable.table.Insert(at, point.d);
                                    offAxisTable.SetProperties();
                                }

                            }
                            else
                            {
                                if (point.Value > sourcePoint.Value)
                                    sourcePoint.Value = point.Value;
                            }
                        }

                        // Second pass: combined points whose angle the new mask lacks are raised
                        // to the new mask's GetEIRP value when it is higher. Points inserted by
                        // the first pass have a match and are skipped. Only values change, so
                        // iterating tcom stays valid.
                        foreach (EirpOffAxis point in tcom)
                        {
                            EirpOffAxis sourcePoint = tcur.FirstOrDefault(r => r.d == point.d);
                            if (sourcePoint == null)
                            {
                                double cv = _currentMask.GetEIRP(lt.a, point.d);
                                if (cv > point.Value)
                                {
                                    point.Value = cv;
                                }

                            }
                           
                        }
                    }
                }
            }
            // The mask is registered only after a successful merge. The duplicate check uses this
            // same full-path key.
            _masks.Add(new FileInfo(fileDialogViewModel.FileName).FullName, _currentMask);
            _alias.Add(new FileInfo(fileDialogViewModel.FileName).FullName, new FileInfo(fileDialogViewModel.FileName).Name.Replace(".xml",""));
            _maskSaved = false;

            UpdatePlot();
        }


        /// <summary>
        /// Cancelling the dialog leaves _maskSaved unchanged. A zero refbw_khz is replaced with 40
        /// in the combined mask itself before it is written. The XML root element is named
        /// "satellite_system". Any exception while serializing or writing shows an error and leaves
        /// the mask marked unsaved.
        /// </summary>
        private void SaveMask()
        {
            FileDialogViewModel fileDialogViewModel = new FileDialogViewModel
            {
                Extension = ".xml",
                Filter = "XML Mask files (*.xml)|*.xml",
                FileName = "*.xml",
                Title = "Select mask file name to save",
                RestoreDirectory = true,
                InitialDirectory = _maskFile,
                Multiselect = false
            };
            fileDialogViewModel.SaveCommand.Execute(null);
            if (fileDialogViewModel.FileName == null) return;
            // Updated before the write is tried, so a failed save still changes the dialog's
            // starting location for the next attempt.
            _maskFile = fileDialogViewModel.FileName;

            try
            {
                if (_combinedMask.XML.eirp_mask_es.refbw_khz == 0)
                {
                    MessageBox.Show("No minimum reference bandwidth was provided in input masks. Assuming 40 kHZ", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _combinedMask.XML.eirp_mask_es.refbw_khz = 40;
                }
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(EirpEs), new XmlRootAttribute("satellite_system"));
                using (StreamWriter writer = new StreamWriter(_maskFile))
                {
                    xmlSerializer.Serialize(writer, _combinedMask.XML);
                }
            }


            catch
            {
                MessageBox.Show("Cannot save file. Check if file is read-only or opened in another program", "Error", _okBoxButton, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("Successfully saved mask file.", "Done");

            _maskSaved = true;
        }


    }
}
