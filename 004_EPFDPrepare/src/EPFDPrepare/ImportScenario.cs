/*
 * Loads the scenarios stored for one notice in a database file and turns each into an
 * ImportScenario. GetScenarios first reads the mask info once, then, for each scenario row,
 * queries its frequency ranges, its up and down link mask assignments and its NCO ranges, and
 * fills that object's lists. PopulateMaskLink groups the assignment rows by mask id and looks up
 * each mask type in the shared mask info, so _maskInfo must be set before it runs. If reading
 * fails, a message box reports the error and the scenarios built up to that point are returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ExtensionMethods;
using Dbax32wrapper;

namespace EPFDPrepare
{
    public class ImportScenario : INotifyPropertyChanged
    {
        #region Event handling
        /// <summary>
        /// When no name is passed, CallerMemberName supplies the name of the calling member.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public int ScenarioId { get; set; }
        public string ScenarioName { get; set; }
        public List<FreqRangeItem> UpFreqRanges { get; set; }
        public List<FreqRangeItem> DownFreqRanges { get; set; }
        public double XZone { get; set; }
        public double MinElev { get; set; }
        public int NbrSatTd { get; set; }
        public double Distance { get; set; }
        public double Density { get; set; }
        public List<Tuple<double, double, int>> NcoRanges { get; set; }
        /// <summary>
        /// NaN means the column was null in the database, because GetScenarios stores NaN for each
        /// null float column.
        /// </summary>
        public bool HasMinElev { get { return !double.IsNaN(MinElev); } }
        /// <summary>
        /// Population data counts as present only when both distance and density were read.
        /// </summary>
        public bool HasPopulation { get { return !(double.IsNaN(Distance) || double.IsNaN(Density)); } }
        public bool HasExclusionZone { get { return !double.IsNaN(XZone); } }
        public string Masks {
            get
            {
                // A null list and an empty list both give the placeholder text; otherwise the mask
                // ids are joined, so ids 3 and 7 give "3, 7".
                if (_maskLink == null || !_maskLink.Any())
                    return "None assigned";
                return string.Join(", ", _maskLink.Select(r => r.MaskId).ToList());
            }
        }
        #region Prepare manager members

        /// <summary>
        /// Holds one entry per distinct mask id. Up link rows and down link rows are merged into
        /// the same entry.
        /// </summary>
        internal List<MaskLink> _maskLink { get; set; }
        /// <summary>
        /// Every scenario from one GetScenarios call shares this same list instance.
        /// </summary>
        internal List<DbaxMaskRecord> _maskInfo { get; set; }
        private Brush _color;
        public Brush Color
        {
            get { return _color; }
            set
            {
                _color = value;
                // The explicit name matches the property, so bound views refresh the brush.
                NotifyPropertyChanged("Color");
            }
        }
        #endregion

        public static List<ImportScenario> GetScenarios(string dbFile, int noticeId)
        {
            var l = new List<ImportScenario>();
            try
            {
                bool isDbOpen;
                // Mask info is read before any scenario because PopulateMaskLink resolves mask
                // types from it. isDbOpen is overwritten by each query and is not read afterwards.
                var maskInfo = PopulateMaskInfo(DB.QueryFile_IENumerableWrapper(DB.GetScenarioMasksInfo, dbFile, out isDbOpen, noticeId), noticeId);
                var scenarios = DB.QueryFile_IENumerableWrapper(DB.GetAllScenarios, dbFile, out isDbOpen, noticeId);
                if (scenarios!= null)
                {
                    foreach (var scenario in scenarios)
                    {
                        // The null checks turn missing values into NaN, and a missing satellite
                        // count into 0. The float columns are widened to double, while density is
                        // read as a double directly.
                        var im = new ImportScenario()
                        {
                            ScenarioId = scenario.Field<Int16>("scen_id"),
                            ScenarioName = scenario.Field<string>("scen_name"),
                            XZone = scenario.IsNull("x_zone") ? double.NaN : scenario.Field<float>("x_zone"),
                            MinElev = scenario.IsNull("elev_min") ? double.NaN : scenario.Field<float>("elev_min"),
                            NbrSatTd = scenario.IsNull("nbr_sat_td") ? 0 : scenario.Field<Int32>("nbr_sat_td"),
                            Distance = scenario.IsNull("avg_dist") ? double.NaN : scenario.Field<float>("avg_dist"),
                            Density = scenario.IsNull("density") ? double.NaN : scenario.Field<double>("density"),
                            _maskLink = new List<MaskLink>(),
                            Color = Brushes.Black,
                            UpFreqRanges = new List<FreqRangeItem>(),
                            DownFreqRanges = new List<FreqRangeItem>(),
                            NcoRanges = new List<Tuple<double, double, int>>(),
                            _maskInfo = maskInfo
                        };
                        //Read up and down freq ranges
                        var localRows = DB.QueryFile_IENumerableWrapper(DB.GetScenarioFreqRanges, dbFile, out isDbOpen, noticeId, im.ScenarioId);
                        if (localRows != null)
                        {
                            foreach (var localRow in localRows)
                            {
                                // An emi_rcp of "R" is treated as up link. Every other value goes
                                // to the down list and is tagged "E".
                                if (localRow.Field<string>("emi_rcp").Equals("R"))//up frequency range
                                {
                                    im.UpFreqRanges.Add(new FreqRangeItem(){FreqMin = localRow.Field<double>("freq_min"), FreqMax = localRow.Field<double>("freq_max"), EmiRcp = "R" });
                                }
                                else//down frequenccy range
                                {
                                    im.DownFreqRanges.Add(new FreqRangeItem() { FreqMin = localRow.Field<double>("freq_min"), FreqMax = localRow.Field<double>("freq_max"), EmiRcp = "E" }) ;
                                }
                            }
                        }
                        //Read down link masks
                        var downMasks = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown, dbFile, out isDbOpen, noticeId, im.ScenarioId);

                        //Read up link masks
                        var upMasks = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksUp, dbFile, out isDbOpen, noticeId, im.ScenarioId);
                        // Up masks are merged before down masks. A mask id that appears in both
                        // lists keeps one MaskLink and collects orbits from both.
                        if (upMasks != null && upMasks.Any())
                        {
                            PopulateMaskLink(upMasks, im);
                        }
                        if (downMasks != null && downMasks.Any())
                        {
                            PopulateMaskLink(downMasks, im);
                        }
                        var localNcoRanges = DB.QueryFile_IENumerableWrapper(DB.GetScenarioNcoRanges, dbFile, out isDbOpen, noticeId, im.ScenarioId);
                        if (localNcoRanges != null)
                        {
                            foreach (var localNco in localNcoRanges)
                            {
                                // Each tuple is (latitude from, latitude to, number of operating
                                // satellites) for one NCO row.
                                im.NcoRanges.Add(new Tuple<double, double, int>(localNco.GetDouble("lat_fr").Value, localNco.GetDouble("lat_to").Value, localNco.GetIntField("nbr_op_sat")));
                            }
                        }
                        l.Add(im);
                    }
                }
            }
            catch (Exception exc)
            {
                // Scenarios added to the list before the exception remain in the returned list.
                MessageBox.Show("Error while reading scenarios: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return l;
        }

        /// <summary>
        /// Builds Info records for the notice. The mask type codes are trimmed so that
        /// PopulateMaskLink's exact comparisons with "P", "S" and "E" can match.
        /// </summary>
        private static List<DbaxMaskRecord> PopulateMaskInfo(IEnumerable<DataRow> masksInfo, int ntcId)
        {
            var l = new List<DbaxMaskRecord>();
            if (masksInfo != null)
            {
                foreach (var mi in masksInfo)
                    l.Add(new DbaxMaskRecord()
                    {
                        Type = MaskRecordType.Info,
                        ntc_id = ntcId,
                        mask_id = mi.GetIntField("mask_id"),
                        freq_min = mi.GetDouble("freq_min").Value,
                        freq_max = mi.GetDouble("freq_max").Value,
                        f_mask = mi.Field<string>("f_mask").Trim(),
                        f_mask_type = mi.Field<string>("f_mask_type").Trim()
                    });
            }
            return l;
        }
        /// <summary>
        /// Each row links a mask either to a whole orbit or to a satellite within an orbit.
        /// </summary>
        private static void PopulateMaskLink(IEnumerable<DataRow> masks, ImportScenario s)
        {
            foreach (var m in masks)
            {
                var maskId = m.GetIntField("mask_id");
                // A null orbit id or satellite id is stored as -1. A -1 satellite id marks a row
                // that links the whole orbit.
                var orbitId = m.IsNull("orb_id") ? -1 : m.GetIntField("orb_id");
                var orbitSatId = m.IsNull("sat_orb_id") ? -1 : m.GetIntField("sat_orb_id"); ;
                // Reuses the entry for this mask id if an earlier row, possibly from the other
                // link direction, already created it.
                var ml = s._maskLink.FirstOrDefault(row => row.MaskId == maskId);
                if (ml == null)
                {
                    // The type stays NULL when no info row matches or when f_mask is not P, S or
                    // E.
                    Epfd.MaskType maskType = Epfd.MaskType.NULL;
                    var nfo = s._maskInfo.FirstOrDefault(r => r.mask_id == maskId);
                    if (nfo != null)
                    {
                        switch (nfo.f_mask)
                        {
                            case "P": maskType = Epfd.MaskType.PFD; break;
                            case "S": maskType = Epfd.MaskType.EIRP_SS; break;
                            case "E": maskType = Epfd.MaskType.EIRP_ES; break;
                        }
                    }
                    s._maskLink.Add(new MaskLink() { MaskId = maskId, OrbitId = new List<int>(), OrbitSatId= new Dictionary<int, List<int>>(), MaskType = maskType });
                    // Gets the entry just added, so the code below runs the same way for new
                    // entries and existing ones.
                    ml = s._maskLink.First(row => row.MaskId == maskId);
                }
                // Example: the rows (mask 5, orbit 1, no sat), (5, 2, 10) and (5, 2, 11) give
                // OrbitId [1] and OrbitSatId {2: [10, 11]}. Repeated orbit ids are appended again
                // and are not deduplicated.
                if(orbitSatId == -1)//orbit only
                {
                    ml.OrbitId.Add(orbitId);
                }
                else
                {
                    // Satellite ids are grouped under their orbit id, and the list is created the
                    // first time an orbit appears.
                    if( ml.OrbitSatId.ContainsKey(orbitId))
                    {
                        ml.OrbitSatId[orbitId].Add(orbitSatId);
                    }
                    else
                    {
                        ml.OrbitSatId.Add(orbitId, new List<int>() { orbitSatId });
                    }
                }
            }
        }

    }
}
