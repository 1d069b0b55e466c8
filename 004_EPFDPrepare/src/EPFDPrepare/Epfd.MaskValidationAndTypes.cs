/*
 * Validates the mask tables of one filing and holds the shared lookup tables, status enum and
 * record classes used across the EPFD preparation code. ValidateMask reads the orbits, groups and
 * the mask_info, mask_lnk1 and mask_lnk2 tables from the working database. It checks each
 * mask_info row, then walks both link tables, tying each record to a group and a mask and striking
 * covered orbits off the applicable frequency limits. Limits left with uncovered orbits become
 * warnings or errors. When checkMaskDb is set, it also merges results from ReadMaskData on
 * MaskFileSelected and reports several masks of one type on the same frequency range. The
 * dictionaries translate between direction words, MaskType values, display names and the P/S/E
 * flags stored in f_mask.
 */
using ExtensionMethods;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinForms = System.Windows.Forms;

namespace EPFDPrepare
{
    public static partial class Epfd
    {
        /// <summary>
        /// Returns every collected message together with one overall status. A database read
        /// failure shows a message box and returns DBFailure at once, and an empty mask_info
        /// returns MaskNoMaskInfo; in both cases no other check runs.
        /// </summary>
        public static async Task<(ObservableCollection<ValErrorItem>, ValErrors)> ValidateMask(string file, int ntc_id, bool checkMaskDb)
        {
            var errors = new ObservableCollection<ValErrorItem>();
            ValErrors res = ValErrors.MaskOk;
            // The out flag result is reused by several queries, so each query's flag is tested
            // straight after it, before the next query overwrites it.
            IEnumerable<DataRow> rows = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out bool result, ntc_id);
            if (!result)
            {
                MessageBox.Show("Error reading Orbit table. Problem with the working database.", "Error");
                return (errors, ValErrors.DBFailure);
            }
            IEnumerable<DataRow> LocalGroups = DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, file, out result, ntc_id);
            if (!result)
            {
                MessageBox.Show("Error reading groups table. Problem with the working database.", "Error");
                return (errors, ValErrors.DBFailure);
            }

            // Every non-null orb_id in the filing; this is the full set of orbits each applicable
            // limit must be covered for.
            List<int> orbits = new List<int>();
            foreach (DataRow row in rows)
            {
                if (!row.IsNull("orb_id"))
                    orbits.Add(row.Field<short>("orb_id"));
            }

            List<LimitTuple> ApplicableLimits = CreateApplicableFrequencyBandsMasks(file, ntc_id);

            // Each limit gets its own copy of the orbit list, so removing an orbit from one limit
            // leaves the others unchanged.
            foreach (LimitTuple item in ApplicableLimits)
            {
                item.orb_ids = new List<int>(orbits);
            }

