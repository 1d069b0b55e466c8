using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace EPFDResultsView
{
    /// <summary>
    /// A point of a plotted curve: X is the EPFD level (dBW/m^2 in the reference bandwidth), Y the
    /// percentage of time it is exceeded.
    /// </summary>
    public class GP
    {
        public double X;
        public double Y;
    }

    /// <summary>
    /// The data behind Form1: the runs and results of the open results database (DTRun,
    /// DTResults), the results added for comparison (DTCompareResults, from any number of
    /// databases), the curves of the last plot and their difference table (DTView).
    /// </summary>
    public class Result
    {
        public enum ResultStatus { Added, NoCDF, AllReadyContains }

        /// <summary>
        /// A result with its run. "EPFD Type" and db_filename are added after reading.
        /// </summary>
        const string ResultsSql = "SELECT r.result_id, r.run_id, d.sw_name, d.run_type, d.ntc_id AS IncomingNtc, r.ex_ntc_id AS ExistingNtc, " +
                                  "r.ex_ntc_id, r.epfd_type, r.service, r.freq_used, r.RefBW, r.dish_size, r.beamwidth, r.gain_pattern, " +
                                  "r.worst_es_lat, r.worst_es_long, r.worst_gso_long FROM result AS r INNER JOIN run_def AS d ON r.run_id = d.run_def_id " +
                                  "ORDER BY r.run_id, r.result_id";

        static readonly Dictionary<string, string> DirSymbols = new Dictionary<string, string>() { { "up", "↑" }, { "down", "↓" }, { "is", "↔" } };

        readonly Form1 form;
        public string cur_filename;
        public DataSet db;
        public DataSet dbview;
        public List<string> resName = new List<string>();
        public List<List<GP>> res = new List<List<GP>>();

        /// <summary>
        /// Runs before the form's InitializeComponent, so the form's controls are not touched here.
        /// </summary>
        public Result(Form1 form)
        {
            this.form = form;
            CreateDataTables();
        }

        static string ConnectionString(string file)
        {
            return @"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + file;
        }

        /// <summary>
        /// Empties DTRun, DTResults and DTCompareResults.
        /// </summary>
        public void CreateDataTables()
        {
            db = new DataSet();
            db.Tables.Add("DTRun");
            db.Tables.Add("DTResults");
            db.Tables.Add("DTCompareResults");
        }

        /// <summary>
        /// Loads the runs and results of cur_filename into DTRun and DTResults. On failure the
        /// tables keep what they held and false is returned.
        /// </summary>
        public bool Initiate()
        {
            DataTable runs = new DataTable("DTRun");
            DataTable results = new DataTable("DTResults");
            using (OleDbConnection DB = new OleDbConnection(ConnectionString(cur_filename)))
            {
                try
                {
                    DB.Open();
                    using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter("SELECT * FROM run_def ORDER BY run_def_id", DB)) { dataAdapter.Fill(runs); }
                    using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(ResultsSql, DB)) { dataAdapter.Fill(results); }
                }
                catch (Exception e)
                {
                    // Without a form (Result used alone) the caller only sees false.
                    if (form != null)
                        MessageBox.Show("Cannot read results database " + cur_filename + ":\r\n" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (DB.State != ConnectionState.Closed) { DB.Close(); }
            }
            results.Columns.Add("EPFD Type", typeof(string)).SetOrdinal(results.Columns["epfd_type"].Ordinal + 1);
            results.Columns.Add("db_filename", typeof(string));
            foreach (DataRow r in results.Rows)
            {
                string dir = r["epfd_type"] as string ?? "";
                r["EPFD Type"] = "EPFD" + (DirSymbols.ContainsKey(dir) ? DirSymbols[dir] : " " + dir);
                r["db_filename"] = cur_filename;
            }
            db.Tables.Remove("DTRun");
            db.Tables.Remove("DTResults");
            db.Tables.Add(runs);
            db.Tables.Add(results);
            return true;
        }

        /// <summary>
        /// Fills the form's tree with one node per run that has results, and under it one leaf per
        /// result, whose Tag is the result_id as a long.
        /// </summary>
        public void populateResultsTreeView()
        {
            TreeView tv = form.tvmsRuns;
            tv.BeginUpdate();
            tv.Nodes.Clear();
            foreach (DataRow run in db.Tables["DTRun"].Rows)
            {
                DataRow[] results = db.Tables["DTResults"].Select("[run_id]=" + run["run_def_id"], "[EPFD Type], result_id");
                if (results.Length == 0)
                    continue;
                TreeNode rn = new TreeNode(String.Format("Run {0}: {1:yyyy-MM-dd HH:mm}, notice {2}, {3}, software {4}",
                    run["run_def_id"], run["run_date_time"], run["ntc_id"], run["run_type"], run["sw_name"]));
                foreach (DataRow r in results)
                {
                    TreeNode n = new TreeNode(String.Format("{0} result {1}: {2}, existing notice {3}, {4} MHz, dish {5} m",
                        r["EPFD Type"], r["result_id"], r["service"], r["ex_ntc_id"], r["freq_used"], r["dish_size"]));
                    n.Tag = Convert.ToInt64(r["result_id"]);
                    rn.Nodes.Add(n);
                }
                tv.Nodes.Add(rn);
            }
            tv.EndUpdate();
        }

        /// <summary>
        /// Adds the result of the open database to DTCompareResults unless it is there already or
        /// the database holds no CDF for it.
        /// </summary>
        public ResultStatus AddResult(long id)
        {
            DataTable results = db.Tables["DTResults"];
            DataTable compare = db.Tables["DTCompareResults"];
            DataRow row = results.AsEnumerable().First(r => Convert.ToInt64(r["result_id"]) == id);
            string file = (string)row["db_filename"];
            if (compare.AsEnumerable().Any(r => Convert.ToInt64(r["result_id"]) == id && (string)r["db_filename"] == file))
                return ResultStatus.AllReadyContains;
            int points;
            using (OleDbConnection DB = new OleDbConnection(ConnectionString(file)))
            {
                DB.Open();
                OleDbCommand cmd = new OleDbCommand("SELECT COUNT(*) FROM result_cdf WHERE result_id = ?", DB);
                cmd.Parameters.Add("@result_id", OleDbType.Integer).Value = Convert.ToInt32(id);
                points = Convert.ToInt32(cmd.ExecuteScalar());
                DB.Close();
            }
            if (points == 0)
                return ResultStatus.NoCDF;
            if (compare.Columns.Count == 0)
                foreach (DataColumn c in results.Columns)
                    compare.Columns.Add(c.ColumnName, c.DataType);
            compare.ImportRow(row);
            return ResultStatus.Added;
        }

        /// <summary>
        /// Plots the CDF of the result and appends it to res and resName.
        /// </summary>
        public void AddPlot(long resultId, string dbFilename, float minx)
        {
            List<GP> curve = ReadCurve("result_cdf", resultId, dbFilename, minx);
            AddSeries(Describe(resultId, dbFilename), curve);
        }

        /// <summary>
        /// Plots the limit that applies to the result and appends it to res and resName. A result
        /// without limit points adds nothing.
        /// </summary>
        public void AddLimit(long resultId, string dbFilename, float minx)
        {
            List<GP> curve = ReadCurve("result_limit", resultId, dbFilename, minx);
            if (curve.Count > 0)
                AddSeries("Limit of " + Describe(resultId, dbFilename), curve);
        }

        /// <summary>
        /// Reads the points of a result from table, in order of EPFD, with EPFD levels below minx
        /// raised to minx. Points at 0 % are left out, as the percentage axis is logarithmic.
        /// </summary>
        static List<GP> ReadCurve(string table, long resultId, string dbFilename, float minx)
        {
            DataTable dt = new DataTable();
            using (OleDbConnection DB = new OleDbConnection(ConnectionString(dbFilename)))
            {
                DB.Open();
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter("SELECT epfd, perc FROM " + table + " WHERE result_id = ? AND perc > 0 ORDER BY epfd, perc DESC", DB))
                {
                    dataAdapter.SelectCommand.Parameters.Add("@result_id", OleDbType.Integer).Value = Convert.ToInt32(resultId);
                    dataAdapter.Fill(dt);
                }
                DB.Close();
            }
            return dt.AsEnumerable().Select(r => new GP { X = Math.Max(Convert.ToDouble(r["epfd"]), minx), Y = Convert.ToDouble(r["perc"]) }).ToList();
        }

        /// <summary>
        /// The name of a compared result, as its series is named in the legend.
        /// </summary>
        string Describe(long resultId, string dbFilename)
        {
            DataRow r = db.Tables["DTCompareResults"].AsEnumerable().First(c => Convert.ToInt64(c["result_id"]) == resultId && (string)c["db_filename"] == dbFilename);
            return String.Format("{0} run {1} result {2} ({3}, software {4})", r["EPFD Type"], r["run_id"], resultId, r["service"], r["sw_name"]);
        }

        void AddSeries(string name, List<GP> curve)
        {
            res.Add(curve);
            resName.Add(name);
            Series s = new Series();
            s.Name = name;
            s.ChartType = SeriesChartType.Line;
            s.BorderWidth = 2;
            foreach (GP p in curve)
                s.Points.AddXY(p.X, p.Y);
            form.chart1.Series.Add(s);
        }

        /// <summary>
        /// Starts an empty DTView; the form adds its four columns.
        /// </summary>
        public void CreateDataView()
        {
            dbview = new DataSet();
            dbview.Tables.Add("DTView");
        }

        /// <summary>
        /// Fills DTView with the EPFD of both curves at each percentage of either curve that both
        /// cover, and their difference (column 1 minus column 2). Between points a curve is
        /// interpolated linearly in EPFD against the logarithm of the percentage, as it is drawn.
        /// </summary>
        public void PopulateDiffGridview()
        {
            DataTable dt = dbview.Tables["DTView"];
            List<GP> c1 = res[0], c2 = res[1];
            double lo = Math.Max(c1.Min(p => p.Y), c2.Min(p => p.Y));
            double hi = Math.Min(c1.Max(p => p.Y), c2.Max(p => p.Y));
            foreach (double perc in c1.Concat(c2).Select(p => p.Y).Where(y => y >= lo && y <= hi).Distinct().OrderByDescending(y => y))
            {
                double e1 = EpfdAt(c1, perc), e2 = EpfdAt(c2, perc);
                dt.Rows.Add(perc, e1, e2, e1 - e2);
            }
        }

        /// <summary>
        /// The highest EPFD level of the curve that is exceeded perc % of the time.
        /// </summary>
        static double EpfdAt(List<GP> curve, double perc)
        {
            List<GP> c = curve.OrderBy(p => p.X).ThenByDescending(p => p.Y).ToList();
            for (int i = c.Count - 1; i > 0; i--)
            {
                GP a = c[i - 1], b = c[i];
                if (b.Y == perc)
                    return b.X;
                if (Math.Min(a.Y, b.Y) < perc && perc < Math.Max(a.Y, b.Y))
                    return a.X + (b.X - a.X) * (Math.Log10(perc) - Math.Log10(a.Y)) / (Math.Log10(b.Y) - Math.Log10(a.Y));
            }
            return c[0].X;
        }
    }
}
