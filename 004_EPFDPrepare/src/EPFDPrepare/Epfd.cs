/*
 * Copies satellite-network and EPFD study records from a source database into a target database
 * and reports progress through a WaitViewModel. Most copies run as INSERT … SELECT statements on
 * the target connection, which read the source tables through the bracketed DATABASE= prefix.
 * ImportLES clears the target's rows for the affected notices and satellites, then copies geo,
 * notice-level, group and service-class rows, showing a message box for each failure while
 * carrying on. ImportGenerateFromScenario builds fresh groups from an ImportScenario and threads
 * their grp_id map into the EPFD parameter and mask-link writers. The v10 paths copy notice,
 * orbit, group and frequency tables in chunks and keep their error text in ImportV10Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using ExtensionMethods;
using Dbax32wrapper;

namespace EPFDPrepare
{
    // This class contains support methods for EPFD methods.
    public static partial class Epfd
    {
        private const string EpfdMaskTmpAppName = "BRSIS.Capture.EpfdMasks";
        private static string _tempFolder;

        /// <summary>
        /// The relative folder path ends with a backslash, so a file name can be appended to it
        /// directly.
        /// </summary>
        public const string BRSpaceRefFolder = @"PRILATRO\BR_Space_v10.0\RefData\";

        /// <summary>
        /// These are public, static and mutable, so an assignment from any caller replaces them for
        /// every user of Epfd.
        /// </summary>
        public static IEnumerable<DataRow> limits;
        public static IEnumerable<DataRow> limits_full;
        public static List<MaskItemDetailed> MaskData;

        /// <summary>Imports the LES.</summary>
        public static bool ImportLES(WaitViewModel pvm, string source, string target)
        {
            // Returns false only when a database version cannot be read. Every later insert
            // failure is shown in a message box, and the method still returns true.
            var fieldDictionary = new Dictionary<string, string>();

            // First ensure databases are of correct snsversion
            var sourceVer = DB.GetVersionDB(source);
            var targetVer = DB.GetVersionDB(target);
            // A version of zero is taken to mean the version could not be read, and the import
            // stops before anything is deleted.
            if (sourceVer == 0M)
            {
                MessageBox.Show("Cannot retrieve SNS version of source database.", "Error");
                return false;
            }

            if (targetVer == 0M)
            {
                MessageBox.Show("Cannot retrieve SNS version of target database.", "Error");
                return false;
            }

            // The v10 column lists are used for every table, whatever versions were found.
            fieldDictionary = Epfd.SelectDBFieldsv10;

            if (!sourceVer.Equals(targetVer))
            {
                // Only the pair source 10 and target 9.1 passes silently. Any other mismatch, for
                // example source 9.1 and target 10, shows a warning and the import goes on anyway.
                if (!(sourceVer == 10M && targetVer == 9.1M))
                {
                    MessageBox.Show(
                        $"SNS versions of source and target database are different. Source database with version {sourceVer} and target database with version {targetVer}." +
                        "\r\nProgram may not import correctly. Please make sure that both databases are version 8 or 9.");
                }
            }

            pvm.ChangeStatus("Deleting existing entries in e_stn");
            // The target's own assignments give the notices and satellites to clear, so stale rows
            // from an earlier import do not clash with the copied ones.
            var assignments =
                DB.QueryFile_IENumerableWrapper(DB.GetAllLES_NoCheckFreqTable, target, out var _);
            var ntcIds = assignments.Select(r => r.Field<int>("ntc_id")).Distinct().ToList();
            var satNames = assignments.Select(r => r.Field<string>("sat_name")?.Trim()).Distinct().ToList();
            foreach (var id in ntcIds)
            {
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM grp WHERE ntc_id={id}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM e_stn WHERE ntc_id={id}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM e_ant WHERE ntc_id={id}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM freq WHERE ntc_id={id}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM notice WHERE ntc_id={id}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM com_el WHERE ntc_id={id}", target);
            }

            foreach (var sat in satNames)
            {
                // Single quotes are doubled so a name such as A'B becomes the literal 'A''B' and
                // stays valid SQL.
                DB.ExecuteNonQueryNoParamWrapper("DELETE * FROM geo WHERE sat_name='" + sat?.Replace("'", "''") + "'", target);
            }

            var satData = DB.QueryFile_IENumerableWrapper(DB.GetAllLES, source, out var _);
            // Recomputed from the source's satData, so the geo record of every GSO satellite of
            // the source's notices is imported, whether or not the target had it.
            satNames = satData.Select(r => r.Field<string>("sat_name")?.Trim()).Distinct().ToList();
            // Collects the satellites whose geo insert failed. A null name is recorded as an empty
            // string so the join below still works.
            var notGsoSatellites = new List<string>();
            foreach (var sat in satNames)
            {
                pvm.ChangeStatus("Importing GSO satellite '" + sat + "'");
                if (!DB.ExecuteNonQueryNoParamWrapper(
                    $"INSERT INTO geo SELECT {fieldDictionary["geo"]} FROM [MS Access;DATABASE={source}].geo WHERE sat_name='{sat?.Replace("'", "''")}'", target))
                {
                    notGsoSatellites.Add(sat ?? "");
                }
            }

            // One message lists every failed satellite instead of showing one box per satellite.
            if (notGsoSatellites.Any())
            {
                MessageBox.Show($"Error importing records in table 'geo': {String.Join(", ", notGsoSatellites)}." +
                                $" Possible cause - target database already contains existing record with the same sat_name", "Error");
            }
            // Takes each distinct notice of the source rows whose sat_name is non-null and is not
            // USDKA2. The target is cleared again by the source's ntc_ids, which need not match
            // the ones deleted above.
            foreach (var ntcId in satData.Where(r => !r.IsNull("sat_name") && !r.Field<string>("sat_name").Trim().Equals("USDKA2")).Select(r => r.Field<int>("ntc_id")).Distinct().ToList())
            {
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM grp WHERE ntc_id={ntcId}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM e_stn WHERE ntc_id={ntcId}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM e_ant WHERE ntc_id={ntcId}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM freq WHERE ntc_id={ntcId}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM notice WHERE ntc_id={ntcId}", target);
                DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM com_el WHERE ntc_id={ntcId}", target);
                pvm.ChangeStatus($"Importing {ntcId}");
                var showWarning = new List<string>();
                // The five table inserts run independently. A failed table is recorded and the
                // rest are still attempted, so a notice can end up partly imported.
                if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO e_stn SELECT {fieldDictionary["e_stn"]} FROM [MS Access;DATABASE={source}].e_stn WHERE ntc_id={ntcId}", target))
                {
                    showWarning.Add("e_stn");
                }

                if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO notice SELECT {fieldDictionary["notice"]} FROM [MS Access;DATABASE={source}].notice WHERE ntc_id={ntcId}", target))
                {
                    showWarning.Add("notice");
                }

                if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO com_el SELECT {fieldDictionary["com_el"]} FROM [MS Access;DATABASE={source}].com_el WHERE ntc_id={ntcId}", target))
                {
                    showWarning.Add("com_el");
                }

                if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO e_ant SELECT {fieldDictionary["e_ant"]} FROM [MS Access;DATABASE={source}].e_ant WHERE ntc_id={ntcId}", target))
                {
                    showWarning.Add("e_ant");
                }

                if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO freq SELECT {fieldDictionary["freq"]} FROM [MS Access;DATABASE={source}].freq WHERE ntc_id={ntcId}", target))
                {
                    showWarning.Add("freq");
                }

                if (showWarning.Any())
                {
                    MessageBox.Show($"Error importing records in table(s): {String.Join(", ", showWarning)}." +
                                    $" Possible cause - target database already contains existing record with the same ntc_id={ntcId}", "Error");
                }

                bool showWarning2 = false;
                // satData has a row per frequency record, so a group repeated across rows is
                // taken once.
                var groups = satData.Where(r => r.Field<int>("ntc_id") == ntcId).Select(r => r.Field<int>("grp_id")).Distinct().ToList();
                foreach (var grpId in groups)
                {
                    showWarning2 = false;
                    // Groups are copied by grp_id alone, so an existing target group with that id
                    // makes the insert fail.
                    if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO grp SELECT {fieldDictionary["grp"]} FROM [MS Access;DATABASE={source}].grp WHERE grp_id={grpId}", target))
                    {
                        showWarning2 = true;
                    }

                    // showWarning2 is reset for each group, so the message names only the group
                    // whose insert failed.
                    if (showWarning2)
                    {
                        MessageBox.Show($"Error importing table 'grp'. Possible cause - target database already contains existing record with the same grp_id={grpId}", "Error");
                    }

                    // Clearing the group's srv_cls rows first lets a repeated import insert them
                    // again without duplicates. Failures here only go to the console.
                    if (!DB.ExecuteNonQueryNoParamWrapper($"DELETE * FROM srv_cls WHERE grp_id = {grpId}", target))
                    {
                        Console.WriteLine($"Error removing record from 'srv_cls' for grp_id={grpId}");
                        showWarning2 = true;
                    }

                    if (!DB.ExecuteNonQueryNoParamWrapper($"INSERT INTO srv_cls SELECT {fieldDictionary["srv_cls"]} FROM [MS Access;DATABASE={source}].srv_cls WHERE grp_id={grpId}", target))
                    {
                        Console.WriteLine($"Error importing table 'srv_cls'. Possible cause - target database already contains existing record with the same grp_id={grpId}");
                        showWarning2 = true;
                    }
                }
            }

            // True means the versions were readable, not that every insert succeeded.
            return true;
        }

        /// <summary>
        /// Runs four dependent steps in order and stops at the first failure. The grp_id map made
        /// by ImportAssignments is the only link between the new groups and the mask links written
        /// after it.
        /// </summary>
        public static bool ImportGenerateFromScenario(WaitViewModel pvm, string source, string target, int ntcId,
                                                      ImportScenario scenario,
                                                      ObservableCollection<OrbitItem> orbits)
        {
            if (!ImportNoticeLevelAndOrbits(pvm, source, target, ntcId, orbits))
            {
                return false;
            }

            var groups = ImportAssignments(pvm, source, target, ntcId, scenario);
            if (groups == null)
            {
                return false;
            }

            if (!ImportEpfdData(pvm, target, ntcId, scenario))
            {
                return false;
            }

            pvm.Status = "Saving mask tables";
            // Holds the mask ids that some link refers to. Info records for masks with no link are
            // not written.
            var neededMasks = new HashSet<int>(scenario._maskLink.Select(r => r.MaskId));

            // A new list is built so the link records appended below do not change
            // scenario._maskInfo.
            var maskRecords = new List<DbaxMaskRecord>(scenario._maskInfo.Where(r => neededMasks.Contains(r.mask_id)));

            try
            {
                // Both directions must append their link records before the single
                // ExecuteWriteMasks call, which writes Info and link records together.
                AddMaskLnk(scenario, groups, "E", maskRecords, ntcId);
                AddMaskLnk(scenario, groups, "R", maskRecords, ntcId);

                // A false result is turned into an exception so the one catch block handles both
                // kinds of failure.
                if (!DB.ExecuteWriteMasks(maskRecords, target))
                    throw new Exception(DB.LastError);
            }
            catch
            {
                pvm.Status = "Error saving mask tables";
                // The five-second sleep blocks the calling thread while the error status stays on
                // screen.
                Thread.Sleep(5000);
                return false;
            }

            pvm.Status = $"Importing scenario {scenario.ScenarioId} completed";
            Thread.Sleep(5000);
            return true;
        }

        /// <summary>
        /// Returns the new grp_id to frequency-range map, or null when saving the groups or their
        /// minimum elevation fails.
        /// </summary>
        private static Dictionary<int, FreqRangeItem> ImportAssignments(WaitViewModel pvm, string source, string target,
                                                                        int ntcId, ImportScenario scenario)
        {
            var existingGrpIds = DB.QueryFile_IENumerableWrapper(DB.GetAllGrpIDs, target, out var _)
                                   .Select(r => r.Field<int>("grp_id")).ToList();

            // Generate new grp_ids here for transaction, and create records
            var groups = new Dictionary<int, FreqRangeItem>();
            // Ids are tried upward from 5001, skipping any in the target. With 5001 and 5003 taken
            // and three ranges, the ids are 5002, 5004 and 5005. Up ranges are numbered before
            // down ranges.
            var baseGrpId = 5000;

            pvm.Status = $"Generating new grp_ids";
            foreach (var item in scenario.UpFreqRanges)
            {
                // The empty loop body is intended: the pre-increment in the condition advances
                // baseGrpId until a free id is found. The id only grows, so the new ids never
                // repeat each other.
                while (existingGrpIds.Contains(++baseGrpId))
                {
                }

                groups.Add(baseGrpId, item);
            }

            foreach (var item in scenario.DownFreqRanges)
            {
                while (existingGrpIds.Contains(++baseGrpId))
                {
                }

                groups.Add(baseGrpId, item);
            }

            // The current time is used when the source has no receive-date row for the notice or
            // its d_rcv is null.
            var noticeDate = DateTime.Now;
            var dateRows = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, source, out var _, ntcId);
            var firstRow = dateRows.FirstOrDefault();
            if (firstRow != null && !firstRow.IsNull("d_rcv"))
            {
                noticeDate = firstRow.Field<DateTime>("d_rcv");
            }

            var grpRecords = new List<DbaxAssignment>();
            foreach (var kvp in groups)
            {
                var grpId = kvp.Key;
                pvm.Status = $"Creating group = {grpId}";
                // The cast truncates toward zero. For example, a range from 10700 to 10950 gives
                // (250) × 1000 = 250000 and a centre of 10825.
                var bdwdth = (int) ((kvp.Value.FreqMax - kvp.Value.FreqMin) * 1000);
                var centerFreq = (kvp.Value.FreqMin + kvp.Value.FreqMax) / 2;
                // An EmiRcp of "E" gives the EPFDDOWN beam and any other value gives EPFDUP.
                // EmiRcp must not be null, because Equals is called on it.
                var beamName = kvp.Value.EmiRcp.Equals("E") ? "EPFDDOWN" : "EPFDUP";

                grpRecords.Add(new DbaxAssignment
                {
                    grp_id = grpId,
                    ntc_id = ntcId,
                    beam_name = beamName,
                    emi_rcp = kvp.Value.EmiRcp,
                    d_rcv = noticeDate,
                    d_prot_eff = noticeDate,
                    fdg_reg = null,
                    freq_min = kvp.Value.FreqMin,
                    freq_max = kvp.Value.FreqMax,
                    bdwdth = bdwdth,
                    seq_no = 1,
                    freq_sym = "M",
                    freq_mhz = centerFreq,
                    freq_assgn = centerFreq,
                    stn_cls = "EC",
                    nat_srv = "CP",
                    e_as_id = grpId,
                    stn_name = "GENERIC",
                    stn_type = "T"
                });
            }

            try
            {
                // All groups are written in one call. An exception returns null, so no masks or
                // EPFD data are written for them.
                DB.ExecuteWritePredefined(grpRecords, target);
            }
            catch (Exception e)
            {
                pvm.Status = $"Error saving assignments: {e.Message}";
                Thread.Sleep(5000);
                return null;
            }

            // Set the minimum elevation if this info was available from the scenario file
            if (!scenario.HasMinElev)
            {
                pvm.Status = "No minimum elevation specified for the scenario - skipping";
                Thread.Sleep(2000);
            }
            else
            {
                // Every new group gets the same scenario-wide minimum elevation, narrowed to
                // float.
                var elevStatements = new List<GroupItemElev>();
                foreach (var kvp in groups)
                {
                    elevStatements.Add(new GroupItemElev
                    {
                        groupID = kvp.Key,
                        MinElevation = (float) scenario.MinElev
                    });
                }

                try
                {
                    GroupsUpdate(target, elevStatements);
                }
                catch (Exception e)
                {
                    pvm.Status = $"Error saving min elevation information: {e.Message}";
                    Thread.Sleep(5000);
                    return null;
                }
            }

            return groups;
        }

        /// <summary>
        /// Writes three optional parts: NCO ranges, earth-station population and exclusion zone. A
        /// missing part is skipped with a status message. The first save failure returns false and
        /// leaves the earlier parts in place.
        /// </summary>
        private static bool ImportEpfdData(WaitViewModel pvm, string target, int ntcId, ImportScenario scenario)
        {
            if (scenario.NcoRanges == null || !scenario.NcoRanges.Any())
            {
                pvm.Status = "No NCO ranges to import";
                Thread.Sleep(5000);
            }
            else
            {
                var operItems = new List<OperItem>();
                pvm.Status = "Importing NCO ranges";
                foreach (var tuple in scenario.NcoRanges)
                {
                    // Item1 and Item2 become the latitude bounds and Item3 the satellite count of
                    // each range row.
                    operItems.Add(new OperItem
                    {
                        _lat_fr = (float) tuple.Item1,
                        _lat_to = (float) tuple.Item2,
                        _nbr_op_sat = tuple.Item3
                    });
                }

                try
                {
                    OperUpdate(target, ntcId, operItems);
                }
                catch (Exception e)
                {
                    pvm.Status = $"Error saving NCO ranges: {e.Message}";
                    Thread.Sleep(5000);
                    return false;
                }
            }

            if (!scenario.HasPopulation)
            {
                pvm.Status = "No earth station population info specified for the scenario - skipping";
                Thread.Sleep(2000);
            }
            else
            {
                pvm.Status = "Importing earth station population info";
                try
                {
                    PopulationUpdate(target, ntcId, scenario.Distance, scenario.Density, scenario.NbrSatTd);
                }
                catch (Exception e)
                {
                    pvm.Status = $"Error saving earth station population info: {e.Message}";
                    Thread.Sleep(5000);
                    return false;
                }
            }

            if (!scenario.HasExclusionZone)
            {
                pvm.Status = "No exclusion zone specified for the scenario - skipping";
                Thread.Sleep(2000);
            }
            else
            {
                pvm.Status = "Importing exclusion zone information";
                try
                {
                    // The exclusion zone is stored through MethodUpdate with the flag "Y" and the
                    // zone value narrowed to float.
                    MethodUpdate(target, ntcId, "Y", (float) scenario.XZone);
                }
                catch (Exception e)
                {
                    pvm.Status = $"Error saving exclusion zone information: {e.Message}";
                    Thread.Sleep(5000);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each group in the given direction, appends one link record per linked orbit and one
        /// per linked orbit-and-satellite pair, for each matching Info mask in recs.
        /// </summary>
        private static void AddMaskLnk(ImportScenario scenario, Dictionary<int, FreqRangeItem> groups,
                                       string emiRcp, List<DbaxMaskRecord> recs, int ntcId)
        {
            // A direction of "R" gives EIRP_ES masks with Lnk2 records. Anything else gives PFD
            // masks with Lnk1 records.
            var maskType = emiRcp == "R" ? MaskType.EIRP_ES : MaskType.PFD;
            var maskRcType = maskType == MaskType.EIRP_ES ? MaskRecordType.Lnk2 : MaskRecordType.Lnk1;

            foreach (var group in groups.Where(r => r.Value.EmiRcp == emiRcp))
            {
                // seq_no restarts at 1 for each group and counts across all its masks. Mask A on
                // orbits 1 and 2 gets 1 and 2, then mask B on orbit 3 with satellites 5 and 6 gets
                // 3 and 4.
                var seqNo = (short) 1;
                var freqMin = group.Value.FreqMin;
                var freqMax = group.Value.FreqMax;
                // ToList takes a snapshot first, because the loop adds to recs and a live Where
                // over it would throw once the list changes.
                foreach (var rec in recs.Where(r => r.Type == MaskRecordType.Info && r.f_mask == MaskTypeFlag[maskType]).ToList())
                {
                    var maskId = rec.mask_id;
                    // Only the first link with the mask id is used.
                    var link = scenario._maskLink.FirstOrDefault(r => r.MaskId == maskId);
                    if (link == null)
                    {
                        continue;
                    }

                    foreach (var orbit in link.OrbitId)
                    {
                        // Orbit-wide links use -1 for sat_orb_id. The per-satellite links below
                        // fill in the satellite id.
                        var maskLinkRec = new DbaxMaskRecord()
                        {
                            Type = maskRcType,
                            grp_id = group.Key,
                            seq_no = seqNo,
                            ntc_id = ntcId,
                            orb_id = (short) orbit,
                            sat_orb_id = -1,
                            seq_e_as = -1,
                            mask_id = maskId
                        };
                        seqNo++;
                        recs.Add(maskLinkRec);
                    }

                    foreach (var epfdOrbit in link.OrbitSatId)
                    {
                        foreach (var satId in epfdOrbit.Value)
                        {
                            var maskLinkRec = new DbaxMaskRecord()
                            {
                                Type = maskRcType,
                                grp_id = group.Key,
                                seq_no = seqNo,
                                ntc_id = ntcId,
                                orb_id = (short) epfdOrbit.Key,
                                sat_orb_id = (short) satId,
                                seq_e_as = -1,
                                mask_id = maskId
                            };
                            seqNo++;
                            recs.Add(maskLinkRec);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the message of the most recent Fail call. It is reset to null at the start of
        /// ImportV10Common and ImportV9ToV10.
        /// </summary>
        public static string ImportV10Error { get; private set; }

        /// <summary>
        /// Native v10 -> v10 study import. Copies the records for the notice as they are.
        /// </summary>
        public static bool ImportV10AsIs(WaitViewModel pvm, string source, string target, int ntcId,
                                          ObservableCollection<OrbitItem> orbits)
        {
            // After the shared copy, the scenario-level tables are copied with every column for
            // the notice. The method stops at the first table that fails.
            if (!ImportV10Common(pvm, source, target, ntcId, orbits))
            {
                return false;
            }

            foreach (var table in V10Tables_Scenario_Level)
            {
                pvm.Status = "Importing " + table;
                if (!CopyByNtc(source, target, table, "*", ntcId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Native v10 -> v10 study import with scenario generation from the orbit limits.
        /// </summary>
        public static bool ImportV10Generate(WaitViewModel pvm, string source, string target, int ntcId,
                                              ObservableCollection<OrbitItem> orbits)
        {
            // Unlike ImportV10AsIs, scenario tables are not copied. They are generated in the
            // target from the orbit limits, with the source also passed in.
            if (!ImportV10Common(pvm, source, target, ntcId, orbits))
            {
                return false;
            }

            pvm.Status = "Generating scenario";
            return GenerateScenarioFromLimits(target, ntcId, source);
        }

        // Shared for both choices: notice level copy, orbit level copy, assignments.
        private static bool ImportV10Common(WaitViewModel pvm, string source, string target, int ntcId,
                                            ObservableCollection<OrbitItem> orbits)
        {
            // Cleared so a caller never sees the message from an earlier run.
            ImportV10Error = null;

            var srcVer = DB.GetVersionDB(source);
            // An unreadable version of zero is also below 10, so it is rejected here too.
            if (srcVer < 10M)
            {
                return Fail($"Source database is in SNS v{srcVer} format. Native v10 import requires a v10 source.");
            }

            foreach (var table in EPFDTables_Notice_Level)
            {
                pvm.Status = "Importing " + table;
                if (!CopyByNtc(source, target, table, SelectDBFieldsv10[table], ntcId))
                {
                    return false;
                }
            }

            // Only orbits marked Included are copied. With none selected, nothing orbit-level is
            // written, but the notice-level rows copied above stay in the target.
            var orbList = orbits.Where(o => o.Included).Select(o => o.OrbitID).ToList();
            if (orbList.Count == 0)
            {
                return Fail("No orbital planes selected for import.");
            }

            foreach (var table in EPFDTables_Orbit_Level)
            {
                // Chunks of 200 keep each IN list bounded. For example, 450 orbits run as inserts
                // of 200, 200 and 50 ids.
                foreach (var chunk in orbList.ChunkBy(200))
                {
                    pvm.Status = "Importing " + table;
                    // The explicit IS NULL test keeps rows with no act_code, because NULL<>'S' is
                    // not true in SQL and would drop them.
                    if (!DB.ExecuteNonQueryNoParamWrapper(
                        $"INSERT INTO {table} SELECT * FROM [MS Access;DATABASE={source}].{table} WHERE ntc_id={ntcId} AND orb_id IN ({string.Join(",", chunk)})" +
                        $" AND (act_code IS NULL OR act_code<>'S')",
                        target))
                    {
                        return Fail($"Error importing table {table}. {DB.LastError}");
                    }
                }
            }

            pvm.Status = "Importing grp";
            if (!CopyByNtc(source, target, "grp", SelectDBFieldsv10["grp"], ntcId))
            {
                return false;
            }

            pvm.Status = "Importing freq";
            if (!CopyByNtc(source, target, "freq", "*", ntcId))
            {
                return false;
            }

            // Group ids are read from the source. A null result becomes an empty list, and then
            // the two tables below copy nothing.
            var grpIdRows = DB.QueryFile_IENumerableWrapper(
                _ => $"SELECT grp_id FROM grp WHERE ntc_id={ntcId}", source, out _);
            var grpIds = grpIdRows?.Select(r => r.GetIntField("grp_id")).ToList() ?? new List<int>();

            foreach (var table in new[] { "srv_cls", "e_as_stn" })
            {
                foreach (var chunk in grpIds.ChunkBy(200))
                {
                    // Skipping an empty chunk avoids building an empty IN () list, which is not
                    // valid SQL.
                    if (chunk.Count == 0)
                    {
                        continue;
                    }

                    pvm.Status = "Importing " + table;
                    if (!DB.ExecuteNonQueryNoParamWrapper(
                        $"INSERT INTO {table} SELECT * FROM [MS Access;DATABASE={source}].{table} WHERE grp_id IN ({string.Join(",", chunk)})",
                        target))
                    {
                        return Fail($"Error importing table {table}. {DB.LastError}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// V9 -> v10 import. Copies the needed records from the v9 database and writes orbit altitudes,
        /// then generates the scenario from the orbit limits.
        /// </summary>
        public static bool ImportV9ToV10(WaitViewModel pvm, string source, string target, int ntcId,
                                         ObservableCollection<OrbitItem> orbits)
        {
            // Unlike the v10 path, there is no source-version check and no act_code filter.
            // Orbit-level columns are listed explicitly on both sides.
            ImportV10Error = null;

            foreach (var table in EPFDTables_Notice_Level)
            {
                pvm.Status = "Importing " + table;
                // A table with a v9 column mapping uses it. Any other table falls back to the v10
                // column list.
                var fields = V9ToV10Fields.ContainsKey(table) ? V9ToV10Fields[table] : SelectDBFieldsv10[table];
                if (!CopyByNtc(source, target, table, fields, ntcId))
                {
                    return false;
                }
            }

            var orbList = orbits.Where(o => o.Included).Select(o => o.OrbitID).ToList();
            if (orbList.Count == 0)
            {
                return Fail("No orbital planes selected for import.");
            }

            foreach (var table in EPFDTables_Orbit_Level)
            {
                foreach (var chunk in orbList.ChunkBy(200))
                {
                    pvm.Status = "Importing " + table;
                    // The same column list is named in INSERT and SELECT, so the copied columns
                    // line up by name, not by position.
                    if (!DB.ExecuteNonQueryNoParamWrapper(
                        $"INSERT INTO {table} ({SelectoDBOrbitsFieldsv10[table]}) SELECT {SelectoDBOrbitsFieldsv10[table]} FROM [MS Access;DATABASE={source}].{table}" +
                        $" WHERE ntc_id={ntcId} AND orb_id IN ({string.Join(",", chunk)})",
                        target))
                    {
                        return Fail($"Error importing table {table}. {DB.LastError}");
                    }
                }
            }

            pvm.Status = "Writing orbit altitudes";
            // Runs only after the orbit tables are copied, so the altitudes go to the orbits just
            // imported.
            if (!WriteOrbitAltitudesV10(target, ntcId, orbits))
            {
                return false;
            }

            pvm.Status = "Importing grp";
            if (!CopyByNtc(source, target, "grp", SelectDBFieldsv10["grp"], ntcId))
            {
                return false;
            }

            pvm.Status = "Importing freq";
            if (!CopyByNtc(source, target, "freq", "*", ntcId))
            {
                return false;
            }

            var grpIdRows = DB.QueryFile_IENumerableWrapper(_ =>
                $"SELECT grp_id FROM grp WHERE ntc_id={ntcId}", source, out _);
            var grpIds = grpIdRows?.Select(r => r.GetIntField("grp_id")).ToList() ?? new List<int>();

            foreach (var table in new[] { "srv_cls", "e_as_stn" })
            {
                foreach (var chunk in grpIds.ChunkBy(200))
                {
                    if (chunk.Count == 0)
                    {
                        continue;
                    }

                    pvm.Status = "Importing " + table;
                    if (!DB.ExecuteNonQueryNoParamWrapper(
                        $"INSERT INTO {table} SELECT * FROM [MS Access;DATABASE={source}].{table} WHERE grp_id IN ({string.Join(",", chunk)})",
                        target))
                    {
                        return Fail($"Error importing table {table}. {DB.LastError}");
                    }
                }
            }

            pvm.Status = "Generating scenario";
            return GenerateScenarioFromLimits(target, ntcId, source);
        }

        // Writes the altitudes of the included orbits to the target via an UpdateOrbitsV10 request.
        private static bool WriteOrbitAltitudesV10(string target, int ntcId, ObservableCollection<OrbitItem> orbits)
        {
            // One record is built per included orbit, carrying its apogee, perigee and minimum
            // operating height.
            var records = orbits.Where(o => o.Included)
                                .Select(o => new DbaxEpfdOrbit
                                {
                                    apog = o.Apogee,
                                    perig = o.Perigee,
                                    op_ht = o.MinOperatingHeight,
                                    ntc_id = ntcId,
                                    orb_id = o.OrbitID
                                }).ToList();

            // With nothing to write, the wrapper is not launched and the call counts as success.
            if (records.Count == 0)
            {
                return true;
            }

            // The wrapper writes its JSON result to this temporary file, which is read back once
            // the wrapper returns.
            var outPath = System.IO.Path.GetTempFileName();
            try
            {
                DB.LaunchDbax32Wrapper(new JsonTask
                {
                    DbFile = target,
                    OutFile = outPath,
                    Req = RequestType.UpdateOrbitsV10,
                    EpfdOrbits = records
                });

                var result = (JsonQueryOut) Newtonsoft.Json.JsonConvert.DeserializeObject(System.IO.File.ReadAllText(outPath), typeof(JsonQueryOut));
                // A missing result or Success set to false both fail, and the wrapper's message,
                // if any, is kept.
                if (result == null || !result.Success)
                {
                    return Fail($"Error writing orbit altitudes. {result?.Message}");
                }
            }
            catch (Exception e)
            {
                return Fail($"Error writing orbit altitudes. {e.Message}");
            }
            finally
            {
                // The temporary file and its .xml sibling are deleted on success and on failure
                // alike.
                WrapperUtils.SafeDelete(outPath);
                WrapperUtils.SafeDelete(outPath + ".xml");
            }

            return true;
        }

        /// <summary>
        /// Stores the message and returns false, so a caller can report and exit in one return
        /// Fail(...) statement.
        /// </summary>
        private static bool Fail(string message)
        {
            ImportV10Error = message;
            return false;
        }
    }
}