            bool fatal = false;
            IEnumerable<DataRow> mask_info = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool infoOk, "mask_info", ntc_id);
            IEnumerable<DataRow> mask_lnk1 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool lnk1Ok, "mask_lnk1", ntc_id);
            IEnumerable<DataRow> mask_lnk2 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out result, "mask_lnk2", ntc_id);
            // The three mask queries use separate flags and are tested together, so a failure in
            // any one of them aborts with DBFailure.
            if (!infoOk || !lnk1Ok || !result)
            {
                MessageBox.Show("Error reading one of the masks tables. Problem with the working database.", "Error");
                return (errors, ValErrors.DBFailure);
            }
            if (mask_info == null || mask_info.Count() == 0)
            {
                return (errors, ValErrors.MaskNoMaskInfo);
            }

                // Mask_info table
                foreach (DataRow mask_info_row in mask_info)
                {
                    // Problems here set fatal but the loop goes on, so every bad row is reported
                    // in one pass.
                    if (mask_info_row.IsNull("freq_min") || mask_info_row.IsNull("freq_max"))
                    {
                        errors.Add(new ValErrorItem("Error", string.Format("Mask_info table has missing values in some of the fields (Mask_id={0}).", mask_info_row.Field<int>("mask_id"))));
                        fatal = true;
                    }
                    // The null test comes first and short-circuits, so Field<string> is read only
                    // when f_mask has a value; any value other than exactly P, S or E is rejected.
                    if (mask_info_row.IsNull("f_mask") || !mask_info_row.Field<string>("f_mask").Equals("P") && !mask_info_row.Field<string>("f_mask").Equals("S") && !mask_info_row.Field<string>("f_mask").Equals("E"))
                    {
                        errors.Add(new ValErrorItem("Error", string.Format("Mask_info table has no mask type defined or wrong mask type for Mask_id={0}", mask_info_row.Field<int>("mask_id"))));
                        fatal = true;
                    }
                    // Each bound is multiplied by 1000 before the overlap test below compares it
                    // with the group frequencies, e.g. 10.7 becomes 10700.
                    if (!mask_info_row.IsNull("freq_min"))
                        mask_info_row["freq_min"] = mask_info_row.Field<double>("freq_min") * 1000;
                    if (!mask_info_row.IsNull("freq_max"))
                        mask_info_row["freq_max"] = mask_info_row.Field<double>("freq_max") * 1000;
                }

                // mask_link
                foreach (string tableName in new[] { "mask_lnk1", "mask_lnk2" })
                {
                    // Both link tables go through the same checks; tableName only changes which
                    // rows are read and the wording of the messages.
                    IEnumerable<DataRow> mnk;
                    if (tableName.Equals("mask_lnk1"))
                        mnk = mask_lnk1;
                    else
                        mnk = mask_lnk2;

                    foreach (DataRow row in mnk)
                    {
                        int grp_id;
                        // Checks run in order: grp_id present, group found, group range present,
                        // mask_id present, mask found. Each failure is fatal and skips the rest of
                        // that record.
                        if (row.IsNull("grp_id"))
                        {
                            errors.Add(new ValErrorItem("Error", tableName + " table has missing grp_id."));
                            fatal = true;
                            continue;
                        } else
                            grp_id = row.Field<int>("grp_id");
                        // LocalGroups is searched linearly for every link record; a missing group
                        // is reported per record, so duplicates can repeat the message.
                        DataRow lgrp = (from r in LocalGroups where !r.IsNull("grp_id") && r.Field<int>("grp_id").Equals(grp_id) select r).FirstOrDefault();
                        if (lgrp == null)
                        {
                            errors.Add(new ValErrorItem("Error", $"{tableName} table contains record(s) with grp_id={grp_id} for which no record is present in grp table."));
                            fatal = true;
                            continue;
                        }
                        if (lgrp.IsNull("freq_min") || lgrp.IsNull("freq_max"))
                        {
                            errors.Add(new ValErrorItem("Error", $"grp table has missing frequency range for grp_id={grp_id}."));
                            fatal = true;
                            continue;
                        }
                        double grp_min = lgrp.Field<double>("freq_min");
                        double grp_max = lgrp.Field<double>("freq_max");
                        if (row.IsNull("mask_id"))
                        {
                            errors.Add(new ValErrorItem("Error", tableName + " table has missing mask_id."));
                            fatal = true;
                            continue;
                        }
                        // mask_id is parsed from its string form instead of Field<int>, so any
                        // column type whose text is an integer is accepted here and in the lookup
                        // below.
                        int mask_id = Convert.ToInt32(row["mask_id"].ToString());
                        DataRow minfo = (from r in mask_info where !r.IsNull("mask_id") && Convert.ToInt32(r["mask_id"].ToString()).Equals(mask_id) select r).FirstOrDefault();
                        if (minfo == null)
                        {
                            errors.Add(new ValErrorItem("Error", $"{tableName} table contains record(s) with Mask_id={mask_id} for which no record is present in mask_info."));
                            fatal = true;
                            continue;
                        }
                        // A mask with missing bounds or type was already reported in the mask_info
                        // loop, so the link record is skipped without a second message.
                        if (minfo.IsNull("freq_min") || minfo.IsNull("freq_max") || minfo.IsNull("f_mask"))
                        {
                            continue;
                        }

                        // A flag other than P, S or E was already reported above and falls through
                        // here with no coverage effect.
                        if (minfo.Field<string>("f_mask").Equals("P") || minfo.Field<string>("f_mask").Equals("S") || minfo.Field<string>("f_mask").Equals("E"))
                        {
                            double lim_freq_min = minfo.Field<double>("freq_min");
                            double lim_freq_max = minfo.Field<double>("freq_max");
                            // Ranges must overlap with strict inequalities, so ranges that only
                            // touch fail. Example: group 10700–11700 against mask 11700–12200
                            // gives 11700 > 11700 false, so the link is reported.
                            if (!(grp_min < lim_freq_max && grp_max > lim_freq_min))
                            {
                                errors.Add(new ValErrorItem("Error", $"{tableName} table contains record(s) with for grp_id={grp_id} referencing to mask_id={mask_id} having non-overlapping applicable frequency range in mask_info table."));
                                fatal = true;
                            }

                            // Turns the mask flag into the direction word used by
                            // LimitTuple.direction: P gives down, S gives is, E gives up, matching
                            // the MaskTypeAlias keys.
                            string direction = "down";
                            if (minfo.Field<string>("f_mask").Equals("S"))
                                direction = "is";
                            if (minfo.Field<string>("f_mask").Equals("E"))
                                direction = "up";
                            
                            // -1 marks a link record without orb_id, which is read as covering
                            // every orbit.
                            int orb_id = -1;
                            if (!row.IsNull("orb_id"))
                                orb_id = row.Field<short>("orb_id");
                            // Only limits of the same direction whose range strictly overlaps the
                            // group's range are affected by this link record.
                            foreach (LimitTuple lrow in ApplicableLimits.Where(lim => lim.direction.Equals(direction) && lim.lim_freq_min < grp_max && lim.lim_freq_max > grp_min))
                            {
                                if (orb_id == -1)
                                {
                                    lrow.orb_ids = null;
                                    continue;
                                }
                                // An orbit that is not in the filing is fatal and leaves the
                                // limit's list unchanged.
                                if (!orbits.Contains(orb_id))
                                {
                                    errors.Add(new ValErrorItem("Error", $"{tableName} table contains record(s) with orb_id={orb_id} which are not present in the filing."));
                                    fatal = true;
                                    continue;
                                }
                                // Removing an orbit already removed by an earlier link record does
                                // nothing, so duplicate links are harmless.
                                if (lrow.orb_ids != null && lrow.orb_ids.Contains(orb_id))
                                    lrow.orb_ids.Remove(orb_id);
                            }
                        }
                    }
                }

                // Null lists are removed first so the Count call in the next RemoveAll never meets
                // null; after both calls only limits with uncovered orbits remain.
                ApplicableLimits.RemoveAll(row => row.orb_ids == null);
                ApplicableLimits.RemoveAll(row => row.orb_ids.Count() == 0);
                foreach (LimitTuple row in ApplicableLimits)
                {
                    // Some orbits covered gives a warning naming the rest; none covered gives an
                    // error. Example: orbits 1, 2, 3 with only orbit 1 linked leaves {2, 3}, and 2
                    // < 3 gives a warning listing 2, 3.
                    if (row.orb_ids.Count() < orbits.Count())
                        errors.Add(new ValErrorItem("Warning", $"Direction: {row.direction}, Limit: {row.rr_reference}, Low freq: {row.lim_freq_min}, High Freq: {row.lim_freq_max} is not covered by mask_lnk tables for all the orbits (orbits: {string.Join(", ", row.orb_ids)} are not covered) in the filing"));
                    else
                        errors.Add(new ValErrorItem("Error", $"Direction: {row.direction}, Limit: {row.rr_reference}, Low freq: {row.lim_freq_min}, High Freq: {row.lim_freq_max} is not covered by mask_lnk tables"));
                }

            if (fatal)
                res = ValErrors.MaskFatalerror;

            // Without checkMaskDb the status only reflects fatal problems; error and warning items
            // from the coverage step stay in the list while res stays MaskOk.
            if (checkMaskDb)
            { 
                // The awaited task has completed, so reading Result does not block. ReadMaskTables
                // for the filing runs only when no returned item is Fatal.
                var tsk = ReadMaskData(MaskFileSelected, ntc_id, true);
                await tsk;
                var tres = tsk.Result;
                bool lcheck = tres.Count == 0;
                if (!tres.Any(r => r.Severity.Equals("Fatal")))
                    ReadMaskTables(file, ntc_id, false);
                if (!lcheck)
                {
                    foreach (var item in tres)
                    {
                        errors.Add(item);
                    }
                    if (tres.Any(r => r.Severity.Equals("Fatal")))
                        res = ValErrors.MaskFatalerror;
                }
                // Any collected item, warnings included, makes the status MaskError unless it is
                // already fatal, so MaskWarning below is reached only when the multiple-mask
                // warnings are the only items.
                if (res != ValErrors.MaskFatalerror && errors.Any())
                    res = ValErrors.MaskError;
                // problems is grouped by mask type, then by frequency range, each holding the set
                // of clashing mask ids; every range gives one warning.
                if (ValidateMultipleMasks(ntc_id, out Dictionary<MaskType, Dictionary<Freq, HashSet<int>>> problems))
                {
                    foreach (KeyValuePair<MaskType, Dictionary<Freq, HashSet<int>>> kvp in problems)
                    {
                        foreach (KeyValuePair<Freq, HashSet<int>> vp in kvp.Value)
                        {
                            errors.Add(new ValErrorItem("Warning", $"Several masks with mask IDs {string.Join(", ", vp.Value)} of the same type {MaskTypeName[kvp.Key]} are assigned to the same frequency range {vp.Key.min} - {vp.Key.max}. It is allowed to assign several masks for the same frequency range only if they have different reference bandwidths (40 or 1000 kHz) or when they are assigned to different orbits or satellites."));
                        }
                    }
                }
                if (res == ValErrors.MaskOk)
                {
                    if (errors.Any(r => r.Severity.Equals("Warning")))
                        res = ValErrors.MaskWarning;
                }
            }
            return (errors, res);
        }
        
        // Tables that live at scenario level.
        public static List<string> V10Tables_Scenario_Level = new List<string> {
            "epfd_param", "epfd_freq", "sat_oper",
            "mask_info", "mask_lnk1", "mask_lnk2", "mask_lnk3",
        };
        // Column lists to select from each table.
        public static Dictionary<string, string> V9ToV10Fields = new Dictionary<string, string> {
            { "non_geo", "ntc_id, sat_name, ref_body, nbr_sat_nh, nbr_sat_sh, nbr_plane, nbr_sat_td, density, avg_dist, f_x_zone, x_zone, f_sdm, f_constell, multi_config_type, nbr_config, examset_type" },
            { "e_stn", "ntc_id, stn_name, long_deg, long_ew, long_min, long_sec, lat_deg, lat_ns, lat_min, lat_sec, sat_name, long_nom, attch_hor, elev_min, elev_max, azm_fr, azm_to, ant_alt, long_dec, lat_dec" },
        };

        /// <summary>
        /// Static and mutable, so these selections persist for the life of the process unless
        /// something clears them.
        /// </summary>
        public static List<int> GroupsToImport = new List<int>();
        public static List<int> OrbitsToImport = new List<int>();
        public static Dictionary<int, List<int>> EsToImport = new Dictionary<int, List<int>>(); // grp_id, es_ids
        public static List<LimitTuple> GlobalApplicableLimits = new List<LimitTuple>();

        /// <summary>
        /// Invariant culture, so numbers format and parse the same whatever the user's locale.
        /// </summary>
        private static readonly CultureInfo ci = CultureInfo.InvariantCulture;

        /// <summary>
        /// Display names for each mask type, used in the multiple-mask warning text.
        /// </summary>
        public static Dictionary<MaskType, string> MaskTypeName = new Dictionary<MaskType, string>
        {
            { MaskType.PFD, "Space station PFD" },
            { MaskType.EIRP_SS, "Space station EIRP" },
            { MaskType.EIRP_ES, "Earth station EIRP" },
            { MaskType.NULL, "NULL" },
        };

        /// <summary>
        /// Maps the direction words used in LimitTuple.direction to MaskType; an empty direction
        /// maps to NULL.
        /// </summary>
        public static Dictionary<string, MaskType> MaskTypeAlias = new Dictionary<string, MaskType>
        {
            { "down", MaskType.PFD },
            { "is", MaskType.EIRP_SS },
            { "up", MaskType.EIRP_ES },
            { string.Empty, MaskType.NULL },
        };

        /// <summary>
        /// Inverse of the f_mask flag mapping that ValidateMask applies; NULL maps to "NA", which
        /// that method rejects as a mask type.
        /// </summary>
        public static Dictionary<MaskType, string> MaskTypeFlag = new Dictionary<MaskType, string>
        {
            { MaskType.PFD, "P" },
            { MaskType.EIRP_SS, "S" },
            { MaskType.EIRP_ES, "E" },
            { MaskType.NULL, "NA" },
        };

        /// <summary>
        /// One-letter codes keyed by the name of each mask data format.
        /// </summary>
        public static Dictionary<string, string> MaskDataType = new Dictionary<string, string>
        {
            { "alpha_deltaLongitude", "A" },
            { "X_deltaLongitude", "X" },
            { "azimuth_elevation", "Z" },
            { "off-axis", "O" },
        };

        /// <summary>
        /// Tables selected once per notice, keyed by ntc_id.
        /// </summary>
        public static List<string> EPFDTables_Notice_Level = new List<string> {
            "com_el", "notice", "non_geo", "e_stn",
        };
        /// <summary>
        /// Tables selected per frequency group.
        /// </summary>
        public static List<string> EPFDTables_Group_Level = new List<string> {
            "freq", "grp", "srv_cls",
        };
        /// <summary>
        /// Tables selected per orbit.
        /// </summary>
        public static List<string> EPFDTables_Orbit_Level = new List<string> {
            "orbit", "phase",
        };

        /// <summary>
        /// Column list to select from each table; "*" selects every column.
        /// </summary>
        public static Dictionary<string, string> SelectDBFieldsv10 = new Dictionary<string, string> {
            { "com_el", "ntc_id, sat_name, ntc_type, prov, act_code, adm, ntwk_org, tgt_ntc_id, d_rcv, ntf_rsn, st_cur" },
            { "notice", "ntc_id, ntc_type, prov, act_code, adm, ntwk_org, tgt_ntc_id, d_rcv, ntf_rsn, st_cur" },
            { "sat_oper", "ntc_id, lat_fr, lat_to, nbr_op_sat" },
            { "geo", "*" },
            { "e_stn", "*" },
            { "e_ant", "*" },
            { "non_geo", "*" },
            { "freq", "*" },
            { "grp", "grp_id, ntc_id, emi_rcp, beam_name, act_code, adm_resp, bdwdth, d_inuse, noise_t, op_agcy, polar_type, polar_ang, prd_valid, remark, tgt_grp_id, pwr_max, bdwdth_aggr, area_no, observ_cls, st_cur, d_prot_eff, fdg_reg, fdg_plan, fdg_tex, fdg_observ, comment, elev_min, prov, freq_min, freq_max, f_no_intfr, d_rcv, d_rcv_start, d_reg_limit, f_biu, f_fdg_reqd" },
            { "srv_cls", "*" },
            { "e_as_stn", "*" },
        };

        /// <summary>
        /// Column lists for the orbit-level tables, each keyed by ntc_id and orb_id.
        /// </summary>
        public static Dictionary<string, string> SelectoDBOrbitsFieldsv10 = new Dictionary<string, string> {
            { "orbit", "ntc_id, orb_id, nbr_sat_pl, right_asc, inclin_ang, prd_ddd, prd_hh, prd_mm, perig_arg, f_stn_keep, rpt_prd_dd, rpt_prd_hh, rpt_prd_mm, rpt_prd_ss, f_precess, precession, long_asc, keep_rnge" },
            { "phase", "ntc_id, orb_id, orb_sat_id, phase_ang" },
        };

        /// <summary>
        /// Status values grouped by prefix for each validation area; ValidateMask returns only
        /// DBFailure or one of the Mask values.
        /// </summary>
        public enum ValErrors
        {
            DBFailure,
            Non_Geo_Not_exist,
            GroupsOk,
            GroupsMinElevationMissing,
            MethodOk,
            MethodInvalid,
            MethodNoExclusionAngle,
            PopulationOk,
            PopulationNoUplink,
            PopulationNoAvgDist,
            PopulationNoNbrSatTD,
            PopulationNoDensity,
            PopulationUnrealistic,
            PopulationDensityHigh,
            OperOk,
            OperNoRecords,
            OperWhiteRanges,
            OperWrongOrder,
            OperOverlap,
            OperMissingSat,
            OrbitOk,
            OrbitErrors,
            OrbitNoOrbitRecords,
            OrbitNoPhaseRecords,
            MaskOk,
            MaskFatalerror,
            MaskError,
            MaskNoMaskInfo,
            MaskNoMaskForDown,
            MaskNoMaskForUp,
            MaskNoMaskForIs,
            MaskWarning
        }

        /// <summary>
        /// The underlying values follow declaration order, so EIRP_ES comes before EIRP_SS.
        /// </summary>
        public enum MaskType
        {
            PFD,
            EIRP_ES,
            EIRP_SS,
            NULL
        }

        private class MaskInfoLite
        {
            public string FMask;
            public string FMaskType;
            public double FreqMinMHz;
            public double FreqMaxMHz;
        }

        /// <summary>
        /// Ok is false as soon as any item is an Error or Fatal; Summary returns okText when there
        /// are no items, otherwise every message joined by two spaces.
        /// </summary>
        public class ScenarioCheck
        {
            public List<ValErrorItem> Items { get; } = new List<ValErrorItem>();
            public bool Ok => !Items.Any(i => i.Severity == "Error" || i.Severity == "Fatal");
            public bool HasWarning => Items.Any(i => i.Severity == "Warning");
            public string Summary(string okText) => Items.Count == 0 ? okText : string.Join("  ", Items.Select(i => i.Message));
            public void Err(string m) => Items.Add(new ValErrorItem("Error", m));
            public void Warn(string m) => Items.Add(new ValErrorItem("Warning", m));
        }

        /// <summary>
        /// Covered becomes true once at least one scenario id has been added to CoveredBy.
        /// </summary>
        public class LimitCoverage
        {
            public string Direction;
            public double Min;
            public double Max;
            public string RrReference;
            public bool IsExtraBand;
            public short ScenarioId;
            public List<short> CoveredBy = new List<short>();
            public bool Covered => CoveredBy.Count > 0;
        }

        /// <summary>
        /// In ValidateMask, orb_ids holds the filing orbits not yet covered by a mask link, and
        /// null means covered for all orbits.
        /// </summary>
        public class LimitTuple
        {
            public int grp_id;
            public short scen_id;
            public DateTime date;
            public double lim_freq_min;
            public double lim_freq_max;
            public double grp_min;
            public double grp_max;
            public int rf_band_wdth;
            public string direction;
            public string rr_reference;
            public List<int> orb_ids;
        }

        public class ScenarioBand
        {
            public short ScenId;
            public string ScenName;
            public string Direction;
            public MaskType Type;
            public double FreqMin;
            public double FreqMax;
        }
    }

    public class V10ValidationGroup
    {
        public List<ValErrorItem> Items { get; set; } = new List<ValErrorItem>();
    }

    public class MaskLink
    {
        public int ScenarioId { get; set; }
        public int MaskId { get; set; }
        public List<int> OrbitId { get; set; }
        public Dictionary<int, List<int>> OrbitSatId { get; set; }
        public Epfd.MaskType MaskType { get; set; }
    }

    /// <summary>
    /// MaskType and FMaskType are kept side by side, so both should be set from the same source.
    /// </summary>
    public class MaskInfoRecord
    {
        public int MaskId { get; set; }
        public double FreqMin { get; set; }
        public double FreqMax { get; set; }
        public Epfd.MaskType MaskType { get; set; }
        public string FMaskType { get; set; }
        public string FMaskFormat { get; set; }
    }
}
