using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Data.Sqlite;
using Xunit;

namespace EPFDResultsView.Tests
{
    /// <summary>Results databases made from the shipped schema files, and the form parts Result draws on.</summary>
    internal static class ResultsDb
    {
        /// <summary>
        /// Run 1 with results 1 (CDF and limit), 2 (CDF only) and 3 (no CDF); run 2 without results.
        /// </summary>
        public const string Rows =
            "INSERT INTO run_def (run_date_time, ntc_id, run_type, sw_name) VALUES ('2024-05-01 10:00:00', 100123, 'A22', 'T'), ('2024-05-02 11:00:00', 100124, '97B', 'A');" +
            "INSERT INTO result (run_id, epfd_type, service, ex_ntc_id, freq_used, RefBW, dish_size) VALUES " +
            "(1, 'down', 'FSS', 90001, 11700, 0.04, 0.6), (1, 'up', 'FSS', 90002, 14000, 0.04, 3), (1, 'is', 'FSS', 90003, 29000, 1, 1.2);" +
            "INSERT INTO result_cdf (result_id, epfd, perc) VALUES (1, -300, 100), (1, -190, 10), (1, -170, 0.1), (1, -160, 0), " +
            "(2, -185, 100), (2, -175, 1);" +
            "INSERT INTO result_limit (result_id, epfd, perc) VALUES (1, -180, 100), (1, -175, 1), (1, -165, 0.001);";

        /// <summary>A new database file: the results schema, then sql.</summary>
        public static string New(string sql)
        {
            string file = Path.Combine(Path.GetTempPath(), "resview_" + Guid.NewGuid().ToString("N") + ".mdb");
            string schema = typeof(ResultsDb).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ResultsSchema").Value;
            using (var conn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                conn.Open();
                foreach (string f in schema.Split(';').Append(null))
                    using (var cmd = new SqliteCommand(f == null ? sql : File.ReadAllText(f), conn)) cmd.ExecuteNonQuery();
            }
            return file;
        }

        /// <summary>
        /// A Form1 holding only the chart and the tree that Result fills; it needs an X display.
        /// </summary>
        public static Form1 FormParts()
        {
            var form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            GC.SuppressFinalize(form);
            form.chart1 = new Chart();
            form.tvmsRuns = new MultiSelectTreeview.MultiSelectTreeview();
            return form;
        }

        /// <summary>A Result with cur_filename opened, as Form1.OpenDB leaves it.</summary>
        public static Result Open(Form1 form, string file)
        {
            var result = new Result(form);
            result.cur_filename = file;
            Assert.True(result.Initiate());
            return result;
        }
    }

    /// <summary>A test that draws on WinForms controls, which Mono makes only with an X display (xvfb-run).</summary>
    public sealed class DisplayFactAttribute : FactAttribute
    {
        public DisplayFactAttribute()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                Skip = "needs an X display: run the tests under xvfb-run";
        }
    }
}
