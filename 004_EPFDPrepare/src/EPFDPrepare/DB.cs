using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Dbax32wrapper;
using Newtonsoft.Json;

namespace EPFDPrepare
{
    /// <summary>
    /// Data layer. Every read and write of the SRS, masks, limits and results databases runs in the
    /// Dbax32wrapper process: a task file, Dbax32wrapper.exe beside this program, its JSON reply
    /// and, for reads, the rows in the .xml file beside the reply. The SQL builders take their
    /// arguments into the text (the wrapper's read and statement requests carry only SQL), formatted
    /// in the invariant culture, strings quoted with '' escaping.
    /// </summary>
    public static class DB
    {
        /// <summary>Message of the last failed request; empty after a successful one.</summary>
        public static string LastError { get; private set; }

        /// <summary>
        /// Writes the task to a file, runs Dbax32wrapper.exe on it and waits for it to end. The
        /// caller reads the reply from task.OutFile.
        /// </summary>
        public static void LaunchDbax32Wrapper(JsonTask task)
        {
            string taskFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(taskFile, JsonConvert.SerializeObject(task, Formatting.None,
                    new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture }));
                var psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dbax32wrapper.exe"), "\"" + taskFile + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                }
            }
            finally
            {
                WrapperUtils.SafeDelete(taskFile);
            }
        }

        /// <summary>
        /// Runs the query built by sql from args. ok is false and the result null when the query
        /// fails (message in LastError); otherwise the rows, typed as the database declares them.
        /// </summary>
        public static IEnumerable<DataRow> QueryFile_IENumerableWrapper(Func<object[], string> sql, string file, out bool ok, params object[] args)
        {
            string outFile = Path.GetTempFileName();
            try
            {
                JsonQueryOut reply = Run(new JsonTask { Req = RequestType.IENumerableRead, SqlString = sql(args), DbFile = file, OutFile = outFile });
                ok = reply.Success;
                if (!ok)
                    return null;
                var ds = new DataSet();
                ds.ReadXml(outFile + ".xml", XmlReadMode.ReadSchema);
                return ds.Tables.Count > 0 ? ds.Tables[0].AsEnumerable() : Enumerable.Empty<DataRow>();
            }
            catch (Exception e)
            {
                LastError = e.Message;
                ok = false;
                return null;
            }
            finally
            {
                WrapperUtils.SafeDelete(outFile);
                WrapperUtils.SafeDelete(outFile + ".xml");
            }
        }

        /// <summary>Runs one SQL statement; false on failure, with the message in LastError.</summary>
        public static bool ExecuteNonQueryNoParamWrapper(string sql, string file)
        {
            try
            {
                return Request(new JsonTask { Req = RequestType.NonQueryNoParam, SqlString = sql, DbFile = file }).Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>Writes the generated groups (grp, freq, srv_cls, e_as_stn); throws on failure.</summary>
        public static void ExecuteWritePredefined(List<DbaxAssignment> assignments, string file)
        {
            JsonQueryOut reply = Request(new JsonTask { Req = RequestType.WritePredefinedAssignments, Assgns = assignments, DbFile = file });
            if (!reply.Success)
                throw new Exception(reply.Message);
        }

        /// <summary>Writes mask_info and mask link records; false on failure, with the message in LastError.</summary>
        public static bool ExecuteWriteMasks(List<DbaxMaskRecord> records, string file)
        {
            try
            {
                return Request(new JsonTask { Req = RequestType.WriteMaskInformation, MaskRecs = records, DbFile = file }).Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>Writes a run_def record to the results database; id is its run id.</summary>
        public static bool ExecuteResultRecord(DbaxResultRecord record, string file, out int id)
        {
            id = 0;
            try
            {
                JsonQueryOut reply = Request(new JsonTask { Req = RequestType.WriteResultRecord, ResultRecord = record, DbFile = file });
                id = reply.RunId;
                return reply.Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// SNS version of the database layout (e.g. 9.1, 10), as recorded in its sns_version
        /// table; 0 when it cannot be read.
        /// </summary>
        public static decimal GetVersionDB(string file)
        {
            IEnumerable<DataRow> rows = QueryFile_IENumerableWrapper(_ => "SELECT sns_ver FROM sns_version", file, out bool ok);
            DataRow row = ok ? rows.FirstOrDefault() : null;
            return row != null && decimal.TryParse(Convert.ToString(row["sns_ver"], CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal version) ? version : 0M;
        }

        // Requests that reply with JSON only: the reply file is made and removed here.
        private static JsonQueryOut Request(JsonTask task)
        {
            task.OutFile = Path.GetTempFileName();
            try
            {
                return Run(task);
            }
            finally
            {
                WrapperUtils.SafeDelete(task.OutFile);
                WrapperUtils.SafeDelete(task.OutFile + ".xml");
            }
        }

        // Runs the task and reads its reply; LastError takes the reply's message.
        private static JsonQueryOut Run(JsonTask task)
        {
            LaunchDbax32Wrapper(task);
            JsonQueryOut reply = JsonConvert.DeserializeObject<JsonQueryOut>(File.ReadAllText(task.OutFile))
                                 ?? throw new Exception("Dbax32wrapper gave no reply.");
            LastError = reply.Success ? "" : reply.Message;
            return reply;
        }

        // An SQL literal in the invariant culture; strings are quoted with '' escaping.
        private static string Lit(object value)
        {
            switch (value)
            {
                case string s: return "'" + s.Replace("'", "''") + "'";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string Sql(string format, params object[] args) =>
            string.Format(format, args.Select(Lit).ToArray());

        #region SRS database

        /// <summary>Non-GSO notices: ntc_id, sat_name.</summary>
        public static string GetNonGEO(object[] args) =>
            "SELECT ntc_id, sat_name FROM non_geo ORDER BY ntc_id";

        /// <summary>The non-GSO notice args[0] with its com_el data; Description is the network name.</summary>
        public static string GetSpecificNonGEO(object[] args) => Sql(
            "SELECT com_el.ntc_id, com_el.sat_name, com_el.sat_name AS Description, com_el.adm, com_el.ntwk_org, com_el.tgt_ntc_id, com_el.ntf_rsn " +
            "FROM com_el INNER JOIN non_geo ON non_geo.ntc_id = com_el.ntc_id WHERE com_el.ntc_id = {0}", args);

        /// <summary>The notice args[0] with its satellite name.</summary>
        public static string GetNotice(object[] args) => Sql(
            "SELECT notice.ntc_id, notice.ntc_type, notice.adm, notice.ntwk_org, notice.d_rcv, notice.ntf_rsn, com_el.sat_name " +
            "FROM notice LEFT JOIN com_el ON com_el.ntc_id = notice.ntc_id WHERE notice.ntc_id = {0}", args);

        /// <summary>Date received and reason of the notice args[0].</summary>
        public static string GetNoticeDateRcv(object[] args) =>
            Sql("SELECT ntc_id, d_rcv, ntf_rsn FROM notice WHERE ntc_id = {0}", args);

        /// <summary>Earth station notices (ntc_id, sat_name, grp_id), one row per frequency record.</summary>
        public static string GetAllLES(object[] args) =>
            "SELECT e_stn.ntc_id, e_stn.sat_name, grp.grp_id FROM (e_stn INNER JOIN grp ON grp.ntc_id = e_stn.ntc_id) " +
            "INNER JOIN freq ON freq.grp_id = grp.grp_id";

        /// <summary>Earth station notices with a satellite name (ntc_id, sat_name), frequencies not looked at.</summary>
        public static string GetAllLES_NoCheckFreqTable(object[] args) =>
            "SELECT ntc_id, sat_name FROM e_stn WHERE sat_name IS NOT NULL";

        /// <summary>Every row of table args[0] for the notice args[1].</summary>
        public static string GetTableForGivenNtcID(object[] args) =>
            string.Format("SELECT * FROM {0} WHERE ntc_id = {1}", args[0], Lit(args[1]));

        /// <summary>Groups of the notice args[0].</summary>
        public static string GetAllGroups(object[] args) =>
            Sql("SELECT * FROM grp WHERE ntc_id = {0} ORDER BY grp_id", args);

        /// <summary>Every grp_id of the database.</summary>
        public static string GetAllGrpIDs(object[] args) =>
            "SELECT grp_id FROM grp";

        /// <summary>Groups of the notice args[0], with their band, direction, dates and elevation.</summary>
        public static string GetGrpIdsFromNotice(object[] args) => Sql(
            "SELECT grp_id, ntc_id, beam_name, emi_rcp, freq_min, freq_max, d_rcv, d_prot_eff, elev_min " +
            "FROM grp WHERE ntc_id = {0} ORDER BY grp_id", args);

        /// <summary>Minimum elevation of each group of the notice args[0].</summary>
        public static string GetGroupsElev(object[] args) =>
            Sql("SELECT grp_id, elev_min FROM grp WHERE ntc_id = {0} ORDER BY grp_id", args);

        /// <summary>Groups of the notice args[0] of direction args[3] (E/R) overlapping the band args[1]-args[2].</summary>
        public static string GetGroupsByFreqOverlap(object[] args) => Sql(
            "SELECT grp_id, beam_name, emi_rcp, freq_min, freq_max, elev_min FROM grp " +
            "WHERE ntc_id = {0} AND freq_min < {2} AND freq_max > {1} AND emi_rcp = {3} ORDER BY grp_id", args);

        /// <summary>Frequency records of the group args[0].</summary>
        public static string GetFreqsFromFreq(object[] args) =>
            Sql("SELECT grp_id, seq_no, freq_min, freq_max FROM freq WHERE grp_id = {0} ORDER BY seq_no", args);

        /// <summary>Frequency records of every group of the notice args[0].</summary>
        public static string GetFreqsFromFreqForNotice(object[] args) =>
            Sql("SELECT grp_id, seq_no, freq_min, freq_max FROM freq WHERE ntc_id = {0} ORDER BY grp_id, seq_no", args);

        /// <summary>Associated earth stations of the group args[0]; Description tells typical (stn_type T) from specific.</summary>
        public static string GetESByGrpId(object[] args) => Sql(
            "SELECT grp_id, seq_no, e_as_id, stn_name, stn_type, gain, noise_t, IIF(stn_type = 'T', 'Typical', 'Specific') AS Description " +
            "FROM e_as_stn WHERE grp_id = {0} ORDER BY seq_no", args);

        /// <summary>Associated earth stations of the groups of the notice args[0] (v10), with their position.</summary>
        public static string GetEsByNtcIdV10(object[] args) => Sql(
            "SELECT DISTINCT e_as_stn.e_as_id, e_as_stn.stn_name, e_as_stn.stn_type, e_as_stn.long_dec, e_as_stn.lat_dec " +
            "FROM e_as_stn INNER JOIN grp ON grp.grp_id = e_as_stn.grp_id WHERE grp.ntc_id = {0}", args);

        /// <summary>Orbital planes of the notice args[0].</summary>
        public static string GetOrbits(object[] args) =>
            Sql("SELECT * FROM orbit WHERE ntc_id = {0} ORDER BY orb_id", args);

        /// <summary>Satellites (orb_id, orb_sat_id) of the notice args[0] that have a phase record.</summary>
        public static string GetPhaseSatellites(object[] args) =>
            Sql("SELECT orb_id, orb_sat_id FROM phase WHERE ntc_id = {0} ORDER BY orb_id, orb_sat_id", args);

        /// <summary>Mask links by group of the notice args[0]: PFD and space station EIRP masks.</summary>
        public static string GetMaskLink1(object[] args) =>
            Sql("SELECT * FROM mask_lnk1 WHERE ntc_id = {0} ORDER BY grp_id, seq_no", args);

        /// <summary>Mask links by group of the notice args[0]: earth station EIRP masks.</summary>
        public static string GetMaskLink2(object[] args) =>
            Sql("SELECT * FROM mask_lnk2 WHERE ntc_id = {0} ORDER BY grp_id, seq_no", args);

        /// <summary>mask_info rows of the notice args[0].</summary>
        public static string GetScenarioMasksInfo(object[] args) =>
            Sql("SELECT * FROM mask_info WHERE ntc_id = {0} ORDER BY mask_id", args);

        /// <summary>Downlink (PFD, space station EIRP) mask links of the scenario args[1] of the notice args[0].</summary>
        public static string GetScenarioAssignedMasksDown(object[] args) =>
            Sql("SELECT * FROM mask_lnk1 WHERE ntc_id = {0} AND scen_id = {1} ORDER BY seq_no", args);

        /// <summary>Uplink (earth station EIRP) mask links of the scenario args[1] of the notice args[0].</summary>
        public static string GetScenarioAssignedMasksUp(object[] args) =>
            Sql("SELECT * FROM mask_lnk2 WHERE ntc_id = {0} AND scen_id = {1} ORDER BY seq_no", args);

        /// <summary>EPFD scenarios (epfd_param) of the notice args[0].</summary>
        public static string GetAllScenarios(object[] args) =>
            Sql("SELECT * FROM epfd_param WHERE ntc_id = {0} ORDER BY scen_id", args);

        /// <summary>Frequency ranges of the scenario args[1] of the notice args[0].</summary>
        public static string GetScenarioFreqRanges(object[] args) =>
            Sql("SELECT * FROM epfd_freq WHERE ntc_id = {0} AND scen_id = {1} ORDER BY seq_no", args);

        /// <summary>NCO latitude ranges (sat_oper) of the scenario args[1] of the notice args[0].</summary>
        public static string GetScenarioNcoRanges(object[] args) =>
            Sql("SELECT * FROM sat_oper WHERE ntc_id = {0} AND scen_id = {1} ORDER BY lat_fr", args);

        /// <summary>Embedded masks (seq_no) of the notice args[0].</summary>
        public static string GetEpfdMaskTmpInfo(object[] args) =>
            Sql("SELECT seq_no FROM epfd_mask_tmp WHERE ntc_id = {0} ORDER BY seq_no", args);

        /// <summary>Content of the embedded mask args[1] of the notice args[0].</summary>
        public static string GetEpfdMaskTmpContent(object[] args) =>
            Sql("SELECT content FROM epfd_mask_tmp WHERE ntc_id = {0} AND seq_no = {1}", args);

        #endregion

        #region Masks database

        /// <summary>Every stored mask, whatever the notice.</summary>
        public static string GetAllMasks(object[] args) =>
            "SELECT ntc_id, mask_id, sat_name, f_mask, f_mask_type FROM masks ORDER BY ntc_id, mask_id";

        /// <summary>The stored mask args[1] of the notice args[0], if any.</summary>
        public static string GetMask(object[] args) =>
            Sql("SELECT ntc_id, mask_id FROM masks WHERE ntc_id = {0} AND mask_id = {1}", args);

        #endregion

        #region Limits database

        /// <summary>The limit bands: min, max (MHz), link_direction, rf_band_wdth.</summary>
        public static string GetLimitsInformation(object[] args) =>
            "SELECT DISTINCT [min], [max], link_direction, rf_band_wdth FROM epfd_limits ORDER BY link_direction, [min], [max]";

        /// <summary>Every limit row, with its provision (rr_reference) and start date (valid_from).</summary>
        public static string GetLimitsInformationDetail(object[] args) =>
            "SELECT [min], [max], link_direction, rf_band_wdth, rr_reference, valid_from FROM epfd_limits ORDER BY link_direction, [min], [max]";

        #endregion
    }
}
