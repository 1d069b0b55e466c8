/*
 * Validates the EPFD data of one notice, read from a file: frequency overlaps between scenarios,
 * how scenarios cover the applicable limit bands, the mask links of each scenario, and the orbital
 * planes. Scenarios come from LoadScenarios, and mask links come through
 * DB.QueryFile_IENumerableWrapper over the downlink and uplink link tables. Findings go into
 * ScenarioCheck or LimitCoverage results, or into the Items of a V10ValidationGroup. Frequency
 * gaps are worked out with FreqRanges: the needed ranges are added, then the covered ones are
 * removed. The shared limits_full table is read by several checks, and when it is null they treat
 * every scenario range as limited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ExtensionMethods;

namespace EPFDPrepare
{
    public static partial class Epfd
    {
        /// <summary>
        /// Scenario-vs-scenario frequency consistency checks:
        ///  1. Same-direction, overlapping frequency ranges in two different scenarios is an error unless
        ///     the scenarios' orbit sets are mutually exclusive.
        ///  2. Scenarios that overlap but are not mutually exclusive both get flagged.
        /// Returns per-scenario check results.
        /// </summary>
        public static Dictionary<short, ScenarioCheck> ValidateScenarioFreqOverlap(string file, int ntcId)
        {
            // ToDictionary throws if two scenarios share a ScenarioId, so each id gets exactly one
            // ScenarioCheck.
            var scenarios = LoadScenarios(file, ntcId);
            var byId = scenarios.ToDictionary(s => s.ScenarioId, s => new ScenarioCheck());

            // gather orbit sets per scenario (union of downlink + uplink mask links)
            var orbSets = new Dictionary<short, HashSet<int>>();
            // Holds scenarios whose orbit set is unknown: a link with a null or -1 orb_id (all
            // orbits), or no links at all. Such a scenario can never count as mutually exclusive
            // with another.
            var orbMissing = new HashSet<short>();
            foreach (var s in scenarios)
            {
                var hs = new HashSet<int>();
                bool missing = false;
                // Down and up links go into one set, so link direction plays no part in orbit
                // exclusivity.
                foreach (var maskLnktable in new Func<object[], string>[] { DB.GetScenarioAssignedMasksDown, DB.GetScenarioAssignedMasksUp })
                {
                    bool isReadable;
                    var rowsEnum = DB.QueryFile_IENumerableWrapper(maskLnktable, file, out isReadable, ntcId, s.ScenarioId);
                    // A null query result is treated as a scenario with no links.
                    var rows = (rowsEnum == null) ? new List<DataRow>() : rowsEnum.ToList();
                    foreach (var r in rows)
                    {
                        // A null orb_id is handled the same as an explicit -1.
                        int orb = r.IsNull("orb_id") ? -1 : r.GetIntField("orb_id");
                        if (orb == -1) { missing = true; } else { hs.Add(orb); }
                    }
                }
                orbSets[s.ScenarioId] = hs;
                // An empty set is also unknown, so a scenario with no links blocks exclusivity for
                // every pair it is in.
                if (missing || hs.Count == 0) { orbMissing.Add(s.ScenarioId); }
            }

            // Each unordered pair is visited once and no scenario meets itself; 4 scenarios give 6
            // pairs.
            for (int i = 0; i < scenarios.Count; i++)
            {
                for (int j = i + 1; j < scenarios.Count; j++)
                {
                    var a = scenarios[i];
                    var b = scenarios[j];
                    foreach (var direction in new[] { "down", "up" })
                    {
                        bool isUplink = (direction == "up");
                        var aRanges = isUplink ? a.UpFreqRanges : a.DownFreqRanges;
                        var bRanges = isUplink ? b.UpFreqRanges : b.DownFreqRanges;
                        // Strict comparisons mean ranges that only share an edge do not overlap:
                        // 10-12 and 12-14 gives 12 > 12 false.
                        bool overlap = aRanges.Any(x => bRanges.Any(y => x.FreqMin < y.FreqMax && x.FreqMax > y.FreqMin));
                        if (!overlap) continue;

                        // Exclusive only when both orbit sets are known and disjoint: {1,2} and
                        // {3} pass, {1,2} and {2,5} do not.
                        bool mutuallyExclusive = !(orbMissing.Contains(a.ScenarioId) || orbMissing.Contains(b.ScenarioId))
                                                 && !orbSets[a.ScenarioId].Overlaps(orbSets[b.ScenarioId]);
                        if (mutuallyExclusive) continue;

                        string dirName = isUplink ? "uplink" : "downlink";
                        // Both scenarios get the error. A pair that clashes in both directions
                        // adds two errors to each scenario, and every clashing pair adds its own.
                        byId[a.ScenarioId].Err($"Scenario {a.ScenarioId} overlaps scenario {b.ScenarioId} on a {dirName} frequency band. Only one operating-parameter set may apply to a band/direction unless the scenarios target mutually exclusive orbital configurations.");
                        byId[b.ScenarioId].Err($"Scenario {b.ScenarioId} overlaps scenario {a.ScenarioId} on a {dirName} frequency band. Only one operating-parameter set may apply to a band/direction unless the scenarios target mutually exclusive orbital configurations.");
                    }
                }
            }

            return byId;
        }

        /// <summary>
        /// Scenario-to-limit-mask coverage on the full applicable limit list. Each limit row is one
        /// (direction, grp_min, grp_max) group of the applicable limits, with every scenario of the same
        /// direction whose frequency ranges touch it listed in CoveredBy. Scenario frequency space outside
        /// every limit band is added as an extra-band row (IsExtraBand, RrReference "-").
        /// </summary>
        public static List<LimitCoverage> ValidateScenarioLimitCoverageFull(string file, int ntcId)
        {
            var result = new List<LimitCoverage>();

            // Runs before GlobalApplicableLimits is read below.
            CreateApplicableGroupMasks(file, ntcId);
            var tuples = GlobalApplicableLimits;
            // With no applicable limits the result is empty, and no extra-band rows are produced
            // even when scenarios exist.
            if (tuples == null || tuples.Count == 0) return result;

            var scenarios = LoadScenarios(file, ntcId);

            // 1 row per (direction, grp_min, grp_max) group of the applicable limits
            var bands = tuples
                .GroupBy(l => new { l.direction, l.grp_min, l.grp_max })
                .Select(g => new
                {
                    dir = g.Key.direction,
                    min = g.Key.grp_min,
                    max = g.Key.grp_max,
                    rr  = string.Join(", ", g.Select(x => x.rr_reference).Where(r => !string.IsNullOrWhiteSpace(r)).Distinct())
                })
                .ToList();

            // Limits sharing a direction and grp_min/grp_max form one band, and their non-blank
            // distinct rr_reference values are joined with commas.
            foreach (var b in bands)
            {
                // Any direction other than "up" is compared against the downlink ranges.
                bool isUp = (b.dir == "up");
                var row = new LimitCoverage { Direction = b.dir, Min = b.min, Max = b.max, RrReference = b.rr };
                foreach (var s in scenarios)
                {
                    var ranges = isUp ? s.UpFreqRanges : s.DownFreqRanges;
                    // Same strict overlap test as above, so a scenario that only touches the band
                    // edge is not listed.
                    if (ranges.Any(f => f.FreqMin < b.max && f.FreqMax > b.min))
                        row.CoveredBy.Add(s.ScenarioId);
                }
                result.Add(row);
            }

            // Second pass: scenario frequency space not accounted for by any limit band.
            var limitBandsUp = new FreqRanges();
            // Limit bands are kept per direction so each scenario direction is reduced only by
            // bands of that direction.
            var limitBandsDown = new FreqRanges();
            foreach (var b in bands)
                (b.dir == "up" ? limitBandsUp : limitBandsDown).Add(b.min, b.max, b.dir == "up" ? "R" : "E");

            // Each scenario adds its own uncovered slices, so two scenarios with the same
            // uncovered space give two rows with different ScenarioId.
            foreach (var s in scenarios)
            {
                AddExtraBands(result, s, s.UpFreqRanges,   limitBandsUp,   "up",   "R");
                AddExtraBands(result, s, s.DownFreqRanges, limitBandsDown, "down", "E");
            }

            // Limit rows first, then the extra-band rows, each in Direction/Min order.
            return result
                .OrderBy(r => r.IsExtraBand)
                .ThenBy(r => r.Direction)
                .ThenBy(r => r.Min)
                .ToList();
        }

        /// <summary>
        /// Portion of each of a scenario's frequency ranges (of the given direction) that is NOT covered by
        /// any of the given limit bands - added to `result` as one row per missing slice.
        /// </summary>
        private static void AddExtraBands(List<LimitCoverage> result, ScenarioEdit s,
            IEnumerable<FreqRangeEdit> ranges, FreqRanges limitBands, string dir, string emi)
        {
            // Starts from the scenario's ranges and removes every limit band. Per the summary, a
            // range 10-20 with one band 12-15 leaves the slices 10-12 and 15-20.
            var under = new FreqRanges();
            foreach (var f in ranges) under.Add(f.FreqMin, f.FreqMax, emi);
            foreach (var lb in limitBands.ranges) under.Remove(lb.min, lb.max);
            foreach (var u in under.ranges)
                result.Add(new LimitCoverage { Direction = dir, Min = u.min, Max = u.max, RrReference = "-",
                                               IsExtraBand = true, ScenarioId = s.ScenarioId });
        }

        /// <summary>
        /// Validates that the scenario's assigned PFD/EIRP masks exist in mask_info, reference valid orbits,
        /// and overlap the scenario's frequency ranges; warns when masks sit outside the applicable limit band.
        /// </summary>
        private static void ValidateScenarioMaskLinks(string file, int ntcId, ScenarioEdit s,
            Dictionary<int, MaskInfoLite> maskInfoById, int maskCount, HashSet<int> orbIds, V10ValidationGroup g)
        {
            bool isReadable;
            // The isReadable flag is not used, and a null result becomes an empty list.
            var downRows = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown, file, out isReadable, ntcId, s.ScenarioId)?.ToList() ?? new List<DataRow>();
            var upRows = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksUp, file, out isReadable, ntcId, s.ScenarioId)?.ToList() ?? new List<DataRow>();

            // With no links there is a single warning and nothing else is checked, including
            // coverage.
            if (downRows.Count + upRows.Count == 0)
            {
                g.Items.Add(new ValErrorItem("Warning", "No PFD / EIRP masks are linked to this scenario."));
                return;
            }
            // Only reached when links exist; an empty mask_info stops every further check.
            if (maskCount == 0)
            {
                g.Items.Add(new ValErrorItem("Error", "Masks are linked but the mask_info table is empty."));
                return;
            }

            var coveredDown = new FreqRanges();
            var coveredUp = new FreqRanges();
            // Runs once per link table, and the label names the table in messages. badOrbByMask is
            // rebuilt each time, so bad orbits are reported per table.
            foreach (var (rows, label) in new[] { (rows: downRows, label: "mask_lnk1"), (rows: upRows, label: "mask_lnk2") })
            {
                var badOrbByMask = new Dictionary<int, List<int>>();
                foreach (var row in rows)
                {
                    int maskId = row.GetIntField("mask_id");
                    // A mask missing from mask_info skips the orbit, overlap and coverage checks
                    // for that row.
                    if (!maskInfoById.TryGetValue(maskId, out var info))
                    {
                        g.Items.Add(new ValErrorItem("Error", $"{label}: mask_id {maskId} has no entry in mask_info."));
                        continue;
                    }
                    // Direction comes from the table the mask was linked through: mask_lnk2 is
                    // uplink, mask_lnk1 downlink.
                    bool isUp = rows == upRows;
                    // orb_id -1 means all orbits and is exempt from the filing check. A specific
                    // orbit not in orbIds is gathered per mask, so each mask is reported once.
                    int orb = row.IsNull("orb_id") ? -1 : row.GetIntField("orb_id");
                    if (orb != -1 && !orbIds.Contains(orb))
                    {
                        if (!badOrbByMask.TryGetValue(maskId, out var list)) { list = new List<int>(); badOrbByMask[maskId] = list; }
                        list.Add(orb);
                    }
                    else if (orb == -1 && !row.IsNull("sat_orb_id") && row.GetIntField("sat_orb_id") != -1)
                    {
                        g.Items.Add(new ValErrorItem("Warning", $"{label}: mask_id {maskId} has orb_id=-1 (all orbits) but a specific sat_orb_id is set."));
                    }

                    var scenarioRanges = isUp ? s.UpFreqRanges : s.DownFreqRanges;
                    bool overlaps = scenarioRanges.Any(r => info.FreqMinMHz < r.FreqMax && info.FreqMaxMHz > r.FreqMin);
                    // The overlap error is only raised when the scenario has ranges in this
                    // direction.
                    if (scenarioRanges.Count > 0 && !overlaps)
                        g.Items.Add(new ValErrorItem("Error", $"{label}: mask_id {maskId} ({info.FreqMinMHz}-{info.FreqMaxMHz} MHz) does not overlap any {(isUp ? "uplink" : "downlink")} frequency range of the scenario."));

                    // Empty or inverted mask bands add nothing to coverage, and
                    // CheckMaskBandWithinLimits ignores them too.
                    if (info.FreqMaxMHz > info.FreqMinMHz)
                        (isUp ? coveredUp : coveredDown).Add(info.FreqMinMHz, info.FreqMaxMHz, isUp ? "R" : "E");

                    CheckMaskBandWithinLimits(maskId, info, isUp, g);
                }
                foreach (var kv in badOrbByMask)
                {
                    // Duplicates are dropped, so links to 7, 8, 9, 12 and 7 again read "7-9, 12"
                    // with a count of 4.
                    var uniq = kv.Value.Distinct().ToList();
                    string text = CombineIntRanges(uniq);
                    g.Items.Add(new ValErrorItem("Error", $"{label}: mask_id {kv.Key} references orb_id(s) {text}, which are not in the filing ({uniq.Count} link(s))."));
                }
            }

            // The assigned masks must cover the EPFD-limited (applicable-limit) part of the scenario's
            // frequency ranges, per direction.
            if (s.DownFreqRanges.Count > 0)
            {
                if (downRows.Count == 0)
                    g.Items.Add(new ValErrorItem("Error", "The scenario has downlink frequency ranges but no PFD / EIRP-SS mask (mask_lnk1) is linked."));
                else
                {
                    // What is needed is the scenario range cut down to the limit rows, minus the
                    // mask bands. For example, scenario 10.7-12.75 with limits 10.7-11.7 and a
                    // mask at 10.7-11.2 leaves 11.2-11.7 uncovered.
                    var uncoveredDown = RequiredLimitApplicableRanges(s.DownFreqRanges, isUp: false);
                    foreach (var c in coveredDown.ranges) uncoveredDown.Remove(c.min, c.max);
                    if (uncoveredDown.ranges.Any())
                        g.Items.Add(new ValErrorItem("Error", $"Linked downlink masks do not cover the EPFD-limited scenario range(s) {uncoveredDown.AllRanges} MHz."));
                }
            }
            if (s.UpFreqRanges.Count > 0)
            {
                if (upRows.Count == 0)
                    g.Items.Add(new ValErrorItem("Error", "The scenario has uplink frequency ranges but no EIRP-ES mask (mask_lnk2) is linked."));
                else
                {
                    // Same subtraction for uplink, using only "up" limit rows.
                    var uncoveredUp = RequiredLimitApplicableRanges(s.UpFreqRanges, isUp: true);
                    foreach (var c in coveredUp.ranges) uncoveredUp.Remove(c.min, c.max);
                    if (uncoveredUp.ranges.Any())
                        g.Items.Add(new ValErrorItem("Error", $"Linked uplink masks do not cover the EPFD-limited scenario range(s) {uncoveredUp.AllRanges} MHz."));
                }
            }
        }

        /// <summary>
        /// The part(s) of a scenario's own frequency ranges (of the given direction) that have applicable
        /// limits - the intersection of each scenario range with the limit rows of that direction.
        /// Treated as "all of it" while the limit table isn't loaded.
        /// </summary>
        private static FreqRanges RequiredLimitApplicableRanges(IEnumerable<FreqRangeEdit> ranges, bool isUp)
        {
            string emi = isUp ? "R" : "E";
            var req = new FreqRanges();
            // Without a loaded limit table, the whole of each scenario range counts as needing a
            // mask.
            if (limits_full == null)
            {
                foreach (var f in ranges) req.Add(f.FreqMin, f.FreqMax, emi);
                return req;
            }

            // For downlink, rows with direction "is" count as well as "down"; uplink takes only
            // "up".
            var limitRows = limits_full.Where(l => isUp ? l.Field<string>("link_direction") == "up"
                                                        : (l.Field<string>("link_direction") == "down" || l.Field<string>("link_direction") == "is")).ToList();
            foreach (var f in ranges)
            {
                foreach (var lim in limitRows)
                {
                    // Intersection of scenario range and limit row: 10-20 with 15-25 gives 15-20.
                    // A pair that is disjoint or only touches gives lo >= hi and is skipped.
                    double lo = Math.Max(f.FreqMin, lim.Field<double>("min"));
                    double hi = Math.Min(f.FreqMax, lim.Field<double>("max"));
                    if (lo < hi) req.Add(lo, hi, emi);
                }
            }
            return req;
        }

        /// <summary>
        /// Sorts the distinct numbers and joins consecutive runs: [3, 1, 2, 5] becomes "1-3, 5",
        /// and an empty list gives "".
        /// </summary>
        private static string CombineIntRanges(List<int> nums)
        {
            var sorted = nums.Distinct().OrderBy(n => n).ToList();
            if (sorted.Count == 0) return "";
            var parts = new List<string>();
            int a = sorted[0], b = sorted[0];
            // The loop runs one step past the end so that the last run is written out when i
            // reaches Count.
            for (int i = 1; i <= sorted.Count; i++)
            {
                // While the next number follows on from b, the current run grows and nothing is
                // written yet.
                if (i < sorted.Count && sorted[i] == b + 1) { b = sorted[i]; continue; }
                parts.Add(a == b ? $"{a}" : $"{a}-{b}");
                if (i < sorted.Count) { a = b = sorted[i]; }
            }
            return string.Join(", ", parts);
        }

        private static void CheckMaskBandWithinLimits(int maskId, MaskInfoLite info, bool isUp, V10ValidationGroup g)
        {
            // Nothing is checked without a limit table or for an empty or inverted mask band.
            if (limits_full == null || info.FreqMaxMHz <= info.FreqMinMHz) return;
            // Picks the limit rows of the mask's direction that overlap the mask, using the same
            // "is"-as-downlink rule as RequiredLimitApplicableRanges.
            var coveringLimits = limits_full.Where(r => r.Field<double>("min") < info.FreqMaxMHz && r.Field<double>("max") > info.FreqMinMHz
                && (isUp ? r.Field<string>("link_direction") == "up" : (r.Field<string>("link_direction") == "down" || r.Field<string>("link_direction") == "is"))).ToList();
            // A mask outside every limit of its direction gets no warning here.
            if (!coveringLimits.Any()) return;
            // Only the outer span of the overlapping limits is used, so gaps between them are not
            // flagged. Mask 10-13 against limits 10.7-11.7 and 12.5-12.75 warns at both ends (10.7
            // and 12.75).
            double lMin = coveringLimits.Min(r => r.Field<double>("min"));
            double lMax = coveringLimits.Max(r => r.Field<double>("max"));
            if (info.FreqMinMHz < lMin)
                g.Items.Add(new ValErrorItem("Warning", $"mask_id {maskId}: band starts at {info.FreqMinMHz} MHz, below the applicable EPFD limit range ({lMin} MHz)."));
            if (info.FreqMaxMHz > lMax)
                g.Items.Add(new ValErrorItem("Warning", $"mask_id {maskId}: band ends at {info.FreqMaxMHz} MHz, above the applicable EPFD limit range ({lMax} MHz)."));
        }

        /// <summary>
        /// Validates each orbital plane of the notice:
        ///  - act_code must be A, M or S;
        ///  - inclin_ang 0-180, apog_km and perig_km given and > 0, perig_km <= apog_km;
        ///  - perig_arg given for a non-circular orbit (apogee != perigee);
        ///  - op_ht_km given and > 0, long_asc given and 0-360;
        ///  - nbr_sat_pl (number of satellites per plane) > 0;
        ///  - f_stn_keep: Y/N; when Y, the repeat period must be fully defined;
        ///  - f_precess: Y/N; when Y, a precession rate must be given;
        ///  - keep_rnge >= 0 where given;
        ///  - every plane has phase records, each with a phase angle between 0 and 360.
        /// Then validates the notice configuration.
        /// </summary>
        public static ScenarioCheck ValidateOrbitsV10Status(string file, int ntcId)
        {
            // Runs the plane checks into a fresh group and copies each item into the ScenarioCheck
            // that is returned.
            var g = new V10ValidationGroup();
            ValidateOrbitsV10(file, ntcId, g);
            var sc = new ScenarioCheck();
            foreach (var i in g.Items) sc.Items.Add(i);
            return sc;
        }

        private static void ValidateOrbitsV10(string file, int ntcId, V10ValidationGroup g)
        {
            bool dataExists;
            var orbits = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out dataExists, ntcId);
            // Without orbit rows there is a single error, and the notice configuration check at
            // the end is skipped as well.
            if (!dataExists || orbits == null || !orbits.Any())
            {
                g.Items.Add(new ValErrorItem("Error", "No orbital planes found for the notice."));
                return;
            }

            var phase = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool phaseExists, "phase", ntcId);
            var phases = phaseExists && phase != null ? phase.ToList() : new List<DataRow>();
            // Phase rows are loaded once for the whole notice. With none at all the method stops
            // here, again before the notice configuration check.
            if (phases.Count == 0)
            {
                g.Items.Add(new ValErrorItem("Error", "No phase records found for the notice."));
                return;
            }

            foreach (var orb in orbits)
            {
                // Every message for this plane is prefixed with its orb_id by the local functions
                // below.
                int orbId = orb.GetIntField("orb_id");

                // A null act_code, inclin_ang, nbr_sat_pl, f_stn_keep, f_precess or keep_rnge is
                // not reported. A null apogee, perigee, op_ht_km or long_asc is.
                if (!orb.IsNull("act_code"))
                {
                    // Trimmed and upper-cased, so " m " passes as M.
                    string act = orb.GetString("act_code").Trim().ToUpper();
                    if (act != "A" && act != "M" && act != "S")
                        Bad("act_code='" + act + "' is invalid (must be A, M or S).");
                }
                if (!orb.IsNull("inclin_ang"))
                {
                    double inc = Convert.ToDouble(orb["inclin_ang"]);
                    if (inc < 0 || inc > 180) Bad($"inclin_ang={inc} must be between 0 and 180.");
                }
                double? apog = orb.IsNull("apog_km") ? (double?)null : Convert.ToDouble(orb["apog_km"]);
                double? pering = orb.IsNull("perig_km") ? (double?)null : Convert.ToDouble(orb["perig_km"]);
                if (apog == null) Bad("apogee (apog_km) is not given."); else if (apog <= 0) Bad($"apog_km={apog} must be > 0.");
                if (pering == null) Bad("perigee (perig_km) is not given."); else if (pering <= 0) Bad($"perig_km={pering} must be > 0.");
                if (apog != null && pering != null && pering > apog) Bad($"perig_km ({pering}) must not exceed apog_km ({apog}).");
                // A circular orbit (apogee equal to perigee) does not need perig_arg. The check
                // runs only when both heights are given.
                if (apog != null && pering != null && apog != pering && orb.IsNull("perig_arg"))
                    Missing("argument of perigee (perig_arg) is not given for a non-circular orbit.");
                if (orb.IsNull("op_ht_km")) Missing("minimum transmitting altitude (op_ht_km) is not given.");
                else if (Convert.ToDouble(orb["op_ht_km"]) <= 0) Bad($"op_ht_km={Convert.ToDouble(orb["op_ht_km"])} must be > 0.");
                if (orb.IsNull("long_asc")) Missing("longitude of ascending node (long_asc) is not given.");
                else
                {
                    double la = Convert.ToDouble(orb["long_asc"]);
                    if (la < 0 || la > 360) Bad($"long_asc={la} must be between 0 and 360.");
                }
                if (!orb.IsNull("nbr_sat_pl"))
                {
                    int n = Convert.ToInt32(orb["nbr_sat_pl"]);
                    if (n <= 0) Bad($"nbr_sat_pl={n} must be > 0.");
                }

                if (!orb.IsNull("f_stn_keep"))
                {
                    string fs = orb.GetString("f_stn_keep").Trim().ToUpper();
                    if (fs != "Y" && fs != "N") { Bad("f_stn_keep='" + fs + "' must be Y or N."); }
                    else if (fs == "Y")
                    {
                        // A repeat period needs all four parts; one missing part gives one error.
                        if (orb.IsNull("rpt_prd_dd") || orb.IsNull("rpt_prd_hh") || orb.IsNull("rpt_prd_mm") || orb.IsNull("rpt_prd_ss"))
                            Bad("station keeping is 'Y' but the repeat period (rpt_prd_dd/hh/mm/ss) is not fully defined.");
                    }
                }
                if (!orb.IsNull("f_precess"))
                {
                    string fp = orb.GetString("f_precess").Trim().ToUpper();
                    if (fp != "Y" && fp != "N") { Bad("f_precess='" + fp + "' must be Y or N."); }
                    else if (fp == "Y" && orb.IsNull("precession"))
                        Bad("precession is 'Y' but the precession rate is not given.");
                }
                if (!orb.IsNull("keep_rnge") && Convert.ToDouble(orb["keep_rnge"]) < 0)
                    Bad($"keep_rnge={Convert.ToDouble(orb["keep_rnge"])} must be >= 0.");

                // Phases belong to a plane through orb_id, and phase rows with other orb_ids are
                // never looked at.
                var satsInPlane = phases.Where(p => p.GetIntField("orb_id") == orbId).ToList();
                int missing = satsInPlane.Count(p => p.IsNull("phase_ang"));
                if (satsInPlane.Count == 0) Bad("no phase records.");
                else if (missing > 0) Bad($"{missing} satellite(s) without a phase angle.");
                foreach (var p in satsInPlane.Where(p => !p.IsNull("phase_ang")))
                {
                    double ph = Convert.ToDouble(p["phase_ang"]);
                    // Only the first out-of-range angle in a plane is reported, because of the
                    // break.
                    if (ph < 0 || ph > 360) { Missing($"a satellite has phase_ang={ph} (should be between 0 and 360)."); break; }
                }

                // Local functions capture orbId and g. Both add "Error" items with the plane
                // prefix.
                void Bad(string msg) => g.Items.Add(new ValErrorItem("Error", $"{orbId}: {msg}"));
                void Missing(string msg) => g.Items.Add(new ValErrorItem("Error", $"{orbId}: {msg}"));
            }

            // Runs after all planes, only if both orbit and phase rows were found.
            ValidateNoticeConfigV10(file, ntcId, g);
        }
    }
}
