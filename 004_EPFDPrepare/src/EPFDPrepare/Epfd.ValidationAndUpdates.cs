/*
 * Reads one working database file for each ntc_id, checks its EPFD-related data and writes the
 * user's corrections back. Embedded masks are base64 zip blobs. Each one is unpacked to a
 * temporary XML file, has its ids read and is stored in a mask DB. Errors are collected per mask
 * instead of stopping the run. GetLimitsData must run before ValidateGroups, because it fills the
 * shared limits rows whose frequency ranges select the groups. Each Validate method reads rows
 * through DB, fills caller-owned collections or ref values and returns one ValErrors code; the
 * matching Update method sends the edited values to the dbax wrapper as a JSON task and reads the
 * wrapper's result back from a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Dbax32wrapper;

namespace EPFDPrepare
{
    public static partial class Epfd
    {
        /// <summary>
        /// Counts the embedded EPFD masks stored for ntcId in the source file.
        /// </summary>
        public static int CountEmbeddedEpfdMasks(string sourceFile, int ntcId)
        {
            // A failed query and a query with no rows both give 0, so callers cannot tell a read
            // error from an absent mask.
            IEnumerable<DataRow> seqs = DB.QueryFile_IENumerableWrapper(DB.GetEpfdMaskTmpInfo, sourceFile, out bool ok1, ntcId);
            if (!ok1 || seqs == null)
                return 0;
            return seqs.Count();
        }

        /// <summary>
        /// Extracts the embedded EPFD masks stored for ntcId in the source file and stores
        /// each of them in the mask DB at targetMaskDb.
        /// </summary>
        /// <returns>Number of masks successfully imported, plus a human-readable
        /// error list where each entry names the seq_no (and mask_id where known) and what
        /// failed so the user can tell which embedded mask broke.</returns>
        public static (int imported, List<string> errors) ExtractEmbeddedEpfdMasks(
            string sourceFile, int ntcId, string targetMaskDb, IProgress<string> progress = null)
        {
            // Each sequence adds exactly one entry to either imported or errors, so imported plus
            // errors.Count is the number of sequences handled so far.
            List<string> errors = new List<string>();
            int imported = 0;

            // A failed read returns zero imports with an empty error list, which looks the same as
            // a file with no embedded masks.
            IEnumerable<DataRow> seqsResult = DB.QueryFile_IENumerableWrapper(DB.GetEpfdMaskTmpInfo, sourceFile, out bool ok, ntcId);
            if (!ok || seqsResult == null)
                return (0, errors);

            // The seq_no list is built before the loop and outside its try, so a seq_no that
            // cannot be converted throws to the caller instead of becoming an error entry.
            List<int> seqs = seqsResult.Select(r => Convert.ToInt32(r["seq_no"])).ToList();

            foreach (int seq in seqs)
            {
                // The counter is 1-based: with 5 sequences of which 2 are already handled, this
                // report reads 'Extracting mask 3 of 5'.
                progress?.Report($"Extracting mask {imported + errors.Count + 1} of {seqs.Count}");

                // Declared outside the try so that the finally block can delete the temporary XML
                // however the iteration ends.
                string xmlFile = null;
                try
                {
                    IEnumerable<DataRow> contentResult = DB.QueryFile_IENumerableWrapper(DB.GetEpfdMaskTmpContent, sourceFile, out bool ok2, ntcId, seq);
                    if (!ok2 || contentResult == null || !contentResult.Any())
                    {
                        errors.Add($"seq_no {seq}: could not read content.");
                        continue;
                    }

                    // Only the first content row is used; any further rows for the same seq_no are
                    // ignored.
                    string base64 = contentResult.First()["content"]?.ToString();
                    if (string.IsNullOrEmpty(base64))
                    {
                        errors.Add($"seq_no {seq}: empty content.");
                        continue;
                    }

                    // Null covers bad base64, a payload that is not a zip and an empty archive;
                    // all three are reported with the same message.
                    xmlFile = ExtractMaskXmlFromContent(base64);
                    if (xmlFile == null)
                    {
                        errors.Add($"seq_no {seq}: content is not a valid mask archive.");
                        continue;
                    }

                    // The ntc_id inside the XML is discarded. Only mask_id comes from the file,
                    // and the ntcId argument is used for every later step.
                    if (!ReadMaskIds(xmlFile, out int _, out int maskId))
                    {
                        errors.Add($"seq_no {seq}: could not read mask_id/ntc_id from the extracted XML.");
                        continue;
                    }

                    // The mask_id read from the XML and the caller's ntcId are passed here with
                    // -1, -1 and null; the same pair is then the key for the store call below.
                    ModifyMask(xmlFile, ntcId, maskId, -1, -1, null);

                    // Both ids are cast to uint for the wrapper. Only EPFD_OKAY counts as an
                    // import; any other status is written into the error text through its enum
                    // name.
                    stEpfdStatus status = EPFD_Masks_Wrapper((uint)ntcId, (uint)maskId, targetMaskDb, xmlFile, MaskOperation.Store);
                    if (status == stEpfdStatus.EPFD_OKAY)
                        imported++;
                    else
                        errors.Add($"mask_id {maskId} (seq_no {seq}): store failed ({status}).");
                }
                catch (Exception ex)
                {
                    // Any exception in one sequence, including one from extraction or from the
                    // store call, becomes a single error entry, and the loop moves on to the next
                    // seq_no.
                    errors.Add($"seq_no {seq}: {ex.Message}");
                }
                finally
                {
                    // Runs on success, after each continue that follows extraction and on
                    // exceptions, so no temporary XML outlives its iteration.
                    if (xmlFile != null)
                        WrapperUtils.SafeDelete(xmlFile);
                }
            }

            return (imported, errors);
        }

        /// <summary>
        /// Decodes base64 text into an in-memory zip archive and writes one entry to a new
        /// temporary file, returning its path or null; the caller owns and deletes that file.
        /// </summary>
        private static string ExtractMaskXmlFromContent(string base64Content)
        {
            byte[] bytes;
            try
            {
                // Malformed base64 is turned into a null result rather than an exception.
                bytes = Convert.FromBase64String(base64Content);
            }
            catch
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream(bytes))
            {
                ZipArchive archive;
                try
                {
                    // A byte array that is not a readable zip archive also gives null.
                    archive = new ZipArchive(ms, ZipArchiveMode.Read);
                }
                catch
                {
                    return null;
                }

                using (archive)
                {
                    // An entry whose name ends in .xml, matched case-insensitively, is preferred;
                    // otherwise the first entry of any name is used, so a single-entry archive
                    // works whatever its extension.
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                                          ?? archive.Entries.FirstOrDefault();
                    // An archive with no entries yields null.
                    if (entry == null)
                        return null;

                    string tempXmlFile = GetTempFileName("xml");
                    // Errors from writing the entry are not caught here; they reach the catch
                    // block in ExtractEmbeddedEpfdMasks.
                    entry.ExtractToFile(tempXmlFile, overwrite: true);
                    return tempXmlFile;
                }
            }
        }

        /// <summary>
        /// Returns true only when the root ntc_id attribute and a mask_id attribute both exist and
        /// parse as integers; the outputs stay 0 otherwise, including on any load or XPath
        /// exception.
        /// </summary>
        private static bool ReadMaskIds(string xmlFile, out int ntcId, out int maskId)
        {
            ntcId = 0;
            maskId = 0;
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(xmlFile);
                XmlNode root = xml.SelectSingleNode("/satellite_system/@ntc_id");
                string maskIdPath = null;
                // The first mask element found decides the path, checked in the order pfd_mask,
                // eirp_mask_ss, eirp_mask_es. If that element has no mask_id, the result is false
                // even when a later element type has one.
                if (xml.SelectSingleNode("/satellite_system/pfd_mask") != null)
                    maskIdPath = "/satellite_system/pfd_mask/@mask_id";
                else if (xml.SelectSingleNode("/satellite_system/eirp_mask_ss") != null)
                    maskIdPath = "/satellite_system/eirp_mask_ss/@mask_id";
                else if (xml.SelectSingleNode("/satellite_system/eirp_mask_es") != null)
                    maskIdPath = "/satellite_system/eirp_mask_es/@mask_id";

                if (maskIdPath == null || root == null)
                    return false;

                XmlNode maskNode = xml.SelectSingleNode(maskIdPath);
                if (maskNode == null)
                    return false;

                // The second parse runs only if the first succeeds, because && short-circuits; a
                // failed parse leaves its output at 0.
                return int.TryParse(root.Value, out ntcId) && int.TryParse(maskNode.Value, out maskId);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first existing path of the two locations, or null when neither holds the
        /// file.
        /// </summary>
        private static string GetLimitsDB()
        {
            // First, check if the file exists in %CommonApplicationData% (C:\ProgramData) under
            // ITU\BR_Space_v<release>\RefData\ (~same folder as Application and SAWSIM). Then
            // check if the file exists in the current directory (~same folder as EPFD).
            string dbpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BRSpaceRefFolder, $"EPFD_limits_RES85_WRC23.mdb");
            if (File.Exists(dbpath))
                return dbpath;

            dbpath = AppDomain.CurrentDomain.BaseDirectory + $"\\EPFD_limits_RES85_WRC23.mdb";
            if (File.Exists(dbpath))
                return dbpath;

            return null;
        }

        /// <summary>
        /// Fills the shared limits and limits_full rows. It prefers limitsDb when that names an
        /// existing file and falls back to the file found by GetLimitsDB.
        /// </summary>
        public static void GetLimitsData(string limitsDb)
        {
            // Both are cleared first, so rows from an earlier call never survive a failed load.
            limits = null;
            limits_full = null;

            // If a db is specified and exists, use it
            if (!string.IsNullOrEmpty(limitsDb) && File.Exists(limitsDb))
            {
                limits = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformation, limitsDb, out bool ok1);
                limits_full = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformationDetail, limitsDb, out bool ok2);
                // When either query on the given file fails, the user is told and the method goes
                // on to the fallback file instead of returning.
                if (!ok1 || !ok2)
                    System.Windows.MessageBox.Show($"Cannot find or read '{limitsDb}' database.", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                    return;
            }

            // Check BR_Space db directory
            string work = GetLimitsDB();
            if (string.IsNullOrEmpty(work) || !File.Exists(work))
            {
                System.Windows.MessageBox.Show($"Cannot find or read 'EPFD_limits_RES85_WRC23.mdb' database. Exiting.", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Shutdown does not stop this method, so it returns here before the queries.
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Any rows read by a failed first attempt are replaced here by the fallback's results.
            limits = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformation, work, out bool ok3);
            limits_full = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformationDetail, work, out bool ok4);
            // A failed fallback read shows the error and asks the application to shut down; limits
            // and limits_full keep whatever the queries returned.
            if (!ok3 || !ok4)
            {
                System.Windows.MessageBox.Show($"Cannot find or read 'EPFD_limits_RES85_WRC23.mdb' database. Exiting.", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Adds to data every group whose frequency range overlaps a limits range for the same link
        /// direction. It then reports GroupsMinElevationMissing if any group in data lacks a
        /// minimum elevation.
        /// </summary>
        public static ValErrors ValidateGroups(string file, int ntc_id, ObservableCollection<GroupItemElev> data)
        {
            ValErrors error = ValErrors.GroupsOk;

            // Each limits row is reduced to min, max and a link letter: up becomes R and every
            // other direction becomes E. Distinct drops rows that repeat all three values, so each
            // range is queried only once.
            foreach (var limit in limits.Select(row => new { min = row.Field<double>("min"), max = row.Field<double>("max"), link = (row.Field<string>("link_direction").Equals("up") ? "R" : "E") }).Distinct().ToList())
            {
                double min = limit.min;
                double max = limit.max;
                string link = limit.link;

                IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetGroupsByFreqOverlap, file, out bool ok, ntc_id, min, max, link);

                if (result != null)
                {
                    foreach (var grp in result)
                    {
                        // A group that matches several limits ranges, or that is already in data
                        // from an earlier call, is added only once, matched by GroupID.
                        if (!(data.AsEnumerable().Where(row => row.GroupID == grp.Field<int>("grp_id"))).Any())
                        {
                            data.Add(new GroupItemElev {
                                groupID = grp.Field<int>("grp_id"),
                                beamName = grp.Field<string>("beam_name"),
                                emiRcp = grp.Field<string>("emi_rcp"),
                                minElevation = (grp.IsNull("elev_min") ? null : grp.Field<float?>("elev_min")),
                                freqMin = grp.Field<double>("freq_min"),
                                freqMax = grp.Field<double>("freq_max")
                            });
                        }
                    }
                }
            }

            // Quick pre-elevation validation
            if (data.Any(r => r.MinElevation == null))
                error = ValErrors.GroupsMinElevationMissing;

            // GroupsOk holds only when no item in data has an empty minimum elevation, and that
            // includes items that were in data before this call.
            return error;
        }

        /// <summary>
        /// Reads f_x_zone and x_zone from the system's non_geo row into method and angle, and
        /// returns the last problem found in that row.
        /// </summary>
        public static ValErrors ValidateMethod(string file, int ntc_id, ref string method, ref float angle)
        {
            ValErrors error = ValErrors.MethodOk;

            IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool ok, "non_geo", ntc_id);
            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading non_geo table. Problem with the working database.", "Error");
                // After a read failure, method and angle are left as the caller passed them.
                error = ValErrors.DBFailure;
            }

            if (error == ValErrors.MethodOk)
            {
                // method is reset before the rows are checked, so a missing f_x_zone leaves it
                // empty and it fails the Y/N test.
                method = "";
                if (result == null || result.Count() == 0)
                {
                    error = ValErrors.Non_Geo_Not_exist;
                }
                else
                {
                    // Only the first non_geo row is read. The flag is upper-cased, so y and n
                    // pass.
                    if (!result.First().IsNull("f_x_zone"))
                        method = result.First().Field<string>("f_x_zone").ToUpper();

                    if (!method.Equals("Y") && !method.Equals("N"))
                        error = ValErrors.MethodInvalid;

                    // This check runs after the flag check and overwrites its code, so a row with
                    // both a bad flag and no x_zone reports MethodNoExclusionAngle. angle keeps
                    // the caller's value when x_zone is null.
                    if (result.First().IsNull("x_zone"))
                        error = ValErrors.MethodNoExclusionAngle;
                    else
                        angle = result.First().Field<float>("x_zone");
                }
            }

            return error;
        }

        /// <summary>
        /// Sends the method flag and exclusion angle for ntc_id to the dbax wrapper, which writes a
        /// JSON result to a temporary file that is read back here.
        /// </summary>
        public static void MethodUpdate(string file, int ntc_id, string method, float angle)
        {
            // User requested update so, send request to the dbaxwrapper and apply changes to the table
            DbaxEpfdMethod epfdMethod = new DbaxEpfdMethod
            {
                f_x_zone = method,
                x_zone = angle,
                ntc_id = ntc_id
            };

            // Image the db location is different from where we read record from
            string outfile = Path.GetTempFileName();
            try
            {
                // The wrapper gets the output path and writes its JsonQueryOut there. If that file
                // is empty or unreadable, reading or using retVal throws, and the catch reports it
                // like a failure status.
                DB.LaunchDbax32Wrapper(new JsonTask { DbFile = file, OutFile = outfile, Req = RequestType.UpdateMethod, EpfdMethod = epfdMethod });
                var retVal = JsonConvert.DeserializeObject<JsonQueryOut>(System.IO.File.ReadAllText(outfile));
                if (!retVal.Success)
                    throw new Exception(retVal.Message);
            }
            catch (Exception e)
            {
                // Errors are shown to the user and not rethrown, so callers cannot tell whether
                // the update took effect.
                System.Windows.MessageBox.Show("Error running wrapper: " + e.Message);
            }
            // Cleanup runs after both outcomes, and the .xml companion of the temporary path is
            // deleted too.
            WrapperUtils.SafeDelete(outfile);
            WrapperUtils.SafeDelete(outfile + ".xml");
        }

        /// <summary>
        /// Fills avg_dist, density, nbr_sat_td and num_es_ex from the system's non_geo row and
        /// returns one code. Later findings overwrite earlier ones, except a missing density, which
        /// returns at once.
        /// </summary>
        public static ValErrors ValidatePopulation(string file, int ntc_id, ref double avg_dist, ref double density, ref int nbr_sat_td, ref double num_es_ex)
        {
            ValErrors error = ValErrors.PopulationOk;

            IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool ok, "non_geo", ntc_id);

            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading non_geo table. Problem with the working database.", "Error");
                return ValErrors.DBFailure;
            }

            IEnumerable<DataRow> result2 = DB.QueryFile_IENumerableWrapper(DB.GetMaskLink2, file, out ok, ntc_id);
            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading non_geo table. Problem with the working database.", "Error");
                return ValErrors.DBFailure;
            }

            // The mask link result is checked before the non_geo rows, so a system missing both
            // reports PopulationNoUplink.
            if (result2 == null || result2.Count() == 0)
                return ValErrors.PopulationNoUplink;

            if (result == null || result.Count() == 0)
                return ValErrors.Non_Geo_Not_exist;

            // A missing value leaves the ref argument at the caller's value, and the checks below
            // use that value.
            if (!result.First().IsNull("nbr_sat_td"))
                nbr_sat_td = result.First().Field<short>("nbr_sat_td");
            else
                error = ValErrors.PopulationNoNbrSatTD;

            if (!result.First().IsNull("avg_dist"))
                avg_dist = result.First().Field<float>("avg_dist");
            else
                error = ValErrors.PopulationNoAvgDist;

            // Density is needed for the estimate below, so a missing density returns immediately
            // and discards any earlier code.
            if (result.First().IsNull("density"))
                return ValErrors.PopulationNoDensity;
            else
                density = result.First().Field<double>("density");

            // Sanity check 1
            if (avg_dist == 0 && density > 1)
                error = ValErrors.PopulationDensityHigh;

            // Sanity check 2, calc max number of non-geo satellites
            double as_sq = (avg_dist * avg_dist) * density;
            // This equals π·1e6·density whenever avg_dist is non-zero. For example, avg_dist 10
            // and density 0.0005 give as_sq 0.05 and num_es_ex about 1570.8, above 1000, so the
            // result is PopulationUnrealistic; density 0.0002 gives about 628.3 and passes. With
            // avg_dist 0 the result is infinity times zero, which is NaN and fails the > 1000
            // test, so only the first sanity check covers that case.
            num_es_ex = (Math.PI * 1e6) / (avg_dist * avg_dist) * as_sq;

            if (num_es_ex > 1000)
                error = ValErrors.PopulationUnrealistic;

            return error;
        }

        /// <summary>
        /// Sends the distribution values for ntc_id to the dbax wrapper as an UpdateNonGeo task;
        /// error reporting and cleanup of the temporary file work as in MethodUpdate.
        /// </summary>
        public static void PopulationUpdate(string file, int ntc_id, double avg_dist, double density, int nbr_sat_td)
        {
            // User requested update so, send request to the dbaxwrapper and apply changes to the table
            var dis = new DbaxEpfdDistrib
            {
                avg_dist = avg_dist,
                density = density,
                nbr_sat_td = nbr_sat_td,
                ntc_id = ntc_id
            };

            // Image the db location is different from where we read record from
            string outfile = Path.GetTempFileName();
            try
            {
                DB.LaunchDbax32Wrapper(new JsonTask { DbFile = file, OutFile = outfile, Req = RequestType.UpdateNonGeo, EpfdDistrib = dis });
                var retVal = JsonConvert.DeserializeObject<JsonQueryOut>(System.IO.File.ReadAllText(outfile));
                if (!retVal.Success)
                    throw new Exception(retVal.Message);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error running wrapper: " + e.Message);
            }
            WrapperUtils.SafeDelete(outfile);
            WrapperUtils.SafeDelete(outfile + ".xml");
        }

        /// <summary>
        /// Appends one OperItem per sat_oper row to data, then checks that the latitude bands are
        /// complete, correctly ordered, non-overlapping and together span -90 to 90.
        /// </summary>
        public static ValErrors ValidateOper(string file, int ntc_id, ObservableCollection<OperItem> data)
        {
            ValErrors error = ValErrors.OperOk;

            IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool ok, "sat_oper", ntc_id);

            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading sat_oper table. Problem with the working database.", "Error");
                return ValErrors.DBFailure;
            }

            if (result == null || result.Count() == 0)
                return ValErrors.OperNoRecords;

            foreach (var row in result)
            {
                // data is not cleared first, so items already in it take part in every check
                // below.
                data.Add(new OperItem
                {
                    _lat_fr = (row.IsNull("lat_fr") ? null : row.Field<float?>("lat_fr")),
                    _lat_to = (row.IsNull("lat_to") ? null : row.Field<float?>("lat_to")),
                    _nbr_op_sat = (row.IsNull("nbr_op_sat") ? null : (int?)row.Field<Int16>("nbr_op_sat")),
                });
            }

            // Sat coverage validation
            List<Tuple<float, float>> table = new List<Tuple<float, float>>();

            // A missing satellite count is reported before any missing latitude.
            if (data.Any(row => row._nbr_op_sat == null))
                return ValErrors.OperMissingSat;

            // White ranges validation
            if (data.Any(row => row._lat_to == null))
                return ValErrors.OperWhiteRanges;

            if (data.Any(row => row._lat_fr == null))
                return ValErrors.OperWhiteRanges;

            foreach (OperItem row in data)
            {
                // The nullable bounds are cast only after the checks above have returned on any
                // missing value.
                Tuple<float, float> item = new Tuple<float, float>((float)row._lat_fr, (float)row._lat_to);

                // A band whose lower bound is above its upper bound fails; equal bounds pass this
                // test.
                if (item.Item1 > item.Item2)
                    return ValErrors.OperWrongOrder;

                // Check for overlaping ranges first
                for (var i = 0; i < table.Count; i++)
                {
                    // Two bands overlap when each starts below the other's end. The second clause
                    // repeats the first with the roles swapped. The third catches identical bands,
                    // including equal zero-width ones that the strict comparisons miss. Bands that
                    // only touch, such as -90..0 and 0..90, do not count as overlapping.
                    if ((table[i].Item2 > item.Item1 && table[i].Item1 < item.Item2) || (item.Item2 > table[i].Item1 && item.Item1 < table[i].Item2) || (item.Item1.Equals(table[i].Item1) && item.Item2.Equals(table[i].Item2)))
                        return ValErrors.OperOverlap;
                }
                // Every item adds one band, and result had at least one row, so table is non-empty
                // when the first and last bands are read below.
                table.Add(item);
            }

            // Sort ascendingly 
            table.Sort((x, y) => x.Item2.CompareTo(y.Item2));

            // Check -90/90 range
            if (table[0].Item1 > -90 || table[table.Count() - 1].Item2 < 90)
                return ValErrors.OperWhiteRanges;

            // Check for whole range
            for (int i = 0; i < table.Count() - 1; i++)
            {
                // After sorting by upper bound, bands that do not overlap are also in order of
                // lower bound, so a gap shows as one band ending below the start of the next. For
                // example, -90..-10 followed by 0..90 reports OperWhiteRanges, while -90..0 and
                // 0..90 pass.
                if (table[i].Item2 < table[i + 1].Item1)
                    return ValErrors.OperWhiteRanges;
            }

            // OperOk is returned only when the bands are complete, ordered and disjoint, start at
            // or below -90, end at or above 90, and leave no gap between them.
            return error;
        }

        /// <summary>
        /// Replaces all sat_oper rows of ntc_id with the given items: the old rows are deleted by
        /// SQL, the new ones are inserted through the dbax wrapper, and the previous rows are
        /// written back if the insert fails.
        /// </summary>
        public static void OperUpdate(string file, int ntc_id, IList<OperItem> data)
        {
            // Let's first check that all required data is there
            if (data.Any(row => row._nbr_op_sat == null || row._lat_fr == null || row._lat_to == null))
            {
                // When any item has an empty field, nothing in the database is changed.
                System.Windows.MessageBox.Show("Empty values present in the table. No update is possible.", "Error");
                return;
            }

            // The present rows are kept, to be written back if the new ones cannot be written (an
            // empty value comes back as 0)
            List<DbaxEpfdSatOper> old = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool _, "sat_oper", ntc_id)?
                .Select(r => new DbaxEpfdSatOper { lat_fr = r.Field<float?>("lat_fr") ?? 0, lat_to = r.Field<float?>("lat_to") ?? 0, nbr_op_sat = r.Field<short?>("nbr_op_sat") ?? 0, ntc_id = ntc_id }).ToList();

            // First delete everything for this particular system from sat_oper table
            if (old == null || !DB.ExecuteNonQueryNoParamWrapper($"DELETE FROM sat_oper WHERE ntc_id={ntc_id}", file))
            {
                // If the current rows could not be read, nothing is deleted, because there would
                // be no snapshot to restore.
                System.Windows.MessageBox.Show($"Error deleting records from sat_oper table.", "Error writing data", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

             // Than attempt to insert all new records
            List<DbaxEpfdSatOper> sa = new List<DbaxEpfdSatOper>();
            foreach (OperItem row in data)
            {
                // Each item becomes one wrapper record for ntc_id; the casts from nullable values
                // cannot fail, because items with empty fields made the method return earlier.
                sa.Add(new DbaxEpfdSatOper
                {
                    lat_fr = (float)row._lat_fr,
                    lat_to = (float)row._lat_to,
                    nbr_op_sat = (int)row._nbr_op_sat,
                    ntc_id = ntc_id
                });
            }

            // Image the db location is different from where we read record from
            string outfile = Path.GetTempFileName();
            try
            {
                DB.LaunchDbax32Wrapper(new JsonTask { DbFile = file, OutFile = outfile, Req = RequestType.UpdateSatOper, EpfdSatOpers = sa });
                var retVal = JsonConvert.DeserializeObject<JsonQueryOut>(System.IO.File.ReadAllText(outfile));
                if (!retVal.Success)
                    throw new Exception(retVal.Message);
            }
            catch (Exception e)
            {
                // The rows written before the failure give way to the old ones, so no data is lost
                DB.ExecuteNonQueryNoParamWrapper($"DELETE FROM sat_oper WHERE ntc_id={ntc_id}", file);
                // The restore sends the snapshot taken before the delete, using the same task type
                // and output path as the failed insert.
                DB.LaunchDbax32Wrapper(new JsonTask { DbFile = file, OutFile = outfile, Req = RequestType.UpdateSatOper, EpfdSatOpers = old });
                System.Windows.MessageBox.Show("Error running wrapper: " + e.Message);
            }
            // Cleanup runs whether the insert succeeded or the restore path was taken.
            WrapperUtils.SafeDelete(outfile);
            WrapperUtils.SafeDelete(outfile + ".xml");
        }

        /// <summary>
        /// Sends each group's minimum elevation, matched by grp_id, to the dbax wrapper. Unlike
        /// OperUpdate, nothing is deleted first and no rollback is attempted.
        /// </summary>
        public static void GroupsUpdate(string file, IList<GroupItemElev> data)
        {
            // Let's first check that all required data is there
            if (data.Any(row => row.MinElevation == null))
            {
                System.Windows.MessageBox.Show("Empty values present in the table. No update is possible.", "Error");
                return;
            }

            // Than attempt to insert all new records
            List<DbaxEpfdElev> sa = new List<DbaxEpfdElev>();
            foreach (GroupItemElev row in data)
            {
                // The cast from the nullable elevation relies on the empty-value check above.
                sa.Add(new DbaxEpfdElev
                {
                    elev_min = (float)row.MinElevation,
                    grp_id = row.GroupID
                });
            }

            // Image the db location is different from where we read record from
            string outfile = Path.GetTempFileName();
            try
            {
                DB.LaunchDbax32Wrapper(new JsonTask { DbFile = file, OutFile = outfile, Req = RequestType.UpdateElev, EpfdElevs = sa });
                var retVal = JsonConvert.DeserializeObject<JsonQueryOut>(System.IO.File.ReadAllText(outfile));
                if (!retVal.Success)
                    throw new Exception(retVal.Message);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error running wrapper: " + e.Message);
            }
            WrapperUtils.SafeDelete(outfile);
            WrapperUtils.SafeDelete(outfile + ".xml");
        }

        /// <summary>
        /// Checks each orbit row of ntc_id field by field and adds an OrbitErrorItem to errors for
        /// each problem, then checks that the phase rows cover every satellite of each plane.
        /// </summary>
        public static ValErrors ValidateOrbit(string file, int ntc_id, ObservableCollection<OrbitErrorItem> errors)
        {
            ValErrors error = ValErrors.OperOk;

            IEnumerable<DataRow> result = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out bool ok, ntc_id);
            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading Orbit table. Problem with the working database.", "Error");
                return ValErrors.DBFailure;
            }

            IEnumerable<DataRow> result2 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out ok, "phase", ntc_id);
            if (!ok)
            {
                System.Windows.MessageBox.Show("Error reading Phase table. Problem with the working database.", "Error");
                return ValErrors.DBFailure;
            }

            // Both queries must succeed before either emptiness check runs, and missing orbits are
            // reported before missing phases.
            if (result == null || result.Count() == 0)
                return ValErrors.OrbitNoOrbitRecords;

            if (result2 == null || result2.Count() == 0)
                return ValErrors.OrbitNoPhaseRecords;

            // Let's validate all the parameters one by one
            foreach (DataRow row in result)
            {
                // f_stn_keep is given and correct
                if (row.IsNull("f_stn_keep") || (!row.Field<string>("f_stn_keep").ToUpper().Equals("Y") && !row.Field<string>("f_stn_keep").ToUpper().Equals("N")))
                { 
                    // A null flag, or any value other than Y or N ignoring case, is one error; the
                    // station keeping period is checked only when the flag is Y.
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "f_stn_keep (station keeping flag, A.4.b.6.c) is not given or not equal to Y or N")); 
                }
                // Station_keeping value(s) is/are given in STN_KEEP table(not checked if those values make sense)
                else if (row.Field<string>("f_stn_keep").ToUpper().Equals("Y"))
                {
                    // All four rpt_prd parts must be present; their values are not checked.
                    if (row.IsNull("rpt_prd_dd") || row.IsNull("rpt_prd_hh") || row.IsNull("rpt_prd_mm") || row.IsNull("rpt_prd_ss"))
                    {
                        errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "Station keeping (A.4.b.6.c) is used but station keep period value is not fully defined."));
                    }
                }

                if (row.IsNull("op_ht") || row.IsNull("op_ht_exp"))
                {
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "op_ht or op_ht_exp (minimum transmitting altitude, A.4.b.4.f) is not given"));
                }

                // f_precess is given and correct
                if (row.IsNull("f_precess") || (!row.Field<string>("f_precess").ToUpper().Equals("Y") && !row.Field<string>("f_precess").ToUpper().Equals("N")))
                {
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "f_precess (precession flag, A.4.b.6.e) is not given or not equal to Y or N"));
                }
                // precession flag is Y => precession exists
                else if (row.Field<string>("f_precess").ToUpper().Equals("Y") && row.IsNull("precession"))
                {
                    // A Y flag requires a precession value; an N flag needs none.
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "Precession is used (A.4.b.6.e) but precession value is not defined."));
                }

                if (row.IsNull("perig_arg"))
                {
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "Argument of perigee (perig_arg, A.4.B.5.c) is not given. Should be 0 as default value"));
                }

                if (row.IsNull("long_asc"))
                {
                    errors.Add(new OrbitErrorItem(row.Field<Int16>("orb_id"), "Longitude of ascending node (long_asc, A.4.B.6.g) is not given."));
                }
            }


            // Check that Phase table has data for all the satellites in the orbital planes (number of satellites given)
            foreach (DataRow orbit in result)
            {
                Int16 orb_id = orbit.Field<Int16>("orb_id");
                int sat_num_in_plane = orbit.Field<Int16>("nbr_sat_pl");
                // Counts this orbit's phase rows that have a non-null phase_ang and compares the
                // count with nbr_sat_pl. An orbit with nbr_sat_pl 4 and three phase angles adds
                // one error; surplus phase rows are not flagged.
                if (result2.Where(row => row.Field<Int16>("orb_id").Equals(orb_id) && !row.IsNull("phase_ang")).Count() < sat_num_in_plane)
                {
                    errors.Add(new OrbitErrorItem(orb_id, "Phase table does not contain phase angles for all the satellites in the plane."));
                }
            }

            // The code becomes OrbitErrors whenever errors has any entry, including entries the
            // caller added before this call.
            if (errors.Count() > 0)
                error = ValErrors.OrbitErrors;

            return error;
        }
    }
}
