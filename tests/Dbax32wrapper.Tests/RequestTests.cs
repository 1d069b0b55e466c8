/*
 * Tests the wrapper one request at a time on a new srs-schema database. Each test seeds rows
 * directly with Value, sends one JSON task through Run or Sql, then checks the reply's Success
 * flag and reads the tables back with Value. Run serialises the payload into the member the
 * request reads, so the anonymous objects' property names serve as column names. Tests that need a
 * results database or a second srs file as a source make one and pass it as db. ProgramTests
 * starts the executable with no task, or with a missing task file, and checks the printed text.
 */
using System;
using System.Data;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dbax32wrapper.Tests
{
    /// <summary>One task file per request type, run by the wrapper process on a database made from the schema.</summary>
    public class RequestTests
    {
        /// <summary>
        /// A new srs database for each test, because xUnit creates the class afresh for every test.
        /// </summary>
        private readonly string srs = Wrapper.NewDb("srs");

        /// <summary>
        /// A null payload is stored as a JSON null instead of being passed to JToken.FromObject,
        /// and db falls back to the per-test srs file.
        /// </summary>
        private JObject Run(string req, string member, object payload, string db = null) =>
            Wrapper.Run(new JObject { ["Req"] = req, ["DbFile"] = db ?? srs, [member] = payload == null ? null : JToken.FromObject(payload) });

        private JObject Sql(string req, string sql) => Run(req, "SqlString", sql);

        /// <summary>
        /// Goes straight to SQLite through Wrapper.Exec and returns the first column of the first
        /// row. Microsoft.Data.Sqlite returns integers as long, reals as double, text as string and
        /// NULL as DBNull, which is why the checks below use literals such as 2L and 3.5.
        /// </summary>
        private object Value(string sql) => Wrapper.Exec(srs, sql);

        [Fact]
        public void IENumerableRead_answers_and_writes_typed_rows_beside_the_answer()
        {
            Value("INSERT INTO orbit (ntc_id, orb_id, apog) VALUES (7, 2, 500.5)");
            // The task is built here instead of through Run, so the OutFile member that
            // Wrapper.Run adds to this same object can be read afterwards.
            JObject task = new JObject { ["Req"] = "IENumerableRead", ["DbFile"] = srs, ["SqlString"] = "SELECT orb_id, apog FROM orbit WHERE ntc_id=7" };
            JObject reply = Wrapper.Run(task);
            Assert.True((bool)reply["Success"]);
            var ds = new DataSet();
            // The rows are in a second file, the reply path plus .xml. Field<short> and
            // Field<double> succeed only if that file carries the column types along with the
            // values.
            ds.ReadXml((string)task["OutFile"] + ".xml");
            DataRow row = ds.Tables[0].Rows[0];
            Assert.Equal((short)2, row.Field<short>("orb_id"));
            Assert.Equal(500.5, row.Field<double>("apog"));
        }

        [Fact]
        public void A_bad_statement_answers_failure_with_its_message()
        {
            JObject read = Sql("IENumerableRead", "SELECT x FROM no_table");
            Assert.False((bool)read["Success"]);
            // For both the read and the write request, the message must name the missing table.
            Assert.Contains("no_table", (string)read["Message"]);
            JObject write = Sql("NonQueryNoParam", "UPDATE no_table SET a=1");
            Assert.False((bool)write["Success"]);
            Assert.Contains("no_table", (string)write["Message"]);
        }

        [Fact]
        public void NonQueryNoParam_runs_the_access_dialect()
        {
            Value("INSERT INTO grp (grp_id, ntc_id) VALUES (1, 5)");
            Value("INSERT INTO grp (grp_id, ntc_id) VALUES (2, 6)");
            // DELETE * FROM is the Access form of DELETE. It must remove the ntc_id 5 row and
            // leave the row with grp_id 2.
            Assert.True((bool)Sql("NonQueryNoParam", "DELETE * FROM grp WHERE ntc_id=5")["Success"]);
            string source = Wrapper.NewDb("srs");
            Wrapper.Exec(source, "INSERT INTO grp (grp_id, ntc_id, elev_min) VALUES (9, 5, 3.5)");
            // with no target list, Jet matches the selected columns by name
            Assert.True((bool)Sql("NonQueryNoParam", "INSERT INTO grp SELECT ntc_id, elev_min, grp_id FROM [MS Access;DATABASE=" + source + "].grp WHERE ntc_id=5")["Success"]);
            // The kept row 2 plus the copied row 9 makes 2.
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM grp"));
            // 3.5 must be in elev_min of the grp_id 9 row even though elev_min is the second
            // selected column.
            Assert.Equal(3.5, Value("SELECT elev_min FROM grp WHERE grp_id=9 AND ntc_id=5"));
        }

        [Fact]
        public void A_missing_database_is_not_created()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
            JObject reply = Run("NonQueryNoParam", "SqlString", "DELETE FROM grp", missing);
            Assert.False((bool)reply["Success"]);
            // The request must fail, and no file may be left at the path.
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void WritePredefinedAssignments_inserts_the_four_tables()
        {
            // d_rcv and d_prot_eff differ, and freq_mhz 11.5 differs from freq_assgn 11.7, so a
            // value written to the wrong column shows up in the checks below.
            var a = new { grp_id = 5001, ntc_id = 90, beam_name = "B1", emi_rcp = "E", d_rcv = new DateTime(2020, 1, 2), d_prot_eff = new DateTime(2021, 3, 4), freq_sym = "M", freq_mhz = 11.5, freq_assgn = 11.7, freq_min = 10.7, freq_max = 12.7, bdwdth = 2000, stn_cls = "EC", nat_srv = "CP", e_as_id = 77, stn_name = "ES", stn_type = "T" };
            Assert.True((bool)Run("WritePredefinedAssignments", "Assgns", new[] { a })["Success"]);
            // each column takes its own value: the protection date, the assigned frequency, the station id
            Assert.Equal("2021-03-04 00:00:00", Value("SELECT d_prot_eff FROM grp WHERE grp_id=5001"));
            // The freq row is found with seq_no 1 even though the payload has no seq_no member.
            Assert.Equal("2021-03-04 00:00:00", Value("SELECT d_prot_eff FROM freq WHERE grp_id=5001 AND seq_no=1"));
            Assert.Equal(11.7, Value("SELECT freq_assgn FROM freq WHERE grp_id=5001 AND seq_no=1"));
            Assert.Equal("EC", Value("SELECT stn_cls FROM srv_cls WHERE grp_id=5001"));
            Assert.Equal(77L, Value("SELECT e_as_id FROM e_as_stn WHERE grp_id=5001"));
        }

        [Fact]
        public void WriteMaskInformation_writes_every_record_type()
        {
            // One record for each of the five Type values. The Lnk1 record's null sat_orb_id
            // checks that a null is stored as NULL.
            var recs = new object[]
            {
                new { Type = "Info", ntc_id = 90, mask_id = 3, freq_min = 10.7, freq_max = 12.7, f_mask = "P", f_mask_type = "A" },
                new { Type = "Lnk1", grp_id = 5001, seq_no = 1, ntc_id = 90, orb_id = 1, sat_orb_id = (short?)null, mask_id = 3 },
                new { Type = "Lnk2", grp_id = 5001, seq_no = 1, seq_e_as = 2, ntc_id = 90, orb_id = 1, sat_orb_id = (short?)4, mask_id = 3 },
                new { Type = "Lnk1Scen", scen_id = 1, seq_no = 1, ntc_id = 90, orb_id = 2, mask_id = 3 },
                new { Type = "Lnk2Scen", scen_id = 1, seq_no = 1, e_as_id = 8, ntc_id = 90, orb_id = 2, sat_orb_id = (short?)5, mask_id = 3 },
            };
            Assert.True((bool)Run("WriteMaskInformation", "MaskRecs", recs)["Success"]);
            Assert.Equal("A", Value("SELECT f_mask_type FROM mask_info WHERE mask_id=3"));
            // Lnk1 and Lnk1Scen both go to mask_lnk1, which gives two rows for mask 3. Lnk2 and
            // Lnk2Scen share mask_lnk2 and are told apart by grp_id or scen_id.
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM mask_lnk1 WHERE mask_id=3"));
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM mask_lnk1 WHERE sat_orb_id IS NULL AND grp_id=5001"));
            Assert.Equal(2L, Value("SELECT seq_e_as FROM mask_lnk2 WHERE grp_id=5001"));
            Assert.Equal(8L, Value("SELECT e_as_id FROM mask_lnk2 WHERE scen_id=1"));
        }

        [Fact]
        public void WriteResultRecord_returns_each_new_run_id()
        {
            string results = Wrapper.NewDb("results");
            var rec = new { ntc_id = 90, run_type = "9.7B", sw_name = "T", srs_location = "s.mdb" };
            JObject first = Run("WriteResultRecord", "ResultRecord", rec, results);
            JObject second = Run("WriteResultRecord", "ResultRecord", rec, results);
            Assert.True((bool)first["Success"]);
            // Two writes in a row get run ids that differ by one.
            Assert.Equal((int)first["RunId"] + 1, (int)second["RunId"]);
            // run_type '9.7B' is stored without the dot, as '97B'.
            Assert.Equal("97B", Wrapper.Exec(results, "SELECT run_type FROM run_def WHERE run_def_id=" + (int)second["RunId"]));
        }

        [Fact]
        public void UpdateMethod_and_UpdateNonGeo_update_the_notice()
        {
            Value("INSERT INTO non_geo (ntc_id) VALUES (90)");
            // The two requests set different columns of the same non_geo row. f_x_zone is checked
            // after both, so UpdateNonGeo must leave it as 'Y'.
            Assert.True((bool)Run("UpdateMethod", "EpfdMethod", new { ntc_id = 90, f_x_zone = "Y", x_zone = 2.5f })["Success"]);
            Assert.True((bool)Run("UpdateNonGeo", "EpfdDistrib", new { ntc_id = 90, nbr_sat_td = 3, avg_dist = 1.5, density = 0.25 })["Success"]);
            Assert.Equal("Y", Value("SELECT f_x_zone FROM non_geo"));
            Assert.Equal(3L, Value("SELECT nbr_sat_td FROM non_geo"));
            Assert.Equal(0.25, Value("SELECT density FROM non_geo"));
        }

        [Fact]
        public void UpdateSatOper_inserts_rows_without_scenario()
        {
            Assert.True((bool)Run("UpdateSatOper", "EpfdSatOpers", new[] { new { ntc_id = 90, lat_fr = -10f, lat_to = 10f, nbr_op_sat = 4 } })["Success"]);
            // UpdateSatOper rows carry a NULL scen_id, which keeps them apart from scenario rows.
            Assert.Equal(4L, Value("SELECT nbr_op_sat FROM sat_oper WHERE ntc_id=90 AND scen_id IS NULL"));
        }

        [Fact]
        public void UpdateElev_updates_the_group()
        {
            Value("INSERT INTO grp (grp_id, ntc_id) VALUES (5001, 90)");
            // 12.5f is exact as a float, so it reads back as the double 12.5.
            Assert.True((bool)Run("UpdateElev", "EpfdElevs", new[] { new { grp_id = 5001, elev_min = 12.5f } })["Success"]);
            Assert.Equal(12.5, Value("SELECT elev_min FROM grp"));
        }

        [Theory]
        [InlineData("UpdateOrbits", "apog")]
        [InlineData("UpdateOrbitsV10", "apog_km")]
        public void UpdateOrbits_writes_the_altitudes(string req, string column)
        {
            Value("INSERT INTO orbit (ntc_id, orb_id) VALUES (90, 1)");
            // The same payload member apog lands in apog for UpdateOrbits and in apog_km for
            // UpdateOrbitsV10. 1200.0 differs from perig and op_ht, so the value read identifies
            // the source.
            Assert.True((bool)Run(req, "EpfdOrbits", new[] { new { ntc_id = 90, orb_id = 1, apog = 1200.0, perig = 1100.0, op_ht = 1150.0 } })["Success"]);
            Assert.Equal(1200.0, Value("SELECT " + column + " FROM orbit"));
        }

        [Fact]
        public void WriteEpfdParam_replaces_the_scenario_record()
        {
            Value("INSERT INTO epfd_param (ntc_id, scen_id, scen_name) VALUES (90, 1, 'old')");
            Assert.True((bool)Run("WriteEpfdParam", "EpfdParams", new[] { new { ntc_id = 90, scen_id = 1, scen_name = "new", density = 0.5 } })["Success"]);
            // group_concat over all rows gives 'new' alone, so the old row was replaced rather
            // than joined by a second one.
            Assert.Equal("new", Value("SELECT group_concat(scen_name) FROM epfd_param"));
            // x_zone, which the payload leaves out, ends up NULL, so the record is rewritten whole
            // rather than merged.
            Assert.Equal(DBNull.Value, Value("SELECT x_zone FROM epfd_param"));
        }

        [Fact]
        public void WriteEpfdFreq_replaces_the_scenario_ranges()
        {
            // Scenario 1 starts with two ranges, and after the write only the one sent remains.
            Value("INSERT INTO epfd_freq (ntc_id, scen_id, seq_no) VALUES (90, 1, 1), (90, 1, 2)");
            var freqs = new[] { new { ntc_id = 90, scen_id = 1, seq_no = 1, emi_rcp = "E", freq_min = 10.7, freq_max = 12.7 } };
            Assert.True((bool)Run("WriteEpfdFreq", "EpfdFreqs", freqs)["Success"]);
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM epfd_freq"));
        }

        [Fact]
        public void WriteSatOperScen_replaces_the_scenario_rows()
        {
            Value("INSERT INTO sat_oper (ntc_id, scen_id, nbr_op_sat) VALUES (90, 1, 9), (90, 2, 9)");
            Assert.True((bool)Run("WriteSatOperScen", "EpfdSatOpersScen", new[] { new { ntc_id = 90, scen_id = 1, lat_fr = 0f, lat_to = 5f, nbr_op_sat = 2 } })["Success"]);
            // Scenario 1's row becomes 2 and scenario 2's keeps 9. Ordering by scen_id fixes the
            // concatenation as '2,9'.
            Assert.Equal("2,9", Value("SELECT group_concat(nbr_op_sat) FROM (SELECT nbr_op_sat FROM sat_oper ORDER BY scen_id)"));
        }

        [Fact]
        public void DeleteScenario_removes_it_from_the_five_tables_only()
        {
            // Scenarios 1 and 2 go into each of the five tables, ten rows in all.
            foreach (string t in new[] { "epfd_param", "epfd_freq", "sat_oper", "mask_lnk1", "mask_lnk2" })
                Value("INSERT INTO " + t + " (ntc_id, scen_id) VALUES (90, 1), (90, 2)");
            Assert.True((bool)Run("DeleteScenario", "ScenarioDeletes", new[] { new { ntc_id = 90, scen_id = 1 } })["Success"]);
            // Once scenario 1 is gone, each table keeps one row. The four full counts give 4 and
            // mask_lnk2 filtered to scen_id 2 adds 1, for 5.
            Assert.Equal(5L, Value("SELECT (SELECT COUNT(*) FROM epfd_param) + (SELECT COUNT(*) FROM epfd_freq) + (SELECT COUNT(*) FROM sat_oper) + (SELECT COUNT(*) FROM mask_lnk1) + (SELECT COUNT(*) FROM mask_lnk2 WHERE scen_id=2)"));
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void Without_a_task_file_it_prints_the_notice_or_says_the_file_is_missing()
        {
            // With no arguments the program prints its notice text.
            Assert.Contains("database access wrapper", Wrapper.Start());
            // A task path with no file behind it gets a printed message instead of a reply.
            Assert.Contains("doesn't exists", Wrapper.Start(Path.Combine(Path.GetTempPath(), "no_task.json")));
        }
    }
}
