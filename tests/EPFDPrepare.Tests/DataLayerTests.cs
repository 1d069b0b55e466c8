/*
 * Tests the program's query and write methods end to end on databases built from the shipped
 * schemas with Srs.NewDb and seeded with Srs.Exec. Rows are checked with Field<T> in the types the
 * callers read. Queries go through QueryFile_IENumerableWrapper, which takes a query member and
 * its arguments and reports success in an out flag. When a query fails it returns null, and
 * LastError holds the message. The test that sets Epfd's static limits clears them in finally.
 * Sharing the "Epfd limits" collection keeps xUnit from running these tests in parallel with the
 * other classes that set that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Dbax32wrapper;
using Xunit;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// EPFDPrepare's data layer: each request leaves the program through Dbax32wrapper.exe, on
    /// databases made from the shipped schemas, and its rows come back typed as the callers read them.
    /// </summary>
    [Collection("Epfd limits")]
    public class DataLayerTests
    {
        [Theory]
        [InlineData("srs,srs_common,srs_v9", "9.1")]
        [InlineData("srs,srs_common,srs_v10", "10")]
        [InlineData("limits", "0")]
        public void VersionIsTheOneTheDatabaseRecords(string schemas, string version)
        {
            // The schemas are applied in the listed order. The expected text is parsed with the
            // invariant culture, so '9.1' is read the same under any thread culture.
            Assert.Equal(decimal.Parse(version, System.Globalization.CultureInfo.InvariantCulture), DB.GetVersionDB(Srs.NewDb(schemas.Split(','))));
        }

        [Fact]
        public void NativeV10ImportRefusesAV9Source()
        {
            // A v9 source makes the native v10 import return false and set ImportV10Error.
            Assert.False(Epfd.ImportV10AsIs(new WaitViewModel(), Srs.V9(), Srs.V10(), 101, new ObservableCollection<OrbitItem>()));
            Assert.Equal("Source database is in SNS v9.1 format. Native v10 import requires a v10 source.", Epfd.ImportV10Error);
        }

        [Fact]
        public void NonGsoNoticeListHasEachNoticeOfNonGeo()
        {
            string db = Srs.V9();
            // Notice 102 is inserted before 101.
            Srs.Exec(db, "INSERT INTO non_geo (ntc_id, sat_name) VALUES (102, 'BETA'); INSERT INTO non_geo (ntc_id, sat_name) VALUES (101, 'ALPHA')");

            var rows = DB.QueryFile_IENumerableWrapper(DB.GetNonGEO, db, out bool ok);

            Assert.True(ok);
            // The list comes back ordered by ntc_id, with ntc_id as an int.
            Assert.Equal(new[] { "101 ALPHA", "102 BETA" }, rows.Select(r => r.Field<int>("ntc_id") + " " + r.Field<string>("sat_name")));
        }

        [Fact]
        public void OrbitsComeBackAsTheImportWizardReadsThem()
        {
            string db = Srs.V10();
            // The argument 101 must filter out the row for notice 999, which is why Single() is
            // used.
            Srs.Exec(db, "INSERT INTO orbit (ntc_id, orb_id, apog_km, perig_km, op_ht_km, inclin_ang, long_asc, nbr_sat_pl) " +
                         "VALUES (101, 2, 1200.5, 1100, 1000, 53.25, 10, 40); " +
                         "INSERT INTO orbit (ntc_id, orb_id) VALUES (999, 1)");

            DataRow row = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, db, out bool ok, 101).Single();

            Assert.True(ok);
            // orb_id comes back as short, apog_km and op_ht_km as double, inclin_ang and long_asc
            // as float, and nbr_sat_pl as int. perig_arg was never inserted and reads as null.
            Assert.Equal((short)2, row.Field<Int16>("orb_id"));
            Assert.Equal(1200.5, row.Field<double>("apog_km"));
            Assert.Equal(1000, row.Field<double>("op_ht_km"));
            Assert.Equal(53.25f, row.Field<float>("inclin_ang"));
            Assert.True(row.IsNull("perig_arg"));
            Assert.Equal(10f, row.Field<float>("long_asc"));
            Assert.Equal(40, row.Field<int>("nbr_sat_pl"));
        }

        [Fact]
        public void FailedQueryGivesNoRowsAndTheWrapperMessage()
        {
            // A limits-only database has no orbit table. The query fails, rows is null rather than
            // empty, and LastError names the table.
            var rows = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, Srs.NewDb("limits"), out bool ok, 101);

            Assert.False(ok);
            Assert.Null(rows);
            Assert.Contains("orbit", DB.LastError);
            // A write against the same kind of database returns false.
            Assert.False(DB.ExecuteNonQueryNoParamWrapper("DELETE FROM orbit WHERE ntc_id=1", Srs.NewDb("limits")));
        }

        [Fact]
        public void MaskLinksAreSavedAndReadBackByGroup()
        {
            string db = Srs.V9();
            // The Lnk1 rows use orb_id -1 with no sat_orb_id, and orb_id 3 with sat_orb_id 2. The
            // Lnk2 row points at mask 8, which has no Info record.
            var records = new List<DbaxMaskRecord>
            {
                new DbaxMaskRecord { Type = MaskRecordType.Info, ntc_id = 101, mask_id = 7, freq_min = 10.7, freq_max = 12.75, f_mask = "P", f_mask_type = "A" },
                new DbaxMaskRecord { Type = MaskRecordType.Lnk1, grp_id = 5001, seq_no = 1, ntc_id = 101, orb_id = -1, mask_id = 7 },
                new DbaxMaskRecord { Type = MaskRecordType.Lnk1, grp_id = 5001, seq_no = 2, ntc_id = 101, orb_id = 3, sat_orb_id = 2, mask_id = 7 },
                new DbaxMaskRecord { Type = MaskRecordType.Lnk2, grp_id = 5002, seq_no = 1, seq_e_as = 4, ntc_id = 101, orb_id = 3, mask_id = 8 },
            };

            // LastError is the assertion message, so a failed write shows the wrapper's text.
            Assert.True(DB.ExecuteWriteMasks(records, db), DB.LastError);

            DataRow info = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, db, out bool ok, "mask_info", 101).Single();
            Assert.Equal((7, "P", 10.7), (info.Field<int>("mask_id"), info.Field<string>("f_mask"), info.Field<double>("freq_min")));
            var links1 = DB.QueryFile_IENumerableWrapper(DB.GetMaskLink1, db, out bool ok1, 101).ToList();
            // Convert.ToInt32 accepts whatever integer type mask_id comes back as. A null
            // sat_orb_id prints as '-'.
            Assert.Equal(new[] { "5001 7 -1 -", "5001 7 3 2" }, links1.Select(r =>
                $"{r.Field<int>("grp_id")} {Convert.ToInt32(r["mask_id"])} {r.Field<short>("orb_id")} {(r.IsNull("sat_orb_id") ? "-" : r.Field<short>("sat_orb_id").ToString())}"));
            DataRow link2 = DB.QueryFile_IENumerableWrapper(DB.GetMaskLink2, db, out bool ok2, 101).Single();
            // seq_e_as and orb_id come back as short.
            Assert.Equal((5002, (short)4, (short)3), (link2.Field<int>("grp_id"), link2.Field<short>("seq_e_as"), link2.Field<short>("orb_id")));
        }

        [Fact]
        public void V10ScenarioIsSavedLoadedAndDeleted()
        {
            string db = Srs.V10();
            // Each field gets a distinct value, so each loaded value can be matched to its column.
            var s = new ScenarioEdit { ScenarioId = 1, ScenarioName = "Main", NbrSatTd = 2, Density = 0.5, AvgDist = 100, FXZone = "Y", XZone = 10.5, MinElev = 5 };
            s.DownFreqRanges.Add(new FreqRangeEdit { FreqMin = 10700, FreqMax = 12750, EmiRcp = "E" });
            s.UpFreqRanges.Add(new FreqRangeEdit { FreqMin = 14000, FreqMax = 14500, EmiRcp = "R" });
            s.NcoRanges.Add(new NcoRangeEdit { LatFr = -90, LatTo = 90, NbrOpSat = 3 });

            Assert.True(Epfd.SaveScenario(db, 101, s), Epfd.ScenarioError);

            ScenarioEdit loaded = Epfd.LoadScenarios(db, 101).Single();
            // Loaded values are nullable, and ScenarioId is a short.
            Assert.Equal(((short)1, "Main", (int?)2, (double?)0.5, (double?)100, "Y", (double?)10.5, (double?)5), (loaded.ScenarioId, loaded.ScenarioName, loaded.NbrSatTd, loaded.Density, loaded.AvgDist, loaded.FXZone, loaded.XZone, loaded.MinElev));
            Assert.Equal((10700.0, 12750.0), (loaded.DownFreqRanges.Single().FreqMin, loaded.DownFreqRanges.Single().FreqMax));
            Assert.Equal("R", loaded.UpFreqRanges.Single().EmiRcp);
            Assert.Equal((-90.0, 90.0, 3), (loaded.NcoRanges.Single().LatFr, loaded.NcoRanges.Single().LatTo, loaded.NcoRanges.Single().NbrOpSat));
            // With scenario 1 saved, NextScenId gives 2.
            Assert.Equal(2, Epfd.NextScenId(db, 101));

            // Saved without downlink and NCO ranges, the scenario's old rows of both go.
            s.DownFreqRanges.Clear();
            s.NcoRanges.Clear();
            Assert.True(Epfd.SaveScenario(db, 101, s), Epfd.ScenarioError);
            loaded = Epfd.LoadScenarios(db, 101).Single();
            Assert.Empty(loaded.DownFreqRanges);
            // The uplink range is still in the edit, so it survives the second save.
            Assert.Single(loaded.UpFreqRanges);
            Assert.Empty(loaded.NcoRanges);

            // Deleting removes the scenario with its mask links.
            Assert.True(DB.ExecuteWriteMasks(new List<DbaxMaskRecord> { new DbaxMaskRecord { Type = MaskRecordType.Lnk1Scen, ntc_id = 101, scen_id = 1, seq_no = 1, orb_id = -1, mask_id = 7 } }, db), DB.LastError);
            // The Lnk1Scen record links mask 7 to scenario 1. It shows up as one assigned down
            // mask before the delete and none after it.
            Assert.Single(DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown, db, out bool _, 101, (short)1));
            Assert.True(Epfd.DeleteScenario(db, 101, 1), Epfd.ScenarioError);
            Assert.Empty(Epfd.LoadScenarios(db, 101));
            Assert.Empty(DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown, db, out bool _, 101, (short)1));
        }

        [Fact]
        public void LimitsComeBackAsBandsAndAsDetailRows()
        {
            string db = Srs.NewDb("limits");
            // Two down rows share the 10700-11700 band, and only one of them has a valid_from. The
            // up band has a single row.
            Srs.Exec(db, "INSERT INTO epfd_limits VALUES (10700, 11700, 'down', 40, 'Article 22', NULL); " +
                         "INSERT INTO epfd_limits VALUES (10700, 11700, 'down', 40, 'No. 9.7B', '2025-01-01 00:00:00'); " +
                         "INSERT INTO epfd_limits VALUES (14000, 14500, 'up', 40, 'Article 22', NULL)");

            var bands = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformation, db, out bool ok1).ToList();
            var detail = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformationDetail, db, out bool ok2).ToList();

            // The band query merges the two rows with the same range into one, giving two bands.
            // The detail query keeps all three rows.
            Assert.Equal(new[] { "down 10700-11700 40", "up 14000-14500 40" }, bands.Select(r =>
                $"{r.Field<string>("link_direction")} {r.Field<double>("min")}-{r.Field<double>("max")} {r.Field<int>("rf_band_wdth")}"));
            Assert.Equal(3, detail.Count);
            // The valid_from text comes back as a DateTime.
            Assert.Equal(new DateTime(2025, 1, 1), detail.Single(r => !r.IsNull("valid_from")).Field<DateTime>("valid_from"));
            Assert.Equal("No. 9.7B", detail.Single(r => !r.IsNull("valid_from")).Field<string>("rr_reference"));

            // The shipped database gives a group in 10.7-11.7 GHz its 40 kHz down limit.
            string srs = Srs.V9();
            // A notice with one E group and one frequency row, both spanning 10700-11700.
            Srs.Exec(srs, "INSERT INTO notice (ntc_id, d_rcv, ntf_rsn) VALUES (101, '2020-05-01 00:00:00', 'N'); " +
                          "INSERT INTO grp (grp_id, ntc_id, emi_rcp, freq_min, freq_max) VALUES (1, 101, 'E', 10700, 11700); " +
                          "INSERT INTO freq (grp_id, ntc_id, seq_no, freq_min, freq_max) VALUES (1, 101, 1, 10700, 11700)");
            try
            {
                // Epfd.GetLimitsData's reads; the method itself names WPF types, which Mono cannot load.
                string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EPFD_limits_RES85_WRC23.mdb");
                // Fills Epfd's static limits from the shipped limits file.
                // CreateApplicableGroupMasks is called afterwards with these set.
                Epfd.limits = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformation, shipped, out ok1);
                Epfd.limits_full = DB.QueryFile_IENumerableWrapper(DB.GetLimitsInformationDetail, shipped, out ok2);
                // The down limit found for the group is rf_band_wdth 40 over 10700-11700.
                var limit = Epfd.CreateApplicableGroupMasks(srs, 101).Single(l => l.direction == "down");
                Assert.Equal((40, 10700.0, 11700.0), (limit.rf_band_wdth, limit.lim_freq_min, limit.lim_freq_max));
            }
            finally
            {
                // Cleared even when an assertion fails, so later tests in the collection start
                // with no limits.
                Epfd.limits = Epfd.limits_full = null;
            }
        }

        [Fact]
        public void GeneratedGroupsAreWrittenOnceAndARepeatThrows()
        {
            string db = Srs.V9();
            var groups = new List<DbaxAssignment> { new DbaxAssignment
            {
                grp_id = 5001, ntc_id = 101, beam_name = "EPFDDOWN", emi_rcp = "E", d_rcv = new DateTime(2020, 5, 1), d_prot_eff = new DateTime(2020, 5, 1),
                freq_min = 10700, freq_max = 12750, bdwdth = 2050000, seq_no = 1, freq_sym = "M", freq_mhz = 11725, freq_assgn = 11725,
                stn_cls = "EC", nat_srv = "CP", e_as_id = 5001, stn_name = "GENERIC", stn_type = "T"
            } };

            // The first write of group 5001 completes without throwing.
            DB.ExecuteWritePredefined(groups, db);

            DataRow grp = DB.QueryFile_IENumerableWrapper(DB.GetAllGroups, db, out bool ok, 101).Single();
            Assert.Equal((5001, "EPFDDOWN", "E", 10700.0, 12750.0), (grp.Field<int>("grp_id"), grp.Field<string>("beam_name"), grp.Field<string>("emi_rcp"), grp.Field<double>("freq_min"), grp.Field<double>("freq_max")));
            // elev_min is not in the record, so it stays null.
            Assert.True(grp.IsNull("elev_min"));
            // The record's d_rcv comes back through GetGrpIdsFromNotice.
            Assert.Equal(new DateTime(2020, 5, 1), DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, db, out ok, 101).Single().Field<DateTime>("d_rcv"));
            // Writing the same ids a second time throws.
            Assert.ThrowsAny<Exception>(() => DB.ExecuteWritePredefined(groups, db));
        }

        [Fact]
        public void ResultRecordGetsTheNextRunId()
        {
            string db = Srs.NewDb("results");
            var record = new DbaxResultRecord { ntc_id = 101, run_type = "Article 22", sw_name = "T", srs_location = "srs.mdb" };

            // Run ids come back through the out parameter, and two writes in a row differ by one.
            Assert.True(DB.ExecuteResultRecord(record, db, out int first), DB.LastError);
            Assert.True(DB.ExecuteResultRecord(record, db, out int second), DB.LastError);
            Assert.Equal(first + 1, second);
        }
    }
}
