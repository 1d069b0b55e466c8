/*
 * Reads, edits, writes, deletes, generates and checks the EPFD scenarios of one notice (ntc_id) in
 * an SNS database file. Loading fills ScenarioEdit objects from query results, and saving sends
 * them back through JSON tasks run by the dbaxrun32 bridge. A task reports failure through the
 * ScenarioError property, not by throwing, so callers read that property after each public write
 * call. GenerateScenarioFromLimits builds a scenario from non_geo defaults, group rows, the limits
 * bands and sat_oper rows, then calls SaveScenario. The Validate methods only check a ScenarioEdit
 * and collect errors and warnings in a ScenarioCheck.
 */
using ExtensionMethods;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Dbax32wrapper;

namespace EPFDPrepare
{
    /// <summary>
    /// Structured model editing for EPFD networks in the SNS database.
    /// Reads/writes the epfd_param, epfd_freq and [sat_oper] (scenario population) tables
    /// through the dbaxrun32 bridge.
    /// </summary>
    public static partial class Epfd
    {
        /// <summary>
        /// Copies the rows of one notice from another Access file into the same table of the target
        /// file, using Jet's bracketed external-database syntax; with fields "*", table t, notice
        /// 5, the query is INSERT INTO t SELECT * FROM [MS Access;DATABASE=source].t WHERE
        /// ntc_id=5.
        /// </summary>
        private static bool CopyByNtc(string source, string target, string table, string fields, int ntcId)
        {
            // An explicit field list is used both as the insert column list and as the select
            // list, so source and target columns pair up by position.
            string query = fields == "*" ?
                string.Format("INSERT INTO {0} SELECT * FROM [MS Access;DATABASE={1}].{2} WHERE ntc_id={3}", table, source, table, ntcId) :
                string.Format("INSERT INTO {0} ({1}) SELECT {2} FROM [MS Access;DATABASE={3}].{4} WHERE ntc_id={5}",
                    table, fields, fields, source, table, ntcId);
            // A failed insert is often a duplicate: the notice's rows already exist in the target
            // file.
            if (!DB.ExecuteNonQueryNoParamWrapper(query, target))
                return Fail(string.Format(
                    "Error importing table {0}. The working database may already contain notice {1}. {2}",
                    table, ntcId, DB.LastError));
            return true;
        }

        /// <summary>Last error raised when persisting an edited scenario.</summary>
        public static string ScenarioError { get; private set; }

