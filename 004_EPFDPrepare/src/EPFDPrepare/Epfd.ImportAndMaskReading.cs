/*
 * Imports an EPFD submission from a source SNS database into a target database, validates its
 * notice configuration and NCO latitude ranges, and reads the notice's masks as XML for checking.
 * ImportNoticeLevelAndOrbits always runs first, copying notice and orbit rows through Access
 * external-database SQL, then asking the Dbax32 wrapper to update orbit heights. Import copies
 * chosen groups and e_as_stn rows, while ImportGenerateGroups builds new groups from frequency
 * ranges. ReadMaskData extracts each mask into a temporary folder on a background task under a
 * modal progress window, filling the shared MaskData list and returning validation messages.
 */
#nullable disable
using ExtensionMethods;
using Dbax32wrapper;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.XPath;

namespace EPFDPrepare
{
    public static partial class Epfd
    {
        public static string MaskFileSelected { get; internal set; }

        /// <summary>
        /// Validates the notice level configuration (non_geo) of a v10 database
        /// </summary>
        private static void ValidateNoticeConfigV10(string file, int ntcId, V10ValidationGroup g)
        {
            // Both checks below append to g.Items and never throw for data problems; if the file
            // cannot be opened or has no non_geo row for ntcId, nothing is added.
            IEnumerable<DataRow> rows = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool openOK, "non_geo", ntcId);
            DataRow ng = rows == null ? null : rows.FirstOrDefault();
            if (!openOK || ng == null)
                return;
            // constellation flag
            string constell = ng.IsNull("f_constell") ? "" : ng.GetString("f_constell").Trim().ToUpper();
            // A null or blank f_constell gives the first warning text and any other value but 'Y'
            // gives the second, so an unset flag and a wrong flag read differently.
            if (constell != "Y")
            {
                g.Items.Add(new ValErrorItem("Warning", constell.Length == 0
                    ? "Constellation flag (f_constell) is not set; the non-GSO system is not indicated as a constellation."
                    : "Constellation flag (f_constell) = '" + constell + "'; the non-GSO system is not indicated as a constellation ('Y')."));
            }
            // configurations
            if (!ng.IsNull("multi_config_type"))
            {
                string configType = ng.GetString("multi_config_type").Trim().ToUpper();
                // A null nbr_config counts as 0, so multi_config_type=M with no count fails the ">
                // 1" test below.
                int nbrConfig = ng.IsNull("nbr_config") ? 0 : Convert.ToInt32(ng["nbr_config"]);
                // Only S and M are checked; any other multi_config_type value adds nothing. For
                // example, S with nbr_config 2 is an error, while M with 3 gives only a warning.
                if (configType == "S" && nbrConfig > 1)
                {
                    g.Items.Add(new ValErrorItem("Error", String.Format("multi_config_type=S (single) but nbr_config={0} (expected 0 or 1).", nbrConfig)));
                }
                else if (configType == "M")
                {
                    if (nbrConfig <= 1)
                        g.Items.Add(new ValErrorItem("Error", String.Format("multi_config_type=M (multiple) but nbr_config={0} (expected > 1).", nbrConfig)));
                    else
                        g.Items.Add(new ValErrorItem("Warning", String.Format("Several configurations ({0}) are present in the submission. Please ensure the scenarios cover all configurations.", nbrConfig)));
                }
            }
            // extended set of EPFD parameters
            if (!ng.IsNull("examset_type") && ng.GetString("examset_type").Trim().ToUpper() == "E")
            {
                // The open flag is discarded here: a null result and an empty one both count as a
                // missing mask_lnk3.
                IEnumerable<DataRow> lnk3 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out _, "mask_lnk3", ntcId);
                if (lnk3 == null || !lnk3.Any())
                {
                    g.Items.Add(new ValErrorItem("Error", "EPFD parameters are declared as an extended set (examset_type=E) but no operating-parameter mask (mask_lnk3) is provided."));
                    // Returning here keeps the missing-mask error from being followed by the
                    // "please verify" warning.
                    return;
                }
                g.Items.Add(new ValErrorItem("Warning", "EPFD parameters are declared as an extended set (examset_type=E). Please verify the operating-parameter mask."));
            }
        }

        /// <summary>
        /// Validates NCO latitude ranges (sat_oper)
        /// </summary>
        private static void ValidateNco(IEnumerable<NcoRangeEdit> ranges, V10ValidationGroup g)
        {
            // Sorting by start latitude lets the loop at the end compare each range only with its
            // predecessor.
            List<NcoRangeEdit> sorted = ranges.OrderBy(r => r.LatFr).ToList();
            if (sorted.Count == 0)
            {
                g.Items.Add(new ValErrorItem("Error", "No NCO latitude ranges (sat_oper) are defined."));
                return;
            }
            foreach (NcoRangeEdit range in sorted)
            {
                // An equal start and end counts as invalid, so a zero-width range such as 10..10
                // is an error.
                if (range.LatFr >= range.LatTo)
                    g.Items.Add(new ValErrorItem("Error", String.Format("NCO range {0}..{1}: 'from' must be less than 'to'.", range.LatFr, range.LatTo)));
                if (range.NbrOpSat <= 0)
                    g.Items.Add(new ValErrorItem("Warning", String.Format("NCO range {0}..{1}: number of operating satellites is not set.", range.LatFr, range.LatTo)));
            }
            // Coverage is judged by the first range's start and the last range's end in start
            // order.
            if (sorted.First().LatFr > -90.0)
                g.Items.Add(new ValErrorItem("Warning", "NCO latitude ranges do not start at -90 deg."));
            if (sorted.Last().LatTo < 90.0)
                g.Items.Add(new ValErrorItem("Warning", "NCO latitude ranges do not reach +90 deg."));
            // overlaps and gaps
            for (int i = 1; i < sorted.Count; i++)
            {
                // Worked example: -90..10 then 0..90 gives an overlap error near 0; -90..-10 then
                // 0..90 gives a gap warning between -10 and 0; -90..0 then 0..90 adds nothing,
                // since touching ends are accepted.
                if (sorted[i].LatFr < sorted[i - 1].LatTo)
                    g.Items.Add(new ValErrorItem("Error", String.Format("NCO latitude ranges overlap near {0} deg.", sorted[i].LatFr)));
                else if (sorted[i].LatFr > sorted[i - 1].LatTo)
                    g.Items.Add(new ValErrorItem("Warning", String.Format("Gap in NCO latitude coverage between {0} and {1} deg.", sorted[i - 1].LatTo, sorted[i].LatFr)));
            }
        }

        // Generates temp file name
        public static string GetTempFileName(string extension)
        {
            // Path.GetTempFileName creates an empty file to reserve the name; it is deleted at
            // once so only the name is reused.
            string fileName = System.IO.Path.GetTempFileName();
            File.Delete(fileName);
            // The last three characters (the "tmp" suffix) are replaced and the dot kept, so
            // extension is passed without a dot: "tmp1A2B.tmp" with "xml" gives "tmp1A2B.xml".
            fileName = fileName.Substring(0, fileName.Length - 3) + extension;
            return fileName;
        }
        /// <summary>
        /// Import of Notice level and Orbits. Done regardless of the intended import type
        /// </summary>
        /// <param name="pvm"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="ntcId"></param>
        /// <param name="Orbits"></param>
        private static bool ImportNoticeLevelAndOrbits(EPFDPrepare.WaitViewModel pvm, string source, string target, int ntcId, ObservableCollection<EPFDPrepare.OrbitItem> Orbits)
        {
            // get fields to be imported from 
            // source/target field list
            Dictionary<String, String> stf = SelectDBFieldsv10;
            // source database VERSION
            decimal ver = DB.GetVersionDB(source);
            // import notice level tables
            foreach (var table in EPFDTables_Notice_Level)
            {
                // Each notice-level table is copied with one INSERT ... SELECT against the source
                // attached through the Access external-database syntax; the first failure shows a
                // message and returns false, and tables already copied stay in the target.
                pvm.Status = "Importing table " + table;

                // A field list of "*" copies all columns positionally; any other list is used for
                // both the insert and the select, so source and target are matched by column name.
                String command = String.Format(@"INSERT INTO {0} SELECT {1} FROM [MS Access;DATABASE={2}].{3} WHERE ntc_id={4}", table, stf[table], source, table, ntcId);
                if (!(stf[table].Equals("*")))
                    command = String.Format(@"INSERT INTO {0} ({1}) SELECT {2} FROM [MS Access;DATABASE={3}].{4} WHERE ntc_id={5}", table, stf[table], stf[table], source, table, ntcId);
                if (!DB.ExecuteNonQueryNoParamWrapper(command, target))
                {
                    MessageBox.Show(String.Format("Error importing table {0}. Possible cause:\r\nTarget database already contains existing record with the same ntc_id={1} or\r\nSource database is not V9.1 SNS database.", table, ntcId), "Error");
                    return false;
                }
            }
            // import orbit level tables
            var orbit_chunked = OrbitsToImport.ChunkBy(200);
            // OrbitsToImport is cut by ChunkBy(200) and each chunk becomes one IN (...) list,
            // which bounds the statement length however many orbits are chosen.
            foreach (String table in EPFDTables_Orbit_Level)
            {
                foreach (List<int> Orbits_chunk in orbit_chunked)
                {
                    pvm.Status = "Importing table " + table + " for orb_id in (" + String.Join(",", Orbits_chunk) + ")";
                    // Rows whose act_code is 'S' are skipped; a null act_code is kept because a
                    // comparison with NULL is not true in SQL.
                    if (!DB.ExecuteNonQueryNoParamWrapper(String.Format(@"INSERT INTO {0} SELECT {1} FROM [MS Access;DATABASE={2}].{3} WHERE ntc_id={4} AND orb_id IN ({5}) AND (act_code IS NULL OR act_code<>'S')", table, SelectoDBOrbitsFieldsv10[table], source, table, ntcId, String.Join(",", Orbits_chunk)), target))
                    {
                        MessageBox.Show(String.Format(@"Error importing table {0}. Possible cause - source database already contains existing record with the same orb_id and ntc_id={1}", table, ntcId), "Error");
                        return false;
                    }
                }
            }
            //
            // UPDATING APOGEE, PERIGEE AND MIN OPERATING HEIGHT VALUES
            //
            // -- create list of orbit definitions --
            List<DbaxEpfdOrbit> dbax_orbits = new List<DbaxEpfdOrbit>();
            // Only orbits marked Included are sent; their apogee, perigee and minimum operating
            // height are rewritten by the wrapper after the rows exist in the target.
            foreach (var item in Orbits.Where(r => r.Included))
            {
                DbaxEpfdOrbit p = new DbaxEpfdOrbit()
                {
                    apog = item.Apogee,
                    perig = item.Perigee,
                    op_ht = item.MinOperatingHeight,
                    ntc_id = ntcId,
                    orb_id = item.OrbitID
                };
                dbax_orbits.Add(p);
            }
            // -- internal file PATH --
            string temp = System.IO.Path.GetTempFileName();
            try
            {
                // The wrapper gets a JSON task naming the target database and a temporary output
                // file, and its result is then read back as JSON from that file.
                DB.LaunchDbax32Wrapper(new JsonTask()
                {
                    DbFile = target,
                    OutFile = temp,
                    Req = RequestType.UpdateOrbits,
                    EpfdOrbits = dbax_orbits
                });
                // -- get the results -- 
                JsonQueryOut qout = JsonConvert.DeserializeObject<JsonQueryOut>(File.ReadAllText(temp));
                if (!qout.Success)
                    throw new System.Exception(qout.Message);
            }
            catch (Exception exc)
            {
                // A wrapper failure is reported in a message box only; the method still returns
                // true after the temporary files are removed.
                System.Windows.MessageBox.Show("Error running wrapper: " + exc.Message);
            }
            WrapperUtils.SafeDelete(temp);
            // The ".xml" sibling of the temporary name is removed as well as the file itself.
            WrapperUtils.SafeDelete(temp + ".xml");
            return true;
        }

        /// <summary>
        /// Copies the chosen groups after the notice and orbit stage. The group-level tables come
        /// next, one statement per table and grp_id in GroupsToImport, then the e_as_stn rows, one
        /// statement per grp_id and seq_no pair in EsToImport. The first failing statement shows a
        /// message and returns false without undoing earlier inserts.
        /// </summary>
        public static bool Import(WaitViewModel pvm, string source, string target, int ntc_id, ObservableCollection<EPFDPrepare.OrbitItem> orbits)
        {
            // stage1, import notice level, orbits
            if (!ImportNoticeLevelAndOrbits(pvm, source, target, ntc_id, orbits))
                return false;
            // get fields to be imported from 
            // source/target field list
            Dictionary<String, String> stf = SelectDBFieldsv10;
            // do the import from selected source and target DB (v9.1/v10)
            foreach (var table in EPFDTables_Group_Level)
            {
                foreach (var ids in GroupsToImport)
                {
                    pvm.Status = String.Format(@"Importing table {0} for grp_id={1}", table, ids);
                    String command = String.Format(@"INSERT INTO {0} SELECT {1} FROM [MS Access;DATABASE={2}].{3} WHERE grp_id={4}", table, stf[table], source, table, ids);
                    if (!(stf[table].Equals("*")))
                        command = String.Format(@"INSERT INTO {0} ({1}) SELECT {2} FROM [MS Access;DATABASE={3}].{4} WHERE grp_id={5}", table, stf[table], stf[table], source, table, ids);
                    if (!DB.ExecuteNonQueryNoParamWrapper(command, target)) {// Works if source system is of same or newer version
                        System.Windows.MessageBox.Show(String.Format(@"Error importing table {0}. Possible cause - source database already contains existing record with the same grp_id={1}", table, ids), "Error");
                        return false;
                    }
                }
            }
            //import e_as_stn records
            foreach (KeyValuePair<int, List<int>> kp in EsToImport)
            {
                pvm.Status = String.Format(@"Importing table e_as_stn for grp_id={0}", kp.Key);
                foreach (int seqNo in kp.Value)
                {
                    // Rows are selected by grp_id and seq_no, so only the earth stations listed
                    // for that group are copied, not every e_as_stn row of the group.
                    String command = String.Format(@"INSERT INTO e_as_stn SELECT {0} FROM [MS Access;DATABASE={1}].e_as_stn WHERE grp_id={2} AND seq_no={3}", stf["e_as_stn"], source, kp.Key, seqNo);
                    if (!(stf["e_as_stn"].Equals("*")))
                        command = String.Format(@"INSERT INTO e_as_stn ({0}) SELECT {1} FROM [MS Access;DATABASE={2}].e_as_stn WHERE grp_id={3} AND seq_no={4}",
                            stf["e_as_stn"], stf["e_as_stn"], source, kp.Key, seqNo);
                    if (!DB.ExecuteNonQueryNoParamWrapper(command, target))
                    {
                        MessageBox.Show(String.Format(@"Error importing table e_as_stn. Possible cause - source database already contains existing record with the same grp_id={0} and seq_no={1}", kp.Key.ToString(), seqNo), "Error");
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Rather than copying groups, this builds one new group per frequency range in items and
        /// writes them to the target in one predefined call after the notice and orbit stage.
        /// </summary>
        public static bool ImportGenerateGroups(WaitViewModel pvm, string source, string target, int ntcId, ObservableCollection<FreqRangeItem> items, ObservableCollection<EPFDPrepare.OrbitItem> orbits)
        {
            // stage1, import notice level, orbits
            if (!ImportNoticeLevelAndOrbits(pvm, source, target, ntcId, orbits))
                return false;
            // source/target field list
            Dictionary<String, String> stf = SelectDBFieldsv10;
            // get all grp_ids of target system ..
            List<int> ids = DB.QueryFile_IENumerableWrapper(DB.GetAllGrpIDs, target, out _).Select(r => r.Field<int>("grp_id")).ToList();
            // start generating new ids beginning 5000 ...
            Dictionary<int, EPFDPrepare.FreqRangeItem> newIds = new Dictionary<int, FreqRangeItem>();
            // Ids are taken by pre-increment, so the first candidate is 5001, and ids already in
            // the target are skipped: with 5001 and 5003 taken, two items get 5002 and 5004. Each
            // new id is also used as e_as_id.
            int gen_id = 5000;
            pvm.Status = "Generating new grp_ids";
            foreach (var item in items)
            {
                while (ids.Contains(++gen_id));
                newIds.Add(gen_id, item);
            }
            // get notice values
            DateTime dt = DateTime.Now;
            // The notice's d_rcv date is used for both d_rcv and d_prot_eff; if no row is found or
            // the date is null, the current time is used.
            DataRow dr = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, source, out _, ntcId).FirstOrDefault();
            if (dr != null)
            {
                if (!dr.IsNull("d_rcv"))
                    dt = dr.Field<DateTime>("d_rcv");
            }
            // generate groups from scratch
            List<DbaxAssignment> assignments = new List<DbaxAssignment>();
            foreach (var item in newIds)
            {
                var grp_id = item.Key;
                pvm.Status = String.Format("Creating group = {0}", grp_id);
                // Bandwidth is the range width times 1000, cut to an int, and the assigned
                // frequency is its midpoint: FreqMin 10700 and FreqMax 10950 give bdwdth 250000
                // and freq_mhz 10825.
                int bdwdth = (int)((item.Value.FreqMax - item.Value.FreqMin) * 1000);
                double freq_mhz = (item.Value.FreqMin + item.Value.FreqMax) / 2.0;
                // Ranges marked "E" get beam EPFDDOWN and every other value gets EPFDUP.
                string beam_name = item.Value.EmiRcp.Equals("E") ? "EPFDDOWN" : "EPFDUP";
                assignments.Add(new DbaxAssignment()
                {
                    grp_id = grp_id,
                    ntc_id = ntcId,
                    beam_name = beam_name,
                    emi_rcp = item.Value.EmiRcp,
                    d_rcv = dt,
                    d_prot_eff = dt,
                    fdg_reg = null,
                    freq_min = item.Value.FreqMin,
                    freq_max = item.Value.FreqMax,
                    bdwdth = bdwdth,
                    seq_no = 1,
                    freq_sym = "M",
                    freq_mhz = freq_mhz,
                    freq_assgn = freq_mhz,
                    stn_cls = "EC",
                    nat_srv = "CP",
                    e_as_id = grp_id,
                    stn_name = "GENERIC",
                    stn_type = "T",
                });
            }
            // write all generated assignments
            DB.ExecuteWritePredefined(assignments, target);
            return true;
        }

        /// <summary>
        /// Runs one mask operation (for example Extract to out_file) through the Dbax32 wrapper for
        /// the given notice and mask. Any exception, or a result with Success false, shows a
        /// message box and yields EPFD_EC_UNKNOWN, so callers only need to compare the result with
        /// EPFD_OKAY.
        /// </summary>
        public static stEpfdStatus EPFD_Masks_Wrapper(uint ntc_id, uint mask_id, String file, string out_file, MaskOperation operation)
        {
            DbaxMask toWrite = new DbaxMask()
            {
                mask_id = mask_id,
                ntc_id = ntc_id,
                out_file = out_file,
                MaskOperation = operation
            };
            string temp = System.IO.Path.GetTempFileName();
            stEpfdStatus rs = stEpfdStatus.EPFD_EC_UNKNOWN;
            try
            {
                DB.LaunchDbax32Wrapper(new JsonTask()
                {
                    DbFile = file,
                    OutFile = temp,
                    Mask = toWrite,
                    Req = RequestType.MaskOperation
                });
                // -- get the results -- 
                JsonQueryOut qout = JsonConvert.DeserializeObject<JsonQueryOut>(File.ReadAllText(temp));
                if (!qout.Success)
                    throw new System.Exception(qout.Message);
                // On success the status returned by the wrapper is passed on unchanged, so it can
                // still be an error code other than EPFD_EC_UNKNOWN.
                rs = qout.EpfdMaskStatus;
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Error running wrapper: " + exc.Message);
                rs = stEpfdStatus.EPFD_EC_UNKNOWN;
            }
            WrapperUtils.SafeDelete(temp);
            WrapperUtils.SafeDelete(temp + ".xml");
            return rs;
        }
        /// <summary>
        /// Deletes the files, then each subfolder recursively, then the folder itself; any
        /// exception is swallowed, so a locked file just leaves part of the folder behind.
        /// </summary>
        private static void DeleteFolder(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in di.GetDirectories())
                {
                    subDirectory.Delete(true);
                }
                di.Delete(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the masks and adds data to MaskData list. Uses the new loading window.
        /// </summary>
        /// <param name="File">Source SNS database path</param>
        /// <param name="working_ntc_id">working notice ID - filer</param>
        /// <returns></returns>

        public static async Task<List<EPFDPrepare.ValErrorItem>> ReadMaskData(string File, int working_ntc_id, bool validate)
        {
            // MaskData is replaced, not cleared, so data from an earlier read is dropped even if
            // this call fails early.
            MaskData = new List<MaskItemDetailed>();
            // get notices from secondary db, regardless of ntc_id
            IEnumerable<DataRow> allMasks = DB.QueryFile_IENumerableWrapper(DB.GetAllMasks, File, out bool openOK, working_ntc_id);
            if (!openOK) return [new ValErrorItem("Fatal", "Error opening mask database. Please, check if it is a correct mask database")];
            // A working_ntc_id of 0 means "take the notice of the first mask returned"; if there
            // are no masks it stays 0 and the check below returns the Fatal item.
            if (working_ntc_id == 0)
            {
                DataRow firstMask = allMasks.FirstOrDefault();
                if (firstMask != null)
                    working_ntc_id = firstMask.Field<int>("ntc_id");
            }
            // get masks of selected notice ...
            IEnumerable<DataRow> ntcMasks = allMasks.Where(r => r.Field<int>("ntc_id").Equals(working_ntc_id));
            if (ntcMasks == null || ntcMasks.Count() == 0)
            {
                return [new ValErrorItem("Fatal", "No masks found of given notice ID")];
            }
            // CREATE TEMP FOLDER
            DateTime dt = DateTime.Now;
            // The folder name joins year, month, day, hour, minute and second without zero padding
            // under the system temp path.
            _tempFolder = String.Format(@"{0}\TMP_{1}{2}{3}_{4}{5}{6}", System.IO.Path.GetTempPath(),
                dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            // -- create temp folder --
            Directory.CreateDirectory(_tempFolder);
            ProgressWaitWindow pww = new ProgressWaitWindow();
            // The reading task is started before ShowDialog, which blocks until ReadMasksAsync
            // closes the window in its finally block; the temp folder is deleted only after that,
            // so the extracted files last just for the read.
            var tsk = ReadMasksAsync(pww, File, ntcMasks, validate);
            pww.ShowDialog();
            await tsk;
            DeleteFolder(_tempFolder);
            return tsk.Result;
        }

        /// <summary>
        /// Extracts each mask of the notice, reads its data and collects the validation messages.
        /// Closes the progress window when done.
        /// </summary>
        private static async Task<List<EPFDPrepare.ValErrorItem>> ReadMasksAsync(ProgressWaitWindow progressWindow, string File, IEnumerable<DataRow> masks_of_ntc, bool validate)
        {
            List<ValErrorItem> messages = new List<ValErrorItem>();
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Any exception inside the loop ends the reading with a Fatal Error item;
                        // the messages and MaskData gathered up to that point are still returned.
                        foreach (DataRow dr in masks_of_ntc)
                        {
                            // The database ids are signed ints, cast to UInt32 as the wrapper call
                            // expects.
                            UInt32 ntc_id = (UInt32)dr.Field<int>("ntc_id");
                            UInt32 mask_id = (UInt32)dr.Field<int>("mask_id");
                            progressWindow.Status = String.Format("Reading mask id no. {0}", mask_id);
                            // -- internal file PATH --
                            String tempMask = String.Format(@"{0}\mask ntc_id {1} mask_id {2}.xml", _tempFolder, ntc_id, mask_id);
                            // delete previous
                            if (System.IO.File.Exists(tempMask))
                                System.IO.File.Delete(tempMask);
                            // Each mask is extracted to its own XML file named by ntc_id and
                            // mask_id; a failed extraction adds a Fatal Error item and skips the
                            // mask, and the loop goes on with the rest.
                            var dbw_rs = EPFD_Masks_Wrapper(ntc_id, mask_id, File, tempMask, MaskOperation.Extract);
                            if (dbw_rs != stEpfdStatus.EPFD_OKAY)
                            {
                                ShowMaskError(dbw_rs, String.Format("Error extracting mask with Mask_id={0} of ntc_id={1}", mask_id, ntc_id));
                                messages.Add(new ValErrorItem("Fatal Error", String.Format("Mask_id {0}: Error extracting mask", mask_id)));
                                continue;
                            }
                            // -- read all important vaules of temp mask file --
                            MaskItemDetailed output = GetMaskData(tempMask, out string readError, validate);
                            // A read error becomes a Fatal Error item, while the mask's own errors
                            // and warnings are listed as Error and Warning items with its mask_id.
                            if (!String.IsNullOrEmpty(readError))
                                messages.Add(new ValErrorItem("Fatal Error", String.Format("Mask_id {0}: {1}.", mask_id, readError)));
                            foreach (string err in output._errors)
                                messages.Add(new ValErrorItem("Error", String.Format("Mask_id {0}: {1}", mask_id, err)));
                            foreach (string warn in output._warnings)
                                messages.Add(new ValErrorItem("Warning", String.Format("Mask_id {0}: {1}", mask_id, warn)));
                            // Only masks with no read error and no errors are added to MaskData;
                            // warnings alone do not exclude a mask.
                            if (String.IsNullOrEmpty(readError) && !output._errors.Any())
                            {
                                MaskData.Add(output);
                                // rename file to alows to show mask
                                String tempMask1 = String.Format(@"{0}\mask ntc_id {1} mask_id {2} {3}-{4} MHz.xml",
                                    _tempFolder, ntc_id, mask_id, output.LowFrequency, output.HighFrequency);
                                try
                                {
                                    // The rename adds the mask's frequency range to the file name;
                                    // if it fails, the mask stays in MaskData under its first
                                    // name.
                                    System.IO.File.Move(tempMask, tempMask1);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch also keeps an exception from escaping Task.Run, so the
                        // awaiting code gets the partial message list instead of a fault.
                        messages.Add(new ValErrorItem("Fatal Error", String.Format("Error reading masks: {0}", ex.Message)));
                    }
                });
            }
            finally
            {
                // Closing in finally ends the modal ShowDialog in ReadMaskData even if the awaited
                // task throws.
                progressWindow.Close();
            }
            return messages;
        }

        /// <summary>
        /// Returns the low and high frequencies of a mask XML file, with null for any value not
        /// found.
        /// </summary>
        public static (double? Low, double? High) GetMaskFrequencies(string xmlFile)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(xmlFile);
                // find mask type
                string mask = null;
                // The mask element is looked for in this order: pfd_mask, then eirp_mask_ss, then
                // eirp_mask_es, and the first one present decides where the attributes are read.
                if (doc.SelectSingleNode("/satellite_system/pfd_mask") != null)
                    mask = "/satellite_system/pfd_mask/@";
                else if (doc.SelectSingleNode("/satellite_system/eirp_mask_ss") != null)
                    mask = "/satellite_system/eirp_mask_ss/@";
                else if (doc.SelectSingleNode("/satellite_system/eirp_mask_es") != null)
                    mask = "/satellite_system/eirp_mask_es/@";
                // A file with none of the three mask elements gives (null, null), as does any load
                // or XPath exception below.
                if (mask == null)
                    return (null, null);
                // read frequencies
                double? fmin = null, fmax = null;
                // The frequencies are the low_freq_mhz and high_freq_mhz attributes of the chosen
                // element; a missing attribute leaves only that side null.
                var nmin = doc.SelectSingleNode(mask + "low_freq_mhz");
                var nmax = doc.SelectSingleNode(mask + "high_freq_mhz");
                // The file's numbers are read in the invariant culture, whatever the system's;
                // an unparsable value yields null rather than an error.
                if (nmin != null && double.TryParse(nmin.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var fmin_)) fmin = fmin_;
                if (nmax != null && double.TryParse(nmax.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var fmax_)) fmax = fmax_;
                return (fmin, fmax);
            }
            catch { return (null, null); }
        }
    }
}
