/*
 * Exercises Result as Form1 uses it: opening a results database through Initiate, filling the run
 * tree, adding results to the comparison table, plotting CDF and limit curves, and computing the
 * margin table. Each test builds its own database from the schema plus ResultsDb.Rows, so runs 1
 * and 2 and results 1, 2 and 3 are fixed. Tests marked DisplayFact draw on a bare form and are
 * skipped without an X display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EPFDResultsView.Tests
{
    /// <summary>Result, called as Form1 calls it.</summary>
    public class ResultTests
    {
        [Fact]
        public void OpeningLoadsRunsAndResultsWithTheirRun()
        {
            string file = ResultsDb.New(ResultsDb.Rows);
            Result result = ResultsDb.Open(null, file);

            // Both runs load, including run 2, which has no results.
            Assert.Equal(new[] { 1, 2 }, result.db.Tables["DTRun"].AsEnumerable().Select(r => Convert.ToInt32(r["run_def_id"])));
            DataRow down = result.db.Tables["DTResults"].Select("[result_id]=1").Single();
            // Result 1 is joined with run 1: epfd_type 'down' shows as "EPFD↓", the software name
            // and incoming notice 100123 come from the run row, and the file it came from is
            // recorded.
            Assert.Equal(new object[] { "EPFD↓", "T", 100123, 90001, 0.04, file },
                new[] { down["EPFD Type"], down["sw_name"], down["IncomingNtc"], down["ExistingNtc"], down["RefBW"], down["db_filename"] });
            // Every result row loads, including result 3, which has no CDF.
            Assert.Equal(3, result.db.Tables["DTResults"].Rows.Count);
        }

        /// <summary>
        /// The empty schema means no file is created at all; the other case is a SQLite file
        /// without the results tables.
        /// </summary>
        public static IEnumerable<object[]> NotResultsDatabases => new[]
        {
            new object[] { "" },
            new object[] { "CREATE TABLE other (id INTEGER);" },
        };

        [Theory]
        [MemberData(nameof(NotResultsDatabases))]
        public void OpeningAMissingOrOtherFileFailsAndKeepsTheLoadedRuns(string schema)
        {
            Result result = ResultsDb.Open(null, ResultsDb.New(ResultsDb.Rows));
            string other = Path.Combine(Path.GetTempPath(), "resview_" + Guid.NewGuid().ToString("N") + ".mdb");
            if (schema != "")
                using (var conn = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + other + ";Pooling=False"))
                {
                    conn.Open();
                    new Microsoft.Data.Sqlite.SqliteCommand(schema, conn).ExecuteNonQuery();
                }

            // As Form1 does, a new file name is set and Initiate is called again on the same
            // Result.
            result.cur_filename = other;
            Assert.False(result.Initiate());
            // The failed open leaves the two runs of the earlier database in place.
            Assert.Equal(2, result.db.Tables["DTRun"].Rows.Count);
        }

        [DisplayFact]
        public void TheTreeHoldsEachRunWithResultsAndItsResultIdsAsLong()
        {
            Form1 form = ResultsDb.FormParts();
            Result result = ResultsDb.Open(form, ResultsDb.New(ResultsDb.Rows));

            result.populateResultsTreeView();

            // Only run 1 has results, so run 2 gets no node.
            TreeNode run = Assert.Single(form.tvmsRuns.Nodes.Cast<TreeNode>());
            Assert.StartsWith("Run 1:", run.Text);
            // The leaves come in the order 2, 1, 3, and their tags are long result ids.
            Assert.Equal(new object[] { 2L, 1L, 3L }, run.Nodes.Cast<TreeNode>().Select(n => n.Tag));
        }

        [Fact]
        public void AddingAnswersAddedAlreadyThereOrNoCdf()
        {
            Result result = ResultsDb.Open(null, ResultsDb.New(ResultsDb.Rows));

            Assert.Equal(Result.ResultStatus.Added, result.AddResult(1));
            Assert.Equal(Result.ResultStatus.AllReadyContains, result.AddResult(1));
            // Result 3 has no CDF rows, so it is refused and the compare table holds only result
            // 1.
            Assert.Equal(Result.ResultStatus.NoCDF, result.AddResult(3));
            DataRow added = Assert.Single(result.db.Tables["DTCompareResults"].AsEnumerable());
            Assert.Equal(0.04, (double)added["RefBW"]);
        }

        [Fact]
        public void TheSameResultOfAnotherDatabaseIsAddedBesideIt()
        {
            string first = ResultsDb.New(ResultsDb.Rows), second = ResultsDb.New(ResultsDb.Rows);
            Result result = ResultsDb.Open(null, first);
            result.AddResult(1);

            result.cur_filename = second;
            // Switching files and reopening keeps the compare table filled from the first
            // database.
            Assert.True(result.Initiate());

            // The same result id from another file counts as new, so both rows stand side by side
            // with their own file names.
            Assert.Equal(Result.ResultStatus.Added, result.AddResult(1));
            Assert.Equal(new[] { first, second }, result.db.Tables["DTCompareResults"].AsEnumerable().Select(r => (string)r["db_filename"]));
        }

        /// <summary>Adds result 1 and plots it, and its limit when asked, as btPlot_Click does.</summary>
        static (Form1, Result) Plot(bool limit, float minx)
        {
            Form1 form = ResultsDb.FormParts();
            string file = ResultsDb.New(ResultsDb.Rows);
            Result result = ResultsDb.Open(form, file);
            result.AddResult(1);
            result.AddResult(2);
            result.resName = new List<string>();
            result.res = new List<List<GP>>();
            // minx is the lower X bound of the curve; AddLimit on result 2 adds nothing because it
            // has no limit rows.
            result.AddPlot(1, file, minx);
            if (limit)
            {
                result.AddLimit(1, file, minx);
                result.AddLimit(2, file, minx);
            }
            return (form, result);
        }

        [DisplayFact]
        public void ThePlottedCdfRunsUpInEpfdWithTheCapAndWithoutZeroPercent()
        {
            (Form1 form, Result result) = Plot(false, -270);

            List<GP> curve = Assert.Single(result.res);
            // The stored CDF is (-300,100), (-190,10), (-170,0.1), (-160,0): the -300 point is
            // raised to minx -270 and the 0% point is dropped, leaving three points.
            Assert.Equal(new[] { (-270.0, 100.0), (-190, 10), (-170, 0.1) }, curve.Select(p => (p.X, p.Y)));
            var series = form.chart1.Series.Single();
            Assert.Equal(result.resName.Single(), series.Name);
            Assert.Equal(curve.Select(p => (p.X, p.Y)), series.Points.Select(p => (p.XValue, p.YValues[0])));
        }

        [DisplayFact]
        public void TheLimitCurveFollowsItsResultAndAResultWithoutLimitAddsNone()
        {
            (Form1 form, Result result) = Plot(true, -270);

            Assert.Equal(2, result.res.Count);
            // The limit points of result 1 all lie above -270, so they come through unchanged.
            Assert.Equal(new[] { (-180.0, 100.0), (-175, 1), (-165, 0.001) }, result.res[1].Select(p => (p.X, p.Y)));
            Assert.Equal("Limit of " + result.resName[0], result.resName[1]);
            Assert.Equal(2, form.chart1.Series.Count);
        }

        [DisplayFact]
        public void TheMarginTableInterpolatesInLogPercentAndIsPositiveWhereTheLimitIsExceeded()
        {
            (Form1 form, Result result) = Plot(true, -270);
            result.CreateDataView();
            // The view columns are added in the order perc, EPFD, Limit, Margin, which the row
            // check below relies on.
            result.dbview.Tables["DTView"].Columns.AddRange(new[] { new DataColumn("perc", typeof(double)), new DataColumn("EPFD", typeof(double)), new DataColumn("Limit", typeof(double)), new DataColumn("Margin", typeof(double)) });

            result.PopulateDiffGridview();

            var rows = result.dbview.Tables["DTView"].AsEnumerable().Select(r => r.ItemArray.Cast<double>().Select(v => Math.Round(v, 3)).ToArray()).ToArray();
            // The limit is linear in log10 of the percentage: at 10%, halfway between (-180,100)
            // and (-175,1), it is -177.5, so the margin is -190 + 177.5 = -12.5; at 0.1%, a third
            // of the way from (-175,1) to (-165,0.001), it is -171.667, so the margin is +1.667;
            // at the limit's 1% point the EPFD lies halfway between -190 and -170, giving -180.
            Assert.Equal(new[]
            {
                new[] { 100, -270, -180, -90.0 },
                new[] { 10, -190, -177.5, -12.5 },
                new[] { 1, -180, -175, -5.0 },
                new[] { 0.1, -170, -171.667, 1.667 },
            }, rows);
        }
    }
}