        // rounds a value to single precision and back to double
        private static double? CleanFloat(DataRow row, string col)
        {
            // Goes through float and back so that a value stored in single precision reads back as
            // its short decimal; 0.1 cast straight from float to double gives 0.100000001490116,
            // but the "R" string is "0.1", which parses to 0.1.
            double? v = row.GetDouble(col);
            if (v == null) return null;
            return double.Parse(((float)v.Value).ToString("R", CultureInfo.InvariantCulture),
                                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads all EPFD scenarios of a network from a (local) SNS database.
        /// </summary>
        public static List<ScenarioEdit> LoadScenarios(string dbFile, int ntcId)
        {
            var res = new List<ScenarioEdit>();
            bool isReadable;
            // An unreadable file or a null result gives an empty list, not an exception.
            IEnumerable<DataRow> rows = DB.QueryFile_IENumerableWrapper(DB.GetAllScenarios, dbFile, out isReadable, ntcId);
            if (!isReadable || rows == null) return res;

            // Scenarios come back in ascending scen_id order, whatever order the query returns.
            foreach (var row in rows.OrderBy(r => r.GetIntField("scen_id")))
            {
                // Null-valued numeric columns stay null, and a null f_x_zone becomes an empty
                // string.
                var s = new ScenarioEdit
                {
                    ScenarioId = (short)row.GetIntField("scen_id"),
                    ScenarioName = row.GetString("scen_name"),
                    NbrSatTd = row.IsNull("nbr_sat_td") ? (int?)null : row.GetIntField("nbr_sat_td"),
                    Density = row.IsNull("density") ? (double?)null : row.GetDouble("density"),
                    AvgDist = CleanFloat(row, "avg_dist"),
                    FXZone = row.IsNull("f_x_zone") ? "" : row.GetString("f_x_zone").Trim(),
                    XZone = CleanFloat(row, "x_zone"),
                    MinElev = CleanFloat(row, "elev_min"),
                };

                // frequency ranges
                IEnumerable<DataRow> freqRows = DB.QueryFile_IENumerableWrapper(DB.GetScenarioFreqRanges, dbFile, out isReadable, ntcId, s.ScenarioId);
                if (isReadable && freqRows != null)
                {
                    foreach (var r in freqRows)
                    {
                        // Any emi_rcp other than "R" (blank and null included) is stored as "E",
                        // so each range goes to exactly one of the two lists: R to uplink, all
                        // else to downlink.
                        var fr = new FreqRangeEdit
                        {
                            FreqMin = r.GetDouble("freq_min") ?? 0, FreqMax = r.GetDouble("freq_max") ?? 0,
                            EmiRcp = (r.GetString("emi_rcp") ?? "").Trim() == "R" ? "R" : "E"
                        };
                        if (fr.EmiRcp == "R") s.UpFreqRanges.Add(fr); else s.DownFreqRanges.Add(fr);
                    }
                }

                // NCO latitude ranges + number of operational space stations
                IEnumerable<DataRow> ncoRows = DB.QueryFile_IENumerableWrapper(DB.GetScenarioNcoRanges, dbFile, out isReadable, ntcId, s.ScenarioId);
                if (isReadable && ncoRows != null)
                {
                    // A missing latitude bound widens to the pole, -90 for lat_fr and 90 for
                    // lat_to.
                    foreach (var r in ncoRows)
                        s.NcoRanges.Add(new NcoRangeEdit
                        {
                            LatFr = CleanFloat(r, "lat_fr") ?? -90, LatTo = CleanFloat(r, "lat_to") ?? 90,
                            NbrOpSat = r.GetIntField("nbr_op_sat")
                        });
                }

                // Called last, after every assignment and list addition made while loading.
                s.ClearDirty();
                res.Add(s);
            }

            return res;
        }

        public static short NextScenId(string dbFile, int ntcId)
        {
            bool isReadable;
            IEnumerable<DataRow> existing = DB.QueryFile_IENumerableWrapper(DB.GetAllScenarios, dbFile, out isReadable, ntcId);
            // An unreadable file or a notice with no scenarios starts numbering at 1.
            if (!isReadable || existing == null || !existing.Any()) return 1;
            // One past the highest existing id, not the first gap: ids 1, 2 and 5 give 6.
            return (short)(existing.Max(r => r.GetIntField("scen_id")) + 1);
        }

        /// <summary>
        /// Writes back an EPFD scenario: epfd_param + epfd_freq + [sat_oper] (10.x layout).
        /// Range tables without rows for the scenario are cleared.
        /// </summary>
        public static bool SaveScenario(string dbFile, int ntcId, ScenarioEdit s)
        {
            // Cleared first so that any message left after this call comes from this save.
            ScenarioError = null;
            try
            {
                var pTask = new JsonTask { DbFile = dbFile, Req = RequestType.WriteEpfdParam };
                pTask.EpfdParams = new List<DbaxEpfdParam>
                {
                    new DbaxEpfdParam()
                    {
                        // Elevation, exclusion-zone angle and average distance are narrowed to
                        // float, matching the single-precision reads that CleanFloat rounds on
                        // load.
                        ntc_id = ntcId, scen_id = s.ScenarioId, scen_name = s.ScenarioName,
                        nbr_sat_td = s.NbrSatTd, density = s.Density,
                        avg_dist = s.AvgDist == null ? (float?)null : (float)s.AvgDist.Value,
                        f_x_zone = s.FXZone,
                        x_zone = s.XZone == null ? (float?)null : (float)s.XZone.Value,
                        elev_min = s.MinElev == null ? (float?)null : (float)s.MinElev.Value,
                    }
                };
                // A failure here is only recorded in ScenarioError; the frequency and sat_oper
                // writes below still run.
                RunWrapper(pTask);

                // epfd_freq
                var fl = new List<DbaxEpfdFreq>();
                // seq_no runs from 1 across both directions, downlink ranges first: two downlink
                // ranges and one uplink range get 1, 2 (E) and 3 (R).
                short fseq = 1;
                foreach (var f in s.DownFreqRanges)
                    fl.Add(new DbaxEpfdFreq { ntc_id = ntcId, scen_id = s.ScenarioId, seq_no = fseq++, emi_rcp = "E", freq_min = f.FreqMin, freq_max = f.FreqMax });
                foreach (var f in s.UpFreqRanges)
                    fl.Add(new DbaxEpfdFreq { ntc_id = ntcId, scen_id = s.ScenarioId, seq_no = fseq++, emi_rcp = "R", freq_min = f.FreqMin, freq_max = f.FreqMax });

                // With no ranges, no write task runs; a direct DELETE removes the scenario's
                // epfd_freq rows instead.
                if (fl.Count > 0)
                    RunWrapper(new JsonTask { DbFile = dbFile, Req = RequestType.WriteEpfdFreq, EpfdFreqs = fl });
                else if (!DB.ExecuteNonQueryNoParamWrapper(string.Format("DELETE FROM epfd_freq WHERE ntc_id={0} AND scen_id={1}",
                        ntcId, s.ScenarioId), dbFile))
                    ScenarioError = DB.LastError;

                // NCO latitude ranges ([sat_oper] 10.x layout, ntc_id + scen_id)
                var nl = s.NcoRanges.Select(n => new DbaxEpfdSatOperScen
                {
                    ntc_id = ntcId, scen_id = s.ScenarioId,
                    lat_fr = (float)n.LatFr, lat_to = (float)n.LatTo, nbr_op_sat = n.NbrOpSat
                }).ToList();
                // Same rule as for frequencies: an empty NCO list deletes the scenario's sat_oper
                // rows instead of writing any.
                if (nl.Count > 0)
                    RunWrapper(new JsonTask { DbFile = dbFile, Req = RequestType.WriteSatOperScen, EpfdSatOpersScen = nl });
                else if (!DB.ExecuteNonQueryNoParamWrapper(string.Format("DELETE FROM sat_oper WHERE ntc_id={0} AND scen_id={1}",
                        ntcId, s.ScenarioId), dbFile))
                    ScenarioError = DB.LastError;

                // Success is judged only by ScenarioError, because RunWrapper records failures
                // there and returns normally.
                bool ok = string.IsNullOrEmpty(ScenarioError);
                // Edit state is reset only after a fully successful save, so a failed save keeps
                // the scenario marked as edited.
                if (ok) s.ClearDirty();
                return ok;
            }
            catch (Exception ex)
            {
                // Anything thrown while building the tasks is reported like a bridge failure:
                // message stored, false returned.
                ScenarioError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes an EPFD scenario through the dbaxrun32 bridge.
        /// </summary>
        public static bool DeleteScenario(string dbFile, int ntcId, short scenId)
        {
            ScenarioError = null;
            try
            {
                // One delete request for a single (ntc_id, scen_id) pair.
                var task = new JsonTask
                {
                    DbFile = dbFile,
                    Req = RequestType.DeleteScenario,
                    ScenarioDeletes = new List<DbaxScenarioDelete>
                    {
                        new DbaxScenarioDelete { ntc_id = ntcId, scen_id = scenId }
                    }
                };
                RunWrapper(task);
                // RunWrapper records bridge failures without throwing, so the outcome is read from
                // ScenarioError.
                return string.IsNullOrEmpty(ScenarioError);
            }
            catch (Exception ex)
            {
                ScenarioError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds a scenario from the band limits (min/max/link_direction)
        /// and the network's non_geo defaults, then saves it.
        ///
        /// Each limits band that overlaps a group's frequency range of the same direction
        /// is added once as a frequency range of the scenario.
        /// </summary>
        public static bool GenerateScenarioFromLimits(string dbFile, int ntcId, string sourceFile = null)
        {
            // Cleared first so that only this run's messages remain.
            ScenarioError = null;
            // The generated scenario always uses id 1, the name "Generated" and the earth-station
            // exclusion type "Y" unless non_geo supplies an f_x_zone.
            ScenarioEdit s = new ScenarioEdit { ScenarioId = 1, ScenarioName = "Generated", FXZone = "Y" };

            // defaults from the existing non_geo rows
            DataRow nongeo;
            bool isReadable;
            // Only the first non_geo row of the notice supplies defaults, and each non-null column
            // overrides one field.
            IEnumerable<DataRow> nongeoRows = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, dbFile, out isReadable, "non_geo", ntcId);
            nongeo = nongeoRows == null ? null : nongeoRows.FirstOrDefault();
            if (isReadable && nongeo != null)
            {
                if (!nongeo.IsNull("nbr_sat_td")) s.NbrSatTd = nongeo.GetIntField("nbr_sat_td");
                if (!nongeo.IsNull("density")) s.Density = nongeo.GetDouble("density");
                if (!nongeo.IsNull("avg_dist")) s.AvgDist = CleanFloat(nongeo, "avg_dist");
                if (!nongeo.IsNull("f_x_zone")) s.FXZone = nongeo.GetString("f_x_zone").Trim();
                if (!nongeo.IsNull("x_zone")) s.XZone = CleanFloat(nongeo, "x_zone");
            }

            // group rows: lowest elevation angle, and the limits bands they overlap,
            // split into the appropriate direction
            DataRow[] allRows;
            // The group rows are turned into an array here so that the query result can be walked
            // once in full.
            IEnumerable<DataRow> allRowsEnum = DB.QueryFile_IENumerableWrapper(DB.GetAllGroups, dbFile, out isReadable, ntcId);
            if (allRowsEnum == null)
                allRows = null;
            else
                allRows = allRowsEnum.ToArray();
            // Stays null unless limits is non-null and at least one group row has elev_min, and is
            // then stored as the scenario's MinElev.
            double? epMinElev = null;
            if (isReadable && allRows != null && limits != null)
            {
                // Bands are taken out of the limits rows once, before the group loop, so the inner
                // loop reads plain values.
                var limitsBands = limits.Select(r => new { min = r.Field<double>("min"), max = r.Field<double>("max"), dir = r.Field<string>("link_direction") }).ToList();
                // Separate sets per direction, so one band can be added once as uplink and once as
                // downlink.
                var downSeen = new HashSet<string>();
                var upSeen = new HashSet<string>();
                foreach (var row in allRows)
                {
                    double rmin = row.Field<double>("freq_min");
                    double rmax = row.Field<double>("freq_max");
                    string rrcp = row.GetString("emi_rcp");
                    // The lowest elev_min of all group rows is kept, whether or not the row
                    // overlaps a band: rows with 10, 5 and 20 give 5.
                    if (!row.IsNull("elev_min"))
                    {
                        double? ev = CleanFloat(row, "elev_min");
                        if (ev != null && (epMinElev == null || ev < epMinElev)) epMinElev = ev;
                    }
                    foreach (var b in limitsBands)
                    {
                        // A limits band with link_direction "up" pairs only with group rows whose
                        // emi_rcp is "R"; any other direction pairs with non-R rows.
                        bool limitsIsUp = b.dir == "up";
                        bool rowIsUp = rrcp == "R";
                        if (limitsIsUp != rowIsUp) continue;
                        // The overlap is strict, so bands that only touch do not match: group
                        // 12750-13250 against band 10700-12750 fails because rmin >= b.max.
                        if (rmin >= b.max || rmax <= b.min) continue;
                        // The key is the band's own limits, so several groups overlapping one band
                        // add it only once, with the band's bounds rather than the group's.
                        string key = string.Format("{0}-{1}", b.min, b.max);
                        if (limitsIsUp)
                        {
                            if (upSeen.Add(key))
                                s.UpFreqRanges.Add(new FreqRangeEdit { FreqMin = b.min, FreqMax = b.max, EmiRcp = "R" });
                        }
                        else if (downSeen.Add(key))
                            s.DownFreqRanges.Add(new FreqRangeEdit { FreqMin = b.min, FreqMax = b.max, EmiRcp = "E" });
                    }
                }
            }
            s.MinElev = epMinElev;

            // NCO range defaults from the source file's [sat_oper] rows (10.x layout)
            string src = string.IsNullOrEmpty(sourceFile) ? dbFile : sourceFile;
            IEnumerable<DataRow> soRows = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, src, out isReadable, "sat_oper", ntcId);
            if (isReadable && soRows != null)
                foreach (var r in soRows)
                    s.NcoRanges.Add(new NcoRangeEdit
                    {
                        LatFr = CleanFloat(r, "lat_fr") ?? -90, LatTo = CleanFloat(r, "lat_to") ?? 90,
                        NbrOpSat = r.IsNull("nbr_op_sat") ? 0 : r.GetIntField("nbr_op_sat")
                    });
            // With no sat_oper rows, the scenario gets one range covering all latitudes with one
            // operational satellite.
            if (s.NcoRanges.Count == 0)
                s.NcoRanges.Add(new NcoRangeEdit { LatFr = -90, LatTo = 90, NbrOpSat = 1 });

            // The new scenario goes through the normal save path, so its result and ScenarioError
            // follow SaveScenario's rules.
            return SaveScenario(dbFile, ntcId, s);
        }

        // runs a structured-write task through the dbaxrun32 bridge; records a message on failure
        private static void RunWrapper(JsonTask tsk)
        {
            // GetTempFileName creates an empty file with a unique name; the bridge is told to
            // write its JSON result to it.
            string outFile = Path.GetTempFileName();
            tsk.OutFile = outFile;
            try
            {
                DB.LaunchDbax32Wrapper(tsk);
                // A result that cannot be read or parsed raises an exception, which the catch
                // below records like any other failure.
                JsonQueryOut res = (JsonQueryOut)JsonConvert.DeserializeObject(File.ReadAllText(outFile), typeof(JsonQueryOut));
                // A missing result object or Success false are both failures; without a message
                // the default text is used.
                if (res == null || !res.Success)
                    ScenarioError = res?.Message ?? "Unknown wrapper error.";
            }
            catch (Exception ex)
            {
                // Exceptions are recorded, not rethrown, so callers must check ScenarioError after
                // each write.
                ScenarioError = ex.Message;
            }
            // Clean-up follows the try/catch, so both temp files are removed whether the task
            // succeeded or failed.
            WrapperUtils.SafeDelete(outFile);
            WrapperUtils.SafeDelete(outFile + ".xml");
        }

        /// <summary>
        /// Validates the editor-state frequency / elevation parameters of a scenario.
        /// Pure read-only validation — no database access.
        /// </summary>
        public static ScenarioCheck ValidateScenarioFreqElev(ScenarioEdit s)
        {
            var ck = new ScenarioCheck();
            // The check is on the two lists together: a scenario with only uplink or only downlink
            // ranges passes.
            int count = s.DownFreqRanges.Count + s.UpFreqRanges.Count;
            if (count == 0) ck.Err("The scenario has no frequency ranges.");

            // per-range checks
            foreach (var f in s.DownFreqRanges.Concat(s.UpFreqRanges))
            {
                // Both bounds must be positive and strictly increasing: 12750-12750 and 0-100 are
                // both errors.
                if (f.FreqMin <= 0 || f.FreqMax <= 0 || f.FreqMin >= f.FreqMax)
                    ck.Err(string.Format("Invalid frequency range {0}-{1} MHz ({2}).", f.FreqMin, f.FreqMax, f.EmiRcp));
                // Direction is compared after trimming and upper-casing, so " r" passes, but null
                // or blank fails.
                string dc = (f.EmiRcp ?? "").Trim().ToUpper();
                if (dc != "E" && dc != "R")
                    ck.Err(string.Format("Frequency range {0}-{1} MHz: direction (emi_rcp) '{2}' must be 'E' (space-to-Earth) or 'R' (Earth-to-space).", f.FreqMin, f.FreqMax, f.EmiRcp));
            }

            // single elevation angle for the whole network
            if (s.MinElev == null)
                ck.Err("Minimum elevation angle (elev_min) is not specified.");
            else if (s.MinElev < 0 || s.MinElev > 90)
                ck.Err(string.Format("Minimum elevation angle (elev_min) = {0} must be between 0 and 90 degrees.", s.MinElev));

            return ck;
        }

        /// <summary>
        /// Validates the exclusion-zone parameters of a scenario: f_x_zone must be 'Y'
        /// (earth-station based) and x_zone must be positive.
        /// </summary>
        public static ScenarioCheck ValidateScenarioMethod(ScenarioEdit s)
        {
            var ck = new ScenarioCheck();
            // exclusion zone method
            if (string.IsNullOrWhiteSpace(s.FXZone) || s.FXZone != "Y")
                ck.Err("Exclusion zone type (f_x_zone) must be 'Y' (earth-station based). The satellite-based method ('N') is not accepted in SNS v10.");
            else if (s.XZone == null || s.XZone <= 0)
                ck.Err("Exclusion zone angle (x_zone) is required.");
            return ck;
        }

        /// <summary>
        /// Validates the uplink-only earth-station population parameters: nbr_sat_td,
        /// density and avg_dist.
        /// </summary>
        public static ScenarioCheck ValidateScenarioPopulation(ScenarioEdit s)
        {
            var ck = new ScenarioCheck();
            // earth-station population (uplink only)
            if (s.UpFreqRanges.Count > 0)
            {
                // A missing value only warns, but a negative one is an error.
                if (s.NbrSatTd == null)
                    ck.Warn("Number of simultaneously tracked satellites (nbr_sat_td) is not specified for an uplink scenario.");
                else if (s.NbrSatTd < 0)
                    ck.Err(string.Format("Number of simultaneously tracked satellites (nbr_sat_td) = {0} must be >= 0.", s.NbrSatTd));
                if (s.Density != null && s.Density <= 0)
                    ck.Err(string.Format("Earth-station density = {0} must be > 0.", s.Density));
                if (s.AvgDist != null && s.AvgDist < 0)
                    ck.Err(string.Format("Average distance between co-frequency cells = {0} must be >= 0.", s.AvgDist));
                // If either value is missing, only the warning is given and the population
                // estimate below is skipped.
                if (s.Density == null || s.AvgDist == null)
                    ck.Warn("Earth-station density / average distance is not fully specified for an uplink scenario.");
                else if (s.Density > 0 && s.AvgDist >= 0)
                {
                    var avd = s.AvgDist.Value;
                    var den = s.Density.Value;
                    // Zero distance with density 1 gives no message; zero distance with density 2
                    // warns.
                    if (avd == 0 && den > 1)
                        ck.Warn("With an average distance of 0, only a density of 1 is accepted (single earth station in the GSO satellite footprint). The specified density is greater than 1. Please verify.");
                    else
                    {
                        // The population estimate is avg_dist squared times density: distance 100
                        // and density 60 give 600000, which is over 500000 and warns.
                        double pop = avd * avd * den;
                        if (pop > 500000)
                            ck.Warn(string.Format(
                                "The declared earth-station population NUM_ES = avg_dist² × density = {0:N0} appears unrealistically high. " +
                                "You may wish to review the density / average distance figures.", pop));
                    }
                }
            }
            return ck;
        }

        /// <summary>
        /// Validates the NCO latitude ranges of a scenario.
        /// </summary>
        public static ScenarioCheck ValidateScenarioNco(ScenarioEdit s)
        {
            var ck = new ScenarioCheck();
            var nco = new V10ValidationGroup();
            // NCO checks are done by the shared range check, and its items are copied unchanged
            // into the scenario result.
            ValidateNco(s.NcoRanges, nco);
            foreach (var item in nco.Items)
                ck.Items.Add(item);
            return ck;
        }

        /// <summary>
        /// Validates the orbit-plane mask (mask_info) links of a scenario.
        /// </summary>
        public static ScenarioCheck ValidateScenarioMaskStatus(string file, int ntcId, ScenarioEdit s)
        {
            var ck = new ScenarioCheck();
            bool isReadable;
            // Ids of the notice's orbits; an unreadable or null query gives an empty set instead
            // of failing.
            HashSet<int> knownOrb = new HashSet<int>(
                (DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out isReadable, ntcId) ?? Enumerable.Empty<DataRow>())
                    .Select(o => o.GetIntField("orb_id")));
            int maskCount;
            // A null integrity target skips the mask_info checks, so only the scenario's link
            // checks below report anything.
            var maskInfo = BuildMaskInfoLookup(file, ntcId, out maskCount, null);
            var refs = new V10ValidationGroup();
            ValidateScenarioMaskLinks(file, ntcId, s, maskInfo, maskCount, knownOrb, refs);
            foreach (var item in refs.Items)
                ck.Items.Add(item);
            return ck;
        }

        /// <summary>
        /// Builds a lookup of mask_id to type and frequency limits; when integrity is non-null it
        /// also checks each mask_info row and adds errors and warnings to it.
        /// </summary>
        private static Dictionary<int, MaskInfoLite> BuildMaskInfoLookup(string file, int ntcId, out int maskCount, ScenarioCheck integrity)
        {
            List<DataRow> mrows;
            bool isReadable;
            IEnumerable<DataRow> mrowsEnum = DB.QueryFile_IENumerableWrapper(DB.GetScenarioMasksInfo, file, out isReadable, ntcId);
            if (mrowsEnum == null)
                mrows = null;
            else
                mrows = mrowsEnum.ToList();
            if (mrows == null) mrows = new List<DataRow>();
            // maskCount counts every row read, duplicates included, so it can be larger than the
            // dictionary's count.
            maskCount = mrows.Count;
            var map = new Dictionary<int, MaskInfoLite>();
            foreach (var mr in mrows)
            {
                int mid = mr.GetIntField("mask_id");
                // Mask codes are trimmed and upper-cased, and nulls become empty strings, so later
                // tests compare plain letters.
                string ft = mr.IsNull("f_mask") ? "" : mr.GetString("f_mask").Trim().ToUpper();
                string fmt = mr.IsNull("f_mask_type") ? "" : mr.GetString("f_mask_type").Trim().ToUpper();
                bool hasFreq = !mr.IsNull("freq_min") && !mr.IsNull("freq_max");
                if (integrity != null && !hasFreq)
                    integrity.Err(string.Format("mask_info mask_id {0}: missing freq_min/freq_max.", mid));
                if (integrity != null)
                {
                    // An empty f_mask also fails here, because it is none of P, S, E or R.
                    if (ft != "P" && ft != "S" && ft != "E" && ft != "R")
                        integrity.Err(string.Format("mask_info mask_id {0}: invalid mask type '{1}' (expected P, S, E or R).", mid, ft));
                    else if (fmt.Length > 0)
                    {
                        // Allowed pairings when f_mask_type is given: S with O, E with O or D, P
                        // with A or Z; for R any type only warns.
                        if (ft == "S" && fmt != "O") integrity.Err(string.Format("mask_info mask_id {0}: f_mask=S requires f_mask_type=O (got '{1}').", mid, fmt));
                        if (ft == "E" && fmt != "O" && fmt != "D") integrity.Err(string.Format("mask_info mask_id {0}: f_mask=E requires f_mask_type O or D (got '{1}').", mid, fmt));
                        if (ft == "P" && fmt != "A" && fmt != "Z") integrity.Err(string.Format("mask_info mask_id {0}: f_mask=P requires f_mask_type A or Z (got '{1}').", mid, fmt));
                        if (ft == "R") integrity.Warn(string.Format("mask_info mask_id {0}: f_mask=R (operating parameters) should have an empty f_mask_type.", mid));
                    }
                    else if (ft != "R" && ft.Length > 0)
                        integrity.Warn(string.Format("mask_info mask_id {0}: f_mask_type is not specified for f_mask={1}.", mid, ft));
                }
                // When one mask_id has several rows, only the first row read is kept.
                if (!map.ContainsKey(mid))
                    map[mid] = new MaskInfoLite
                    {
                        FMask = ft, FMaskType = fmt,
                        FreqMinMHz = hasFreq ? (mr.GetDouble("freq_min") ?? 0) * 1000 : 0,
                        FreqMaxMHz = hasFreq ? (mr.GetDouble("freq_max") ?? 0) * 1000 : 0
                    };
            }

            return map;
        }
    }
}
