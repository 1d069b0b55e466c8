/*
 * Builds per-group copies of the loaded base masks from a mask database (or per-scenario copies,
 * for the V10 layout), checks them for conflicting assignments, and writes them back.
 * ReadMaskTables and ReadMaskTablesV10 clone entries of the shared MaskData list that have no
 * group or scenario id and whose frequency range overlaps a group or scenario band. A copy is
 * marked Assigned when link rows name it, gets an OrbitMask built from those rows, and is appended
 * to MaskData. ValidateMultipleMasks reads the group copies together with GlobalApplicableLimits
 * to find bands where several masks of one type reach the same orbits. SaveMaskData turns the
 * assigned copies into DbaxMaskRecord info and link rows, deletes the notice's old rows and writes
 * the new ones on a worker task behind a modal progress window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ExtensionMethods;
using Dbax32wrapper;


namespace EPFDPrepare
{
    public static partial class Epfd
    {
        /// <summary>
        /// With isV10 the scenario path runs instead. Otherwise both link tables and the notice's
        /// groups are read, and each matching base mask is cloned once per group. A failed query
        /// shows an error box and returns false, and in that case no copy has been added, since
        /// copies are only added after every query has succeeded.
        /// </summary>
        public static bool ReadMaskTables(string file, int working_ntc_id, bool isV10 = false)
        {
            if (isV10)
            {
                return ReadMaskTablesV10(file, working_ntc_id);
            }
            
            bool res1;

            // Link rows for PFD and EIRP_SS masks; links2 below serves EIRP_ES masks.
            var links1 = DB.QueryFile_IENumerableWrapper(DB.GetMaskLink1, file, out res1, working_ntc_id);

            bool res2;

            var links2 = DB.QueryFile_IENumerableWrapper(DB.GetMaskLink2, file, out res2, working_ntc_id);

            if (!res1 || !res2)
            {
                System.Windows.MessageBox.Show("Error opening mask database. Please, check if it is a correct mask database", "Error");
                return false;
            }

            // Each entry carries a grp_id, a direction compared below against "up", "down" and
            // "is", and rf_band_wdth. A group with several entries is visited once per entry in
            // the loop below.
            var applicable_limits = CreateApplicableGroupMasks(file, working_ntc_id);

            bool res;

            // Each group row supplies grp_id and the freq_min to freq_max range that base masks
            // are tested against.
            var groups = DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, file, out res, working_ntc_id);

            if (!res || groups == null)
            {
                System.Windows.MessageBox.Show("Error getting groups ", "Error");

                return false;
            }

            foreach (var grp in groups)
            {
                var grp_id = grp.Field<int>("grp_id");

                var grp_freq_min = grp.Field<double>("freq_min");

                var grp_freq_max = grp.Field<double>("freq_max");

                foreach (var limit in applicable_limits.Where(row => row.grp_id.Equals(grp_id)))
                {
                    // The overlap test is strict. A group spanning 10700 to 12750 takes a mask
                    // from 10000 to 11000 (10000 < 12750 and 11000 > 10700), but not one from
                    // 12750 to 13000, because ranges that only touch at an edge don't count.
                    // ToList takes a snapshot, since MaskData.Add at the end of this loop grows
                    // the collection being filtered. Copies carry a group id, so they are never
                    // used as bases.
                    foreach (var mask in MaskData.Where(row =>
                        row.LowFrequency < grp_freq_max
                        && row.HighFrequency > grp_freq_min
                        && !row._grp_id.HasValue).ToList())
                    {
                        var msk_id = 0;

                        // A group with several limits, for example both "down" and "is", reaches
                        // the same mask more than once: the first pass adds the copy and later
                        // passes skip it. The match uses the group and MaskID only, not the type.
                        if (MaskData.AsEnumerable().Any(row => row._grp_id.HasValue && row._grp_id.Value == grp_id && row.MaskID.Equals(mask.MaskID)))
                        {
                            continue;
                        }

                        var maskType = mask.Type;

                        // Direction filter: an "up" limit takes masks other than PFD and EIRP_SS,
                        // and a "down" or "is" limit takes masks other than EIRP_ES.
                        if (limit.direction.Equals("up") &&
                            (maskType == MaskType.PFD
                             || maskType == MaskType.EIRP_SS))
                        {
                            continue;
                        }

                        if ((limit.direction.Equals("down") ||
                              limit.direction.Equals("is")) &&
                              maskType == MaskType.EIRP_ES)
                        {
                            continue;
                        }

                        // A mask without a reference bandwidth fits any limit; one with a value
                        // must equal the limit's rf_band_wdth exactly.
                        if (mask.Reference_Bandwidth_kHz.HasValue &&
                            mask.Reference_Bandwidth_kHz != limit.rf_band_wdth)
                        {
                            continue;
                        }

                        // The copy starts unassigned and covering all orbital planes; the link
                        // rows below decide both.
                        var grp_mask_data = (MaskItemDetailed)mask.Clone();

                        msk_id = mask.MaskID;

                        var grp_orbit_mask = new OrbitMask(msk_id);

                        grp_mask_data._grp_id = grp_id;

                        grp_mask_data.OrbitalPlanes = "All";

                        grp_mask_data.Assigned = false;

                        IEnumerable<DataRow> relevant_links;

                        // Links are narrowed to this group and mask id, taken from links1 for PFD
                        // and EIRP_SS and from links2 for EIRP_ES.
                        if (maskType == MaskType.PFD || maskType == MaskType.EIRP_SS)
                        {
                            relevant_links = links1.Where(
                                row => row.Field<int>("grp_id").Equals(grp_id) &&
                                       Convert.ToInt32(row["mask_id"]) == msk_id);
                        }
                        else
                        {
                            relevant_links = links2.Where(
                                row => row.Field<int>("grp_id").Equals(grp_id) &&
                                       Convert.ToInt32(row["mask_id"]) == msk_id);
                        }

                        // Any matching link marks the copy assigned. A row with no orb_id, or
                        // orb_id -1, adds no orbit, so a mask whose links are all of that kind
                        // keeps "All". Otherwise a sat_orb_id other than -1 adds that one
                        // satellite of the orbit, and anything else adds the whole orbit. For
                        // EIRP_ES each non-null seq_e_as overwrites AssociatedEarthStation, so the
                        // last such row wins.
                        foreach (var link in relevant_links)
                        {
                            if (maskType == MaskType.EIRP_ES && !link.IsNull("seq_e_as"))
                            {
                                grp_mask_data.AssociatedEarthStation = link.Field<short>("seq_e_as");
                            }

                            if (link.IsNull("orb_id")
                                || link.Field<short>("orb_id").Equals(-1))
                            {
                                grp_mask_data.Assigned = true;
                                continue;
                            }

                            grp_mask_data.Assigned = true;

                            if (!link.IsNull("sat_orb_id") &&
                                !link.Field<short>("sat_orb_id").Equals(-1))
                            {
                                grp_orbit_mask.AssignSatInOrbit(link.Field<short>("orb_id"), link.Field<short>("sat_orb_id"));
                            }
                            else
                            {
                                grp_orbit_mask.AssignCompleteOrbit(link.Field<short>("orb_id"));
                            }
                        }

                        // Any complete orbit or selected satellite turns all_orbits off and
                        // replaces "All" with the OrbitMask's own description. AddMaskLnk later
                        // writes a single orb_id -1 row for copies that keep all_orbits.
                        if (grp_orbit_mask.OrbitsSatsComplete.Any() ||
                            grp_orbit_mask.OrbitsSatsSelected.Any())
                        {
                            grp_orbit_mask.all_orbits = false;

                            grp_mask_data.OrbitalPlanes = grp_orbit_mask.Describe();
                        }
                        else
                        {
                            grp_orbit_mask.all_orbits = true;
                        }

                        grp_mask_data._mask_orbit = grp_orbit_mask;

                        MaskData.Add(grp_mask_data);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Every down range yields a "down"/PFD band and an "is"/EIRP_SS band, and every up range
        /// yields an "up"/EIRP_ES band. A scenario with two down ranges and one up range gives five
        /// bands, listed in scenario order.
        /// </summary>
        public static List<ScenarioBand> GetScenarioBands(string file, int working_ntc_id)
        {
            var bands = new List<ScenarioBand>();

            foreach (var scen in LoadScenarios(file, working_ntc_id))
            {
                foreach (var freqRange in scen.DownFreqRanges)
                {
                    bands.Add(new ScenarioBand
                    {
                        ScenId = scen.ScenarioId,
                        ScenName = scen.ScenarioName,
                        Direction = "down",
                        Type = MaskType.PFD,
                        FreqMin = freqRange.FreqMin,
                        FreqMax = freqRange.FreqMax
                    });

                    bands.Add(new ScenarioBand
                    {
                        ScenId = scen.ScenarioId,
                        ScenName = scen.ScenarioName,
                        Direction = "is",
                        Type = MaskType.EIRP_SS,
                        FreqMin = freqRange.FreqMin,
                        FreqMax = freqRange.FreqMax
                    });
                }

                foreach (var freqRange in scen.UpFreqRanges)
                {
                    bands.Add(new ScenarioBand
                    {
                        ScenId = scen.ScenarioId,
                        ScenName = scen.ScenarioName,
                        Direction = "up",
                        Type = MaskType.EIRP_ES,
                        FreqMin = freqRange.FreqMin,
                        FreqMax = freqRange.FreqMax
                    });
                }
            }

            return bands;
        }
        
        /// <summary>
        /// For each scenario, base masks (no scenario and no group id) that overlap one of its
        /// ranges in their own direction are cloned with the scenario id and notice id set. A
        /// failed query shows an error box and returns false at that scenario, and copies already
        /// added for earlier scenarios stay in MaskData.
        /// </summary>
        private static bool ReadMaskTablesV10(string file, int working_ntc_id)
        {
            CreateApplicableScenarioLimits(file, working_ntc_id);

            foreach (var scenario in LoadScenarios(file, working_ntc_id))
            {
                var downRanges = scenario.DownFreqRanges
                    .Select(r => Tuple.Create(r.FreqMin, r.FreqMax)).ToList();

                var upRanges = scenario.UpFreqRanges
                    .Select(r => Tuple.Create(r.FreqMin, r.FreqMax)).ToList();

                // A null result becomes an empty list, so only the out flags decide failure.
                var downMasks = (DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown,
                                    file, out var resDown, working_ntc_id, scenario.ScenarioId)
                                ?.ToList() ?? new List<DataRow>());

                var upMasks = (DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksUp,
                                    file, out var resUp, working_ntc_id, scenario.ScenarioId)
                              ?.ToList() ?? new List<DataRow>());

                if (!resDown || !resUp)
                {
                    System.Windows.MessageBox.Show("Error opening mask database. Please, check if it is a correct mask database", "Error");
                    return false;
                }

                // The ToList snapshot keeps the copies appended below out of the enumeration.
                foreach (var mask in MaskData.Where(m => m._scen_id == 0 && !m._grp_id.HasValue).ToList())
                {
                    // EIRP_ES masks are matched against up ranges and up rows; PFD and EIRP_SS
                    // masks against the down ones. A mask that overlaps none of this scenario's
                    // ranges in its direction is not copied.
                    var isUp = mask.Type == MaskType.EIRP_ES;

                    if (!(isUp ? upRanges : downRanges).Any(r => mask.LowFrequency < r.Item2 && mask.HighFrequency > r.Item1))
                    {
                        continue;
                    }

                    // Unlike the group path, the duplicate check uses scenario, MaskID and Type,
                    // so masks of different types that share an id each get a copy.
                    if (MaskData.AsEnumerable().Any(m => m._scen_id == scenario.ScenarioId && m.MaskID == mask.MaskID && m.Type == mask.Type))
                    {
                        continue;
                    }

                    var scenMask = (MaskItemDetailed)mask.Clone();

                    scenMask._scen_id = scenario.ScenarioId;
                    scenMask._NoticeID = working_ntc_id;
                    scenMask.Assigned = false;
                    scenMask.OrbitalPlanes = "All";

                    var scenOrbitMask = new OrbitMask(mask.MaskID);

                    var relevantMasks = isUp ? upMasks : downMasks;

                    // Rows are matched by mask_id alone within this scenario's query for the
                    // direction. Null orb_id and sat_orb_id are read as -1: orb_id -1 adds no
                    // orbit, sat_orb_id -1 adds the whole orbit, and any other pair adds one
                    // satellite. Here the earth station comes from e_as_id, not seq_e_as.
                    foreach (var row in relevantMasks.Where(r => r.GetIntField("mask_id") == mask.MaskID))
                    {
                        scenMask.Assigned = true;

                        if (isUp && !row.IsNull("e_as_id"))
                        {
                            scenMask.AssociatedEarthStation = row.GetIntField("e_as_id");
                        }

                        var orbIdLink = row.IsNull("orb_id") ? -1 : row.GetIntField("orb_id");

                        var satOrbIdLink = row.IsNull("sat_orb_id") ? -1 : row.GetIntField("sat_orb_id");

                        if (orbIdLink != -1)
                        {
                            if (satOrbIdLink == -1)
                            {
                                scenOrbitMask.AssignCompleteOrbit(orbIdLink);
                            }
                            else
                            {
                                scenOrbitMask.AssignSatInOrbit(orbIdLink, satOrbIdLink);
                            }
                        }
                    }

                    // Same rule as for groups: any recorded orbit ends all_orbits and sets the
                    // described orbital planes.
                    if (scenOrbitMask.OrbitsSatsComplete.Any() || scenOrbitMask.OrbitsSatsSelected.Any())
                    {
                        scenOrbitMask.all_orbits = false;
                        scenMask.OrbitalPlanes = scenOrbitMask.Describe();
                    }
                    else
                    {
                        scenOrbitMask.all_orbits = true;
                    }

                    scenMask._mask_orbit = scenOrbitMask;

                    MaskData.Add(scenMask);
                }
            }

            return true;
        }

        /// <summary>
        /// Looks for bands where two or more distinct masks of one type are assigned to groups that
        /// share a band and apply to the same orbits. The output duplication maps mask type to band
        /// to the mask ids involved, and the method returns true when it holds any entry.
        /// </summary>
        public static bool ValidateMultipleMasks(
            int ntc_id,
            out Dictionary<MaskType, Dictionary<Freq, HashSet<int>>> duplication)
        {
            // Only groups that have at least one assigned copy are checked.
            var groups = MaskData.Where(r => r.Assigned && r._grp_id.HasValue).Select(r => r._grp_id)
                .Distinct().ToList();

            // Groups per band, split by limit direction. Each direction found in
            // GlobalApplicableLimits for these groups must be one of these three keys, since the
            // indexer below throws for any other.
            var allFreqs = new Dictionary<string, Dictionary<Freq, HashSet<int>>>
            {
                {"is", new Dictionary<Freq, HashSet<int>>()},
                {"down", new Dictionary<Freq, HashSet<int>>()},
                {"up", new Dictionary<Freq, HashSet<int>>()}
            };

            var result = new Dictionary<MaskType, Dictionary<Freq, HashSet<int>>>();

            foreach (var grp in groups)
            {
                foreach (var row in GlobalApplicableLimits.Where(row => row.grp_id == grp))
                {
                    // dir is fixed to an empty string on every key, so groups whose limits in one
                    // direction give equal Freq keys collect in the same set.
                    var freq = new Freq
                    {
                        min = row.grp_min,
                        max = row.grp_max,
                        dir = ""
                    };

                    if (!allFreqs[row.direction].ContainsKey(freq))
                    {
                        allFreqs[row.direction].Add(freq, new HashSet<int>());
                    }

                    allFreqs[row.direction][freq].Add(grp.Value);
                }
            }

            foreach (var direction in allFreqs.Keys)
            {
                // The mask type checked for this direction comes from MaskTypeAlias.
                var type = MaskTypeAlias[direction];

                foreach (var freq in allFreqs[direction])
                {
                    // Distinct mask ids among assigned group copies of this type in the band's
                    // groups; with fewer than two there is nothing to conflict.
                    var multipleMaskList = MaskData.Where(r =>
                    {
                        if (r.Assigned && r.Type.Equals(type) && r._grp_id.HasValue)
                        {
                            return freq.Value.Contains(r._grp_id.Value);
                        }
                        
                        return false;
                    }).Select(r => r.MaskID).Distinct().ToList();

                    if (multipleMaskList.Count < 2)
                    {
                        continue;
                    }

                    // Masks covering all orbits go straight into maskSet, and restricted ones
                    // collect in lastMaskSet. The first restricted mask becomes lastOrbitMask.
                    // Each later one is tested with Intersects, whose out argument replaces
                    // lastOrbitMask, and a true result adds every restricted mask seen so far.
                    // Example: mask 5 with "All" plus masks 7 and 9 on intersecting orbits gives
                    // {5, 7, 9}. Masks 7 and 9 alone on disjoint orbits give an empty set, so the
                    // band is not reported. One "All" mask is enough for a report.
                    OrbitMask lastOrbitMask = null;

                    var maskSet = new HashSet<int>();

                    var lastMaskSet = new List<int>();

                    foreach (var maskId in multipleMaskList)
                    {
                        // Takes the first assigned entry with this mask ID among the masks of this
                        // type in the band's groups; its OrbitalPlanes and orbit mask stand for
                        // every group in this band.
                        var currMask = MaskData
                            .Where(r => r.MaskID == maskId && r.Assigned && r.Type.Equals(type)
                                        && r._grp_id.HasValue && freq.Value.Contains(r._grp_id.Value)).First();

                        // No orbital planes or All orbits, always returns true;

                        if (string.IsNullOrEmpty(currMask.OrbitalPlanes) ||
                            currMask.OrbitalPlanes.Equals("All"))
                        {
                            maskSet.Add(currMask.MaskID);
                            continue;
                        }

                        lastMaskSet.Add(currMask.MaskID);

                        if (lastOrbitMask == null)
                        {
                            lastOrbitMask = currMask._mask_orbit;
                            continue;
                        }

                        if (lastOrbitMask.Intersects(currMask._mask_orbit, out lastOrbitMask))
                        {
                            foreach (var mask in lastMaskSet)
                            {
                                maskSet.Add(mask);
                            }
                        }
                    }

                    // Only bands with a non-empty maskSet are recorded, creating the type and band
                    // entries on first use.
                    if (maskSet.Any())
                    {
                        if (!result.ContainsKey(type))
                        {
                            result.Add(type,
                                new Dictionary<Freq, HashSet<int>>());
                        }

                        if (!result[type].ContainsKey(freq.Key))
                        {
                            result[type].Add(freq.Key, new HashSet<int>());
                        }

                        foreach (var mask in maskSet)
                        {
                            result[type][freq.Key].Add(mask);
                        }
                    }
                }
            }

            duplication = result;

            return duplication.Any();
        }

        /// <summary>
        /// The save starts before ShowDialog, which blocks this call in a modal loop until
        /// SaveMaskDataAsync closes the window. The await afterwards then only collects the result.
        /// </summary>
        public static async Task<bool> SaveMaskData(string file, int ntc_id, bool isV10 = false)
        {
            var progressWindow = new ProgressWaitWindow();

            var tsk = SaveMaskDataAsync(progressWindow, file, ntc_id, isV10);

            progressWindow.ShowDialog();

            await tsk;

            return tsk.Result;
        }

        /// <summary>
        /// All records are built in memory on a worker task before old rows are deleted and new
        /// ones written. res carries the outcome out of the lambda: each early return leaves it
        /// false, and otherwise it ends as the result of ExecuteWriteMasks.
        /// </summary>
        private static async Task<bool> SaveMaskDataAsync(ProgressWaitWindow pr, string file, int ntc_id, bool isV10)
        {
            bool res = true;

            var save = Task.Run(() =>
            {
                var maskRecords = new List<DbaxMaskRecord>();

                // Links to orbits that are not in this notice are dropped in AddMaskLnk, so the save
                // stops if the orbits cannot be read.
                var orbIdSet = new HashSet<int>((DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out var orbitsRead, ntc_id) ?? Enumerable.Empty<DataRow>())
                    .Select(o => o.GetIntField("orb_id")));
                // This check comes before any record is built or row deleted, so a failed orbit
                // read leaves the tables untouched.
                if (!orbitsRead)
                {
                    res = false;
                    System.Windows.MessageBox.Show("Error reading the orbits of the notice. Aborting.", "Error writing data",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                pr.Status = "Creating mask entries";

                // Types are visited in the order EIRP_ES, EIRP_SS, PFD. That order decides which
                // copy fills a shared info record, because AddMaskInfo keeps only the first record
                // per mask id. The filter takes assigned group copies outside V10 and assigned
                // copies with a scenario id above 0 in V10, so base masks and unassigned copies
                // are never written.
                foreach (var maskType in new[] { MaskType.EIRP_ES, MaskType.EIRP_SS, MaskType.PFD })
                {
                    foreach (var mask in MaskData.Where(row => row.Type.Equals(maskType) && row.Assigned 
                        && (!isV10 && row._grp_id.HasValue || (isV10 && row._scen_id > 0))).ToList())
                    {
                        AddMaskInfo(mask, maskType, maskRecords);

                        AddMaskLnk(mask, maskType, maskRecords, isV10, orbIdSet);
                    }
                }

                pr.Status = "Removing old entries, if any";

                // The notice's old rows are removed from all three tables only after every record
                // has been built. A failed delete stops before anything new is written.
                foreach (var table in new[] { "mask_info", "mask_lnk1", "mask_lnk2" })
                {
                    res = DB.ExecuteNonQueryNoParamWrapper($"DELETE FROM {table} WHERE ntc_id={ntc_id}", file);
                    if (!res)
                    {
                        System.Windows.MessageBox.Show($"Error deleting entries from the table {table}. Aborting.", 
                            "Error writing data",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                }

                // For group links, rows of each group being written are also deleted whatever
                // their ntc_id, with one statement per distinct grp_id among the Lnk1 and Lnk2
                // records.
                if (!isV10)
                {
                    foreach (var grp in maskRecords.Where(r => r.Type == MaskRecordType.Lnk1).Select(r => r.grp_id).Distinct().ToList())
                    {
                        res = DB.ExecuteNonQueryNoParamWrapper($"DELETE FROM mask_lnk1 WHERE grp_id={grp}", file);
                        if (!res)
                        {
                            System.Windows.MessageBox.Show("Error deleting entries from the table mask_lnk1. Aborting.", "Error writing data",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            return;
                        }
                    }

                    foreach (var grp in maskRecords.Where(r => r.Type == MaskRecordType.Lnk2).Select(r => r.grp_id).Distinct().ToList())
                    {
                        res = DB.ExecuteNonQueryNoParamWrapper($"DELETE FROM mask_lnk2 WHERE grp_id={grp}", file);

                        if (!res)
                        {
                            System.Windows.MessageBox.Show("Error deleting entries from the table mask_lnk2. Aborting.", "Error writing data",
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                            return;
                        }
                    }
                }
                pr.Status = "Saving mask tables";

                // The write result becomes the method's result.
                res = DB.ExecuteWriteMasks(maskRecords, file);
            });

            try
            {
                await save;
            }
            catch (Exception ex)
            {
                // A failure of the save itself is reported as one, and the window is still closed.
                res = false;
                System.Windows.MessageBox.Show("Error saving mask data: " + ex.Message, "Error writing data",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            // Closing the window ends ShowDialog in SaveMaskData, on success and on failure alike.
            pr.Close();

            return res;
        }

        /// <summary>
        /// Appends the link records for one copy. With all_orbits it adds a single record with
        /// orb_id -1 and no sat_orb_id. Otherwise it adds one record per complete orbit and one per
        /// selected satellite, skipping orbits missing from orbIdSet when that set is given.
        /// </summary>
        private static void AddMaskLnk(
            MaskItemDetailed mask_lnk,
            MaskType type,
            List<DbaxMaskRecord> recs,
            bool isV10 = false,
            HashSet<int> orbIdSet = null)
        {
            short seq_no = 1;

            var isEsLink = type == MaskType.EIRP_ES;

            // Outside V10 the cast needs a group id, which the caller's filter provides; V10
            // records carry grp_id 0 and are told apart by scen_id.
            var grp_id = isV10? 0 : (int) mask_lnk._grp_id;
            
            var scen_id = mask_lnk._scen_id;

            var table = (isV10 ? (isEsLink ? MaskRecordType.Lnk2Scen : MaskRecordType.Lnk1Scen) : (isEsLink ? MaskRecordType.Lnk2 : MaskRecordType.Lnk1));

            // Sequence numbers continue per table and per group, or per scenario in V10. If group
            // 12 already has Lnk1 records numbered 1 to 3, this copy's records start at 4.
            var lastMaskLink = recs.Where(
                r => r.Type == table && (isV10 ? r.scen_id == scen_id : r.grp_id == grp_id))
                .OrderByDescending(r => r.seq_no).FirstOrDefault();

            if (lastMaskLink != null)
            {
                seq_no = (short)(lastMaskLink.seq_no + 1);
            }

            var mask_orbit = mask_lnk._mask_orbit;

            // Each tuple holds an orb_id and an optional sat_orb_id, where null stands for the
            // whole orbit.
            var satOrbIdList = new List<Tuple<int, int?>>();

            if (mask_orbit.all_orbits)
            {
                satOrbIdList.Add(new Tuple<int, int?>(-1, null));
            }
            else
            {
                // Example: orbit 3 complete and orbit 5 with satellites 1 and 2, starting at
                // seq_no 4, give (3, none, 4), (5, 1, 5) and (5, 2, 6). If orbIdSet removes every
                // orbit, the copy gets no link record, though its info record is still added.
                foreach (var orbId in mask_orbit.OrbitsSatsComplete)
                {
                    if (orbIdSet == null || orbIdSet.Contains(orbId))
                    {
                        satOrbIdList.Add(new Tuple<int, int?>(orbId, null));
                    }
                }
                    
                

                foreach (var selOrbits in mask_orbit.OrbitsSatsSelected)
                {
                    if (orbIdSet == null || orbIdSet.Contains(selOrbits.Key))
                    {
                        foreach (var satOrbId in selOrbits.Value)
                        {
                            satOrbIdList.Add(new Tuple<int, int?>(selOrbits.Key, satOrbId));
                        }
                    }
                }
            }

            foreach (var satOrbIdTuple in satOrbIdList)
            {
                var rec = new DbaxMaskRecord
                {
                    Type = table,
                    grp_id = grp_id,
                    scen_id = scen_id,
                    seq_no = seq_no,
                    ntc_id = mask_lnk._NoticeID,
                    orb_id = (short) satOrbIdTuple.Item1,
                    sat_orb_id = (short?) satOrbIdTuple.Item2,
                    mask_id = mask_lnk.MaskID,
                };

                // Only EIRP_ES links carry an earth station: V10 writes it to e_as_id and the
                // group layout to seq_e_as, with -1 when the copy has none.
                if (isEsLink)
                {
                    if (isV10)
                    {
                        rec.e_as_id = mask_lnk.AssociatedEarthStation ?? -1;
                    }
                    else
                    {
                        if (!mask_lnk.AssociatedEarthStation.HasValue)
                        {
                            rec.seq_e_as = -1;
                        }
                        else
                        {
                            rec.seq_e_as = (short)mask_lnk.AssociatedEarthStation.Value;
                        }
                    }
                }

                recs.Add(rec);
                seq_no++;
            }
        }

        /// <summary>
        /// Adds at most one info record per MaskID across all types, so the many group or scenario
        /// copies of a mask share one row. Frequencies are divided by 1000 before RoundDown with 3
        /// digits, so 10700 becomes 10.7 before rounding. f_mask comes from MaskTypeFlag and
        /// f_mask_type from MaskDataType, looked up by the trimmed DataType.
        /// </summary>
        private static void AddMaskInfo(
            MaskItemDetailed mask_lnk,
            MaskType type,
            List<DbaxMaskRecord> recs)
        {
            if (recs.Any(row => row.Type == MaskRecordType.Info && row.mask_id == mask_lnk.MaskID))
            {
                return;
            }

            var freq_min = (mask_lnk.LowFrequency/1000.0).RoundDown(3);

            var freq_max = (mask_lnk.HighFrequency/1000.0).RoundDown(3);

            var rec = new DbaxMaskRecord
            {
                Type = MaskRecordType.Info,
                ntc_id = mask_lnk._NoticeID,
                mask_id = mask_lnk.MaskID,
                freq_min = freq_min,
                freq_max = freq_max,
                f_mask = MaskTypeFlag[type],
                f_mask_type = MaskDataType[mask_lnk.DataType.Trim()]
            };
            
            recs.Add(rec);
        }
    }
}
